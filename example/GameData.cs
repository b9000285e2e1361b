/*
 * Builds the game's data assets once, as static readonly fields: four units, three buildings with
 * three levels each, four expedition locations, three king traits and one run configuration that
 * refers to many of them. Small factory helpers create each ScriptableObject with CreateInstance
 * and fill in its fields. Amounts turns a flat list of type and amount pairs into a ResourceAmount
 * array. Static fields are initialized in the order they are written, so RunConfig, declared last,
 * can use the units, locations and traits above it. Every scene reads these same instances, so
 * code that compares data by reference finds them equal.
 */
using KingReborn;
using UnityEngine;

namespace KingReborn.Example
{
    /// <summary>
    /// The data assets, made once as Unity loads assets once: the scenes share these instances,
    /// since armies match units by reference.
    /// </summary>
    public static class GameData
    {
        /// <summary>
        /// Arguments after the names are level, MaxHp, Damage, Armor, ExpeditionWeight and hire
        /// cost. A Militia, for example, is level 1 with 12 hit points, 4 damage, 1 armor and
        /// weight 1, and it costs 20 gold.
        /// </summary>
        public static readonly UnitData Militia = Unit("militia", "Militia", 1, 12, 4, 1, 1, Amounts(ResourceType.Gold, 20));
        public static readonly UnitData Swordsman = Unit("swordsman", "Swordsman", 2, 16, 8, 2, 2, Amounts(ResourceType.Gold, 40));
        public static readonly UnitData Shieldman = Unit("shieldman", "Shieldman", 3, 24, 4, 4, 3, Amounts(ResourceType.Gold, 50, ResourceType.Wood, 10));
        public static readonly UnitData Archer = Unit("archer", "Archer", 1, 10, 7, 0, 1, Amounts(ResourceType.Gold, 30, ResourceType.Wood, 10));

        /// <summary>
        /// Each Level call takes production before cost, so Farm level 2 yields 35 food per turn
        /// and costs 80 wood and 40 stone to reach. The level number is passed explicitly and is
        /// not taken from the position in the array.
        /// </summary>
        public static readonly BuildingData Farm = Building("farm", "Farm", BuildingType.Farm,
            Level(1, Amounts(ResourceType.Food, 20), Amounts(ResourceType.Wood, 50)),
            Level(2, Amounts(ResourceType.Food, 35), Amounts(ResourceType.Wood, 80, ResourceType.Stone, 40)),
            Level(3, Amounts(ResourceType.Food, 50), Amounts(ResourceType.Wood, 120, ResourceType.Stone, 80)));

        public static readonly BuildingData LumberMill = Building("lumber_mill", "Lumber Mill", BuildingType.LumberMill,
            Level(1, Amounts(ResourceType.Wood, 20), Amounts(ResourceType.Gold, 40)),
            Level(2, Amounts(ResourceType.Wood, 35), Amounts(ResourceType.Gold, 60, ResourceType.Stone, 30)),
            Level(3, Amounts(ResourceType.Wood, 50), Amounts(ResourceType.Gold, 100, ResourceType.Stone, 60)));

        public static readonly BuildingData Quarry = Building("quarry", "Quarry", BuildingType.Quarry,
            Level(1, Amounts(ResourceType.Stone, 15), Amounts(ResourceType.Gold, 40, ResourceType.Wood, 30)),
            Level(2, Amounts(ResourceType.Stone, 25), Amounts(ResourceType.Gold, 60, ResourceType.Wood, 60)),
            Level(3, Amounts(ResourceType.Stone, 40), Amounts(ResourceType.Gold, 100, ResourceType.Wood, 100)));

        /// <summary>
        /// The number after the resolution type becomes SuggestedDanger and the amounts become
        /// SuccessRewards, so the Orc Camp has danger 3 and rewards 150 gold and 30 iron.
        /// </summary>
        public static readonly LocationData AbandonedTower = Location("abandoned_tower", "Abandoned Tower", LocationType.Tower, LocationResolutionType.InstantReward, 1, Amounts(ResourceType.Gold, 50, ResourceType.Food, 20));
        public static readonly LocationData BanditCamp = Location("bandit_camp", "Bandit Camp", LocationType.BanditCamp, LocationResolutionType.Battle, 2, Amounts(ResourceType.Gold, 80, ResourceType.Food, 30));
        public static readonly LocationData AncientRuins = Location("ancient_ruins", "Ancient Ruins", LocationType.Ruins, LocationResolutionType.Event, 2, Amounts(ResourceType.Gold, 30, ResourceType.Stone, 40));
        public static readonly LocationData OrcCamp = Location("orc_camp", "Orc Camp", LocationType.OrcCamp, LocationResolutionType.Battle, 3, Amounts(ResourceType.Gold, 150, ResourceType.Iron, 30));

        /// <summary>
        /// Each trait carries exactly one modifier. Cautious passes -10 to AmbushChancePercent, the
        /// only negative value among the three.
        /// </summary>
        public static readonly KingTraitData Brave = Trait("brave", "Brave", TraitModifierType.ArmyDamagePercent, 10f);
        public static readonly KingTraitData Greedy = Trait("greedy", "Greedy", TraitModifierType.GoldIncomePercent, 15f);
        public static readonly KingTraitData Cautious = Trait("cautious", "Cautious", TraitModifierType.AmbushChancePercent, -10f);

