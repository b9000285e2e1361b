/*
 * Holds the asset for one expedition location: identity and text, type and resolution kind, art,
 * one-time and starting-visibility flags, a danger hint, and the rewards granted on success.
 * GameRunConfig keeps a pool of these assets for generating points of interest.
 */
using UnityEngine;

namespace KingReborn
{
    [CreateAssetMenu(menuName = "KingReborn/Data/Location", fileName = "LocationData_")]
    public class LocationData : ScriptableObject
    {
        [Header("Identity")]
        public string Id;
        public string DisplayName;
        [TextArea] public string Description;

        [Header("Classification")]
        public LocationType LocationType;
        public LocationResolutionType ResolutionType;

        [Header("Visual")]
        public Sprite Icon;
        public Sprite Illustration;

        [Header("Gameplay")]
        [Tooltip("Если true — после успешного завершения локация считается очищенной и больше не используется.")]
        public bool IsOneTimeLocation = true;

        [Tooltip("Если true — локация видна игроку с начала партии.")]
        public bool StartsRevealed = true;

        [Tooltip("Условный уровень опасности для UI и отладки.")]
        [Min(0)]
        public int SuggestedDanger = 1;

        [Header("Rewards")]
        [Tooltip("Награды, которые игрок получает при успешном завершении локации.")]
        public ResourceAmount[] SuccessRewards;
    }
}
