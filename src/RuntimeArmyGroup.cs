/*
 * Models an army as a list of unit stacks, at most one per UnitData as long as changes go through
 * Add and Remove, which merge into and drain the matching stack. Totals are computed on demand by
 * walking the stacks, so they never need to be kept in sync. CopyFrom rebuilds the group from
 * config entries through Add. Remove drops emptied stacks so only positive counts remain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace KingReborn
{
    [Serializable]
    public class UnitCountEntry
    {
        public UnitData UnitData;

        /// <summary>
        /// Config entries default to a count of 1, and entries at 0 are skipped when copied.
        /// </summary>
        [Min(0)]
        public int Count = 1;
    }

    [Serializable]
    public class RuntimeUnitStack
    {
        public UnitData UnitData;

        [Min(0)]
        public int Count;

        public int TotalWeight
        {
            get
            {
                if (UnitData == null || Count <= 0)
                {
                    return 0;
                }

                // Each unit weighs at least 1: weight 3 with 4 units gives 12, and weight 0 with 4
                // units gives 4.
                return Mathf.Max(1, UnitData.ExpeditionWeight) * Count;
            }
        }
    }

    [Serializable]
    public class RuntimeArmyGroup
    {
        [SerializeField] private List<RuntimeUnitStack> _stacks = new List<RuntimeUnitStack>();

        public IReadOnlyList<RuntimeUnitStack> Stacks => _stacks;

        public int TotalUnitCount
        {
            get
            {
                int total = 0;
                for (int i = 0; i < _stacks.Count; i++)
                {
                    RuntimeUnitStack stack = _stacks[i];
                    if (stack == null)
                    {
                        continue;
                    }

                    // Negative stack counts add nothing to the total.
                    total += Mathf.Max(0, stack.Count);
                }

                return total;
            }
        }

        public int TotalWeight
        {
            get
            {
                int total = 0;
                for (int i = 0; i < _stacks.Count; i++)
                {
                    RuntimeUnitStack stack = _stacks[i];
                    if (stack == null)
                    {
                        continue;
                    }

                    total += stack.TotalWeight;
                }

                return total;
            }
        }

        public void Clear()
        {
            _stacks.Clear();
        }

        public void CopyFrom(UnitCountEntry[] source)
        {
            // Cleared before the null check, so a null source leaves the group empty.
            _stacks.Clear();

            if (source == null)
            {
                return;
            }

            for (int i = 0; i < source.Length; i++)
            {
                UnitCountEntry entry = source[i];
                if (entry == null || entry.UnitData == null || entry.Count <= 0)
                {
                    continue;
                }

                // Entries naming the same UnitData merge into one stack through Add.
                Add(entry.UnitData, entry.Count);
            }
        }

        public int GetCount(UnitData unitData)
        {
            if (unitData == null)
            {
                return 0;
            }

            RuntimeUnitStack stack = FindStack(unitData);
            return stack != null ? stack.Count : 0;
        }

        public void Add(UnitData unitData, int count)
        {
            if (unitData == null || count <= 0)
            {
                return;
            }

            RuntimeUnitStack stack = GetOrCreate(unitData);
            stack.Count += count;
        }

        public bool Remove(UnitData unitData, int count)
        {
            if (unitData == null || count <= 0)
            {
                return false;
            }

            RuntimeUnitStack stack = FindStack(unitData);
            // All or nothing: asking for more than the stack holds removes nothing and returns
            // false.
            if (stack == null || stack.Count < count)
            {
                return false;
            }

            stack.Count -= count;
            // Drops the stack once it reaches zero, along with any null or data-less stacks.
            CleanupEmptyStacks();
            return true;
        }

        public RuntimeUnitStack FindStack(UnitData unitData)
        {
            if (unitData == null)
            {
                return null;
            }

            for (int i = 0; i < _stacks.Count; i++)
            {
                RuntimeUnitStack stack = _stacks[i];
                if (stack == null)
                {
                    continue;
                }

                // Stacks are matched with ==, and the first match wins.
                if (stack.UnitData == unitData)
                {
                    return stack;
                }
            }

            return null;
        }

        private RuntimeUnitStack GetOrCreate(UnitData unitData)
        {
            RuntimeUnitStack existing = FindStack(unitData);
            if (existing != null)
            {
                return existing;
            }

            RuntimeUnitStack created = new RuntimeUnitStack
            {
                UnitData = unitData,
                Count = 0
            };

            // Starts at 0; the caller adds the count.
            _stacks.Add(created);
            return created;
        }

        private void CleanupEmptyStacks()
        {
            // Walks backward so RemoveAt does not shift entries not yet visited.
            for (int i = _stacks.Count - 1; i >= 0; i--)
            {
                RuntimeUnitStack stack = _stacks[i];
                if (stack == null || stack.UnitData == null || stack.Count <= 0)
                {
                    _stacks.RemoveAt(i);
                }
            }
        }
    }
}
