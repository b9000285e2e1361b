/*
 * Represents a ruler as a display name and a trait list. Trait modifiers are summed per type on
 * request, and Clone gives a copy whose list can change independently.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace KingReborn
{
    [Serializable]
    public class RuntimeKing
    {
        public string DisplayName;
        public List<KingTraitData> Traits = new List<KingTraitData>();

        /// <summary>
        /// A blank name means no ruler, which GameRunState uses for HasHeir.
        /// </summary>
        public bool HasIdentity => !string.IsNullOrWhiteSpace(DisplayName);

        public float GetModifierTotal(TraitModifierType modifierType)
        {
            float total = 0f;

            if (Traits == null)
            {
                return total;
            }

            for (int i = 0; i < Traits.Count; i++)
            {
                KingTraitData trait = Traits[i];
                if (trait == null || trait.Modifiers == null)
                {
                    continue;
                }

                for (int j = 0; j < trait.Modifiers.Length; j++)
                {
                    TraitModifier modifier = trait.Modifiers[j];
                    if (modifier.Type != modifierType)
                    {
                        continue;
                    }

                    // Values of the same type add up across all traits: +0.1 and -0.05 give 0.05.
                    total += modifier.Value;
                }
            }

            return total;
        }

        public RuntimeKing Clone()
        {
            RuntimeKing clone = new RuntimeKing
            {
                DisplayName = DisplayName,
                Traits = new List<KingTraitData>()
            };

            if (Traits != null)
            {
                for (int i = 0; i < Traits.Count; i++)
                {
                    // Null traits are dropped; the trait objects are shared with the original and
                    // only the list is new.
                    if (Traits[i] != null)
                    {
                        clone.Traits.Add(Traits[i]);
                    }
                }
            }

            return clone;
        }
    }
}