        /// <summary>
        /// Must stay below every field that Config reads, because a static readonly field declared
        /// later would still be null when Config runs.
        /// </summary>
        public static readonly GameRunConfig RunConfig = Config();

        private static GameRunConfig Config()
        {
            GameRunConfig config = ScriptableObject.CreateInstance<GameRunConfig>();
            config.StartingResources = Amounts(ResourceType.Gold, 200, ResourceType.Wood, 100, ResourceType.Stone, 50, ResourceType.Food, 100);
            // Three slots, one for each building type defined above.
            config.StartingBuildingSlots = new[]
            {
                new BuildingSlotDefinition { SlotId = "Slot_Farm", AllowedBuildingType = BuildingType.Farm },
                new BuildingSlotDefinition { SlotId = "Slot_LumberMill", AllowedBuildingType = BuildingType.LumberMill },
                new BuildingSlotDefinition { SlotId = "Slot_Quarry", AllowedBuildingType = BuildingType.Quarry }
            };
            // The starting king has Brave and Greedy. The inheritance pool uses those same
            // instances and adds Cautious.
            config.StartingKingTraits = new[] { Brave, Greedy };
            config.InheritanceTraitPool = new[] { Brave, Greedy, Cautious };
            config.PossibleHeirNames = new[] { "Prince Aldric", "Princess Maren", "Prince Osric", "Princess Wenna" };
            config.MaxTurns = 10;
            // For scale, the starting army below has eight units with a total weight of 2×1 + 2×2
            // + 2×3 + 2×1 = 14, against the limits of 6 units and weight 10 set here.
            config.MaxExpeditionUnitCount = 6;
            config.MaxExpeditionWeight = 10;
            config.ExpeditionLocationPool = new[] { AbandonedTower, BanditCamp, AncientRuins, OrcCamp };
            config.StartingArmy = new[]
            {
                new UnitCountEntry { UnitData = Militia, Count = 2 },
                new UnitCountEntry { UnitData = Swordsman, Count = 2 },
                new UnitCountEntry { UnitData = Shieldman, Count = 2 },
                new UnitCountEntry { UnitData = Archer, Count = 2 }
            };
            config.TargetKingdomPowerToWin = 700;
            return config;
        }

        /// <summary>Pairs of type and amount.</summary>
        private static ResourceAmount[] Amounts(params object[] pairs)
        {
            // Integer division halves the count, so an odd-length list drops its last element:
            // Amounts(Gold, 50, Wood) gives one entry.
            ResourceAmount[] amounts = new ResourceAmount[pairs.Length / 2];
            // Each amount is unboxed with (int), so it must be passed as an int; a long or float
            // argument throws InvalidCastException.
            for (int i = 0; i < amounts.Length; i++)
                amounts[i] = new ResourceAmount { Type = (ResourceType)pairs[2 * i], Amount = (int)pairs[2 * i + 1] };
            return amounts;
        }

        private static UnitData Unit(string id, string name, int level, int hp, int damage, int armor, int weight, ResourceAmount[] hireCost)
        {
            UnitData unit = ScriptableObject.CreateInstance<UnitData>();
            unit.Id = id;
            unit.DisplayName = name;
            // The Unity object name is set to the display name as well, and Building, Location and
            // Trait do the same.
            unit.name = name;
            unit.Level = level;
            unit.MaxHp = hp;
            unit.Damage = damage;
            unit.Armor = armor;
            unit.ExpeditionWeight = weight;
            unit.HireCost = hireCost;
            return unit;
        }

        private static BuildingLevelData Level(int level, ResourceAmount[] production, ResourceAmount[] cost)
        {
            return new BuildingLevelData { Level = level, CostToReachThisLevel = cost, ProductionPerTurn = production };
        }

        private static BuildingData Building(string id, string name, BuildingType type, params BuildingLevelData[] levels)
        {
            BuildingData building = ScriptableObject.CreateInstance<BuildingData>();
            building.Id = id;
            building.DisplayName = name;
            building.name = name;
            building.BuildingType = type;
            building.Levels = levels;
            return building;
        }

        private static LocationData Location(string id, string name, LocationType type, LocationResolutionType resolution, int danger, ResourceAmount[] rewards)
        {
            LocationData location = ScriptableObject.CreateInstance<LocationData>();
            location.Id = id;
            location.DisplayName = name;
            location.name = name;
            location.LocationType = type;
            location.ResolutionType = resolution;
            location.SuggestedDanger = danger;
            location.SuccessRewards = rewards;
            return location;
        }

        private static KingTraitData Trait(string id, string name, TraitModifierType type, float value)
        {
            KingTraitData trait = ScriptableObject.CreateInstance<KingTraitData>();
            trait.Id = id;
            trait.DisplayName = name;
            trait.name = name;
            trait.Modifiers = new[] { new TraitModifier { Type = type, Value = value } };
            return trait;
        }
    }
}
