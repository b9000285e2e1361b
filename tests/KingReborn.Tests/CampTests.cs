/*
 * Checks the camp shop in Camp_dev and the main menu's dropdown sample by typing lines into the
 * running game and reading back state and on-screen text. The camp is reached from the run scene,
 * so the starting gold comes from the run's opening resources.
 */
using KingReborn.Example;
using UnityEngine;
using Xunit;

namespace KingReborn.Tests
{
    /// <summary>The camp shop in Camp_dev, reached from the run scene, and the main menu's dropdown sample.</summary>
    public class CampTests : GameTest
    {
        /// <summary>
        /// Reaches the camp the way a player would, through the run scene's button, and fails early
        /// if the scene did not switch.
        /// </summary>
        private static void OpenCamp()
        {
            Load("Oleg_dev");
            Type("LoadSceneButton");
            Assert.Equal("Camp_dev", Scene);
        }

        [Fact]
        public void ShopButtonOpensThePopupAndCloseHidesIt()
        {
            OpenCamp();
            // GameObject.Find returns null for missing or inactive objects, so the popup is absent
            // until a shop button is pressed.
            Assert.Null(GameObject.Find("Popup"));

            Type("Shop_Archer");
            Assert.Equal("Archer (Lv.1)", TextOf("Popup_Title"));
            Assert.StartsWith("Улучшение до ур.2 стоит: 50 Золота", TextOf("Popup_Info"));

            Type("Popup_Close");
            Assert.Null(GameObject.Find("Popup"));
        }

        [Fact]
        public void BuyPutsOneUnitInThePartyAndRefundsWhenThePartyIsFull()
        {
            OpenCamp();
            Type("Shop_Militia", "Popup_Buy");
            // One Militia buy takes 20 gold (200 to 180) and adds a party unit without touching
            // the garrison's 2.
            Assert.Equal((1, 2, 180), (Party(GameData.Militia), Garrison(GameData.Militia), Amount(ResourceType.Gold)));
            Assert.Equal("Lv.1", TextOf("PartySlot1_Level"));
            Assert.Null(GameObject.Find("PartySlot2_Level"));

            for (int i = 0; i < 6; i++)
                Type("Popup_Buy");

            // Five more buys fill the party at 6 and cost 100 (180 to 80); the seventh press is
            // refunded, or the gold would be 60.
            Assert.Equal((6, 2, 80), (Party(GameData.Militia), Garrison(GameData.Militia), Amount(ResourceType.Gold)));
            Assert.Equal("Lv.1", TextOf("PartySlot6_Level"));
        }

        [Fact]
        public void UpgradeCostsFiftyTimesTheLevelAndNeedsTheGold()
        {
            OpenCamp();
            Type("Shop_Archer", "Popup_Upgrade", "Popup_Upgrade");
            // Level 1 to 2 costs 50 and 2 to 3 costs 100, so 200 gold drops to 50.
            Assert.Equal((50, "Archer (Lv.3)"), (Amount(ResourceType.Gold), TextOf("Popup_Title")));

            // The next step costs 150, more than the 50 left, so gold and level stay as they were.
            Type("Popup_Upgrade");
            Assert.Equal((50, "Archer (Lv.3)"), (Amount(ResourceType.Gold), TextOf("Popup_Title")));
            Assert.Equal("Archer (Lv.3)", TextOf("Shop_Archer_Name"));
        }

        [Fact]
        public void ClickingAPartySlotDismissesThatUnitWithARefund()
        {
            OpenCamp();
            Type("Shop_Archer", "Popup_Buy", "Shop_Militia", "Popup_Buy", "Popup_Close", "PartySlot1");

            Assert.Equal((0, 1), (Party(GameData.Archer), Party(GameData.Militia)));
            // An Archer costs 30 gold and 10 wood and a Militia 20 gold, which leaves 150 and 90;
            // dismissing the Archer in slot 1 refunds it in full to reach 180 and 100.
            Assert.Equal((180, 100), (Amount(ResourceType.Gold), Amount(ResourceType.Wood)));
            Assert.Null(GameObject.Find("PartySlot2_Level"));
        }

        [Fact]
        public void DropdownSampleAsksForASelectionThenShowsBothValues()
        {
            Load("MainMenu");
            Type("DropdownButton");
            Assert.Equal("Error: Please make a selection", TextOf("DropdownText"));

            // A "name = value" line sets that dropdown to the given option before the button reads
            // both values.
            Type("DropdownWithoutPlaceholder = 1", "DropdownWithPlaceholder = 2", "DropdownButton");
            Assert.Equal("Selected values:\n1 - 2", TextOf("DropdownText"));
        }
    }
}
