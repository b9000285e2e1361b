/*
 * Holds the asset for one king trait: identity, display text, icon, and a modifier list that
 * carries the trait's effects.
 */
using UnityEngine;

namespace KingReborn
{
    [CreateAssetMenu(menuName = "KingReborn/Data/KingTrait", fileName = "KingTraitData_")]
    public class KingTraitData : ScriptableObject
    {
        [Header("Identity")]
        public string Id;
        public string DisplayName;
        [TextArea] public string Description;

        [Header("Visual")]
        public Sprite Icon;

        [Header("Effects")]
        public TraitModifier[] Modifiers;
    }
}
