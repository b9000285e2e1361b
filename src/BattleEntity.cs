/*
 * Models one side of a battle as a single pool of health, damage and armor. The player side sums
 * its stats from unit snapshots. The enemy side derives them from a danger level. TakeDamage
 * subtracts combined armor. GetSurvivingUnits maps the remaining health fraction back onto
 * per-stack unit counts. The bonus fields are set from outside and are added only when damage is
 * dealt or taken.
 */
using UnityEngine;

namespace KingReborn
{
    public class BattleEntity : MonoBehaviour
    {
        [Header("Entity Info")]
        public string EntityName;

        [Header("Stats")]
        public int MaxHealth;
        public int CurrentHealth;
        public int Damage;
        public int BaseArmor;
        public int BonusDamage; // Added by "King's Roar"
        public int BonusArmor;  // Added by "Defense"

        /// <summary>
        /// A private copy of the starting stacks, used to rebuild survivors. It stays empty for
        /// enemies, so they report none.
        /// </summary>
        private BattleUnitSnapshot[] _originalUnits;

        public bool IsDead => CurrentHealth <= 0;
        public float HealthPercentage => MaxHealth > 0 ? (float)CurrentHealth / MaxHealth : 0f;

        public void Initialize(string name, BattleUnitSnapshot[] units)
        {
            EntityName = name;
            _originalUnits = CloneSnapshots(units);

            int totalHp = 0;
            int totalDmg = 0;
            int totalArmor = 0;
            int totalCount = 0;

            foreach (var snapshot in _originalUnits)
            {
                // Null entries, stacks with no unit data and non-positive counts add nothing.
                if (snapshot != null && snapshot.UnitData != null && snapshot.Count > 0)
                {
                    totalHp += snapshot.UnitData.MaxHp * snapshot.Count;
                    totalDmg += snapshot.UnitData.Damage * snapshot.Count;
                    totalArmor += snapshot.UnitData.Armor * snapshot.Count;
                    totalCount += snapshot.Count;
                }
            }

            // MaxHealth is at least 1, so an empty army does not start dead and HealthPercentage
            // never divides by zero.
            MaxHealth = Mathf.Max(1, totalHp);
            CurrentHealth = MaxHealth;
            // Damage is the summed total. Armor below is a count-weighted average truncated by
            // integer division: 3 units with armor 2 and 2 with armor 3 give 12/5 = 2.
            Damage = totalDmg;
            
            // Average armor
            BaseArmor = totalCount > 0 ? totalArmor / totalCount : 0; 
        }

        public void InitializeAsEnemy(string name, int powerLevel)
        {
            EntityName = name;
            
            _originalUnits = System.Array.Empty<BattleUnitSnapshot>();

            // Scale enemy stats based on power level (danger/level)
            MaxHealth = 50 + (powerLevel * 20);
            CurrentHealth = MaxHealth;
            
            // Danger 3 gives 110 HP, 25 damage and armor 1, because 3/2 truncates to 1.
            Damage = 10 + (powerLevel * 5);
            BaseArmor = powerLevel / 2;
        }

        public void TakeDamage(int rawDamage)
        {
            int totalArmor = BaseArmor + BonusArmor;
            // For example, 25 raw damage against armor 2+20 deals 3. Damage of 5 against armor 10
            // still deals 1.
            int effectiveDamage = Mathf.Max(1, rawDamage - totalArmor); // Ensure at least 1 damage
            
            CurrentHealth -= effectiveDamage;
            // Health is clamped at 0, so IsDead and the health bars never see negative values.
            CurrentHealth = Mathf.Max(0, CurrentHealth);
        }

        public int GetTotalDamage()
        {
            return Damage + BonusDamage;
        }

        public BattleUnitSnapshot[] GetSurvivingUnits()
        {
            if (IsDead || _originalUnits == null || _originalUnits.Length == 0)
                return System.Array.Empty<BattleUnitSnapshot>();

            // A side at 99% health or more gets its full roster back unchanged.
            if (HealthPercentage >= 0.99f)
                return CloneSnapshots(_originalUnits);

            // Calculate percentage of units surviving based on current HP percentage
            System.Collections.Generic.List<BattleUnitSnapshot> survivors = new System.Collections.Generic.List<BattleUnitSnapshot>();
            foreach (BattleUnitSnapshot snapshot in _originalUnits)
            {
                if (snapshot == null || snapshot.UnitData == null || snapshot.Count <= 0)
                    continue;

                // Each stack shrinks by the overall health fraction. For example, 10 units at 0.34
                // health round to 3. Stacks that round to 0 are dropped.
                int survivingCount = Mathf.RoundToInt(snapshot.Count * HealthPercentage);
                if (survivingCount > 0)
                {
                    survivors.Add(new BattleUnitSnapshot
                    {
                        UnitData = snapshot.UnitData,
                        Count = RemainingCount(survivingCount, snapshot.Count)
                    });
                }
            }

            return survivors.ToArray();
        }

        private int RemainingCount(int calculatedSurviving, int total)
        {
            // The clamp keeps the count between 0 and the stack's original size.
            return Mathf.Clamp(calculatedSurviving, 0, total);
        }

        /// <summary>
        /// Returns new snapshot objects, so callers never share entries with the source array. A
        /// null entry becomes a snapshot with no unit data and count 0.
        /// </summary>
        private BattleUnitSnapshot[] CloneSnapshots(BattleUnitSnapshot[] source)
        {
            if (source == null || source.Length == 0)
                return System.Array.Empty<BattleUnitSnapshot>();

            BattleUnitSnapshot[] result = new BattleUnitSnapshot[source.Length];
            for (int i = 0; i < source.Length; i++)
            {
                result[i] = new BattleUnitSnapshot
                {
                    UnitData = source[i]?.UnitData,
                    Count = source[i]?.Count ?? 0
                };
            }
            return result;
        }
    }
}
