/*
 * Names the five resources; ResourceAmount pairs one with a count that the inspector keeps
 * non-negative.
 */
using UnityEngine;

namespace KingReborn
{
    public enum ResourceType
    {
        Gold,
        Wood,
        Stone,
        Iron,
        Food
    }

    [System.Serializable]
    public struct ResourceAmount
    {
        public ResourceType Type;

        [Min(0)]
        public int Amount;
    }
}
