/*
 * Stores a run's resources as a list of type and amount entries. InitializeEmpty creates one zero
 * entry per ResourceType value, and every read or write finds its entry by linear search, adding a
 * zero entry for a type that is missing. Amounts stay non-negative: Set clamps, Add ignores
 * non-positive values and Spend subtracts only after the whole cost list passes CanAfford.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace KingReborn
{
    [Serializable]
    public class ResourceStack
    {
        public ResourceType Type;

        [Min(0)]
        public int Amount;
    }

    [Serializable]
    public class ResourceWallet
    {
        [SerializeField]
        private List<ResourceStack> _resources = new List<ResourceStack>();

        /// <summary>
        /// The list is exposed without copying; after InitializeEmpty its order follows the enum's
        /// declared order.
        /// </summary>
        public IReadOnlyList<ResourceStack> All => _resources;

        public void InitializeEmpty()
        {
            _resources.Clear();

            ResourceType[] values = (ResourceType[])Enum.GetValues(typeof(ResourceType));

            for (int i = 0; i < values.Length; i++)
            {
                _resources.Add(new ResourceStack
                {
                    Type = values[i],
                    Amount = 0
                });
            }
        }

        /// <summary>
        /// The wallet is reset to zero and the starting amounts are then added, so negative
        /// starting entries are dropped.
        /// </summary>
        public void CopyFrom(ResourceAmount[] startingResources)
        {
            InitializeEmpty();
            Apply(startingResources);
        }

        /// <summary>
        /// Reading can grow the list, because an unknown type gets a new zero entry.
        /// </summary>
        public int Get(ResourceType resourceType)
        {
            ResourceStack stack = GetOrCreate(resourceType);
            return stack.Amount;
        }

        public void Set(ResourceType resourceType, int amount)
        {
            ResourceStack stack = GetOrCreate(resourceType);
            stack.Amount = Mathf.Max(0, amount);
        }

        public void Add(ResourceType resourceType, int amount)
        {
            // Zero and negative amounts are ignored rather than subtracted; Spend or Set is the
            // only way to lower a balance.
            if (amount <= 0)
                return;

            ResourceStack stack = GetOrCreate(resourceType);
            stack.Amount += amount;
        }

        public bool CanAfford(IReadOnlyList<ResourceAmount> costs)
        {
            // A null cost list counts as free.
            if (costs == null)
                return true;

            for (int i = 0; i < costs.Count; i++)
            {
                ResourceAmount cost = costs[i];
                // Negative cost amounts are treated as zero, so an entry of -5 never blocks a
                // purchase.
                if (Get(cost.Type) < Mathf.Max(0, cost.Amount))
                    return false;
            }

            return true;
        }

        public bool Spend(IReadOnlyList<ResourceAmount> costs)
        {
            if (!CanAfford(costs))
                return false;

            // CanAfford already accepted a null list; this return only stops the loop from
            // dereferencing it.
            if (costs == null)
                return true;

            for (int i = 0; i < costs.Count; i++)
            {
                ResourceAmount cost = costs[i];
                ResourceStack stack = GetOrCreate(cost.Type);
                stack.Amount = Mathf.Max(0, stack.Amount - Mathf.Max(0, cost.Amount));
            }

            return true;
        }

        public void Apply(IReadOnlyList<ResourceAmount> values)
        {
            if (values == null)
                return;

            for (int i = 0; i < values.Count; i++)
            {
                ResourceAmount value = values[i];
                Add(value.Type, value.Amount);
            }
        }

        /// <summary>
        /// Linear search over the list; a missing type is appended with amount 0 and returned, so
        /// callers always get a live entry.
        /// </summary>
        private ResourceStack GetOrCreate(ResourceType resourceType)
        {
            for (int i = 0; i < _resources.Count; i++)
            {
                if (_resources[i].Type == resourceType)
                    return _resources[i];
            }

            ResourceStack newStack = new ResourceStack
            {
                Type = resourceType,
                Amount = 0
            };

            _resources.Add(newStack);
            return newStack;
        }
    }
}
