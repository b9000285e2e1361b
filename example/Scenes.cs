/*
 * Defines how each scene is built when it is loaded. Register gives the engine a name and a
 * builder method for every scene, and SceneManager.LoadScene with that name runs the builder. Each
 * builder creates GameObjects through Add, Text and MakeButton. It fills component fields either
 * directly or through Set, which uses reflection to reach private serialized fields. The engine
 * holds back Awake and OnEnable until a builder returns, so every field set here is already in
 * place when those methods run. Data fields receive the shared instances from GameData, and
 * Oleg_dev and RunScene use the same builder.
 */
using System.Reflection;
using KingReborn.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace KingReborn.Example
{
    /// <summary>
    /// The scenes in build order, each built as Unity reads it: objects, components, public fields
    /// and [SerializeField] private fields set directly, buttons wired to their methods.
    /// </summary>
    public static class Scenes
    {
        public static void Register()
        {
            // These names are the ones LoadScene accepts. Program starts MainMenu unless a scene
            // name is given on the command line.
            UnityHost.SetScenes(
                ("MainMenu", BuildMainMenu),
                ("Oleg_dev", BuildRunScene),
                ("RunScene", BuildRunScene),
                ("BattleScene", BuildBattleScene),
                ("ExpeditionScene", BuildExpeditionScene),
                ("Camp_dev", BuildCamp));
        }

        private static void BuildMainMenu()
        {
            // Play and Quit are wired straight to the menu's methods, so pressing a button by its
            // object name calls them.
            MainMenu menu = Add<MainMenu>("MainMenu");
            MakeButton("Play", menu.PlayGame);
            MakeButton("Quit", menu.QuitGame);

            DropdownSample sample = Add<DropdownSample>("DropdownSample");
            Set(sample, "dropdownWithoutPlaceholder", Add<TMP_Dropdown>("DropdownWithoutPlaceholder", sample.transform));
            TMP_Dropdown withPlaceholder = Add<TMP_Dropdown>("DropdownWithPlaceholder", sample.transform);
            // Unlike the other dropdown, this one starts at -1 instead of its default value of 0.
            withPlaceholder.value = -1;
            Set(sample, "dropdownWithPlaceholder", withPlaceholder);
            Set(sample, "text", Text("DropdownText", "", sample.transform));
            MakeButton("DropdownButton", sample.OnButtonClick, sample.transform);
        }

        private static void BuildRunScene()
        {
            // The GameManager receives the shared run configuration through its private _runConfig
            // field.
            Set(Add<GameManager>("GameManager"), "_runConfig", GameData.RunConfig);

            DevDebugOverlay overlay = Add<DevDebugOverlay>("DevDebugOverlay");
            Set(overlay, "_farmData", GameData.Farm);
            Set(overlay, "_lumberMillData", GameData.LumberMill);
            Set(overlay, "_quarryData", GameData.Quarry);
            Set(overlay, "_militiaData", GameData.Militia);
            Set(overlay, "_swordsmanData", GameData.Swordsman);
            Set(overlay, "_shieldmanData", GameData.Shieldman);
            Set(overlay, "_archerData", GameData.Archer);

            DebugKingdomTester tester = Add<DebugKingdomTester>("DebugKingdomTester");
            Set(tester, "_farmData", GameData.Farm);
            Set(tester, "_lumberMillData", GameData.LumberMill);
            Set(tester, "_quarryData", GameData.Quarry);

            ExpeditionGenerator cards = Add<ExpeditionGenerator>("ExpeditionGenerator");
            // Builds four card panels, numbered 0 to 3. Each field name is the object name plus
            // the index, such as CardPanel2 or LocationText2, so the generator needs a field for
            // every one of these names or Set fails.
            for (int i = 0; i < 4; i++)
            {
                Transform panel = new GameObject("CardPanel" + i).transform;
                panel.SetParent(cards.transform);
                Set(cards, "CardPanel" + i, panel.gameObject);
                Set(cards, "LocationText" + i, Text("LocationText" + i, "", panel));
                Set(cards, "DangerText" + i, Text("DangerText" + i, "", panel));
                Set(cards, "RewardText" + i, Text("RewardText" + i, "", panel));
                // Card buttons get no listener here, only a place in the generator's fields.
                Set(cards, "CardButton" + i, MakeButton("CardButton" + i, null, panel));
                Set(cards, "CardHighlight" + i, Add<Image>("CardHighlight" + i, panel));
            }
            // GoToBattleButton is a public field, so it is assigned directly instead of through
            // Set.
            cards.GoToBattleButton = MakeButton("GoToBattleButton", null, cards.transform);

            Set(Add<LoadSceneButton>("LoadSceneButton"), "_sceneToLoad", "Camp_dev");
            SceneSwitcher switcher = Add<SceneSwitcher>("SceneSwitcher");
            switcher.gameObject.AddComponent<Button>().onClick.AddListener(() => switcher.LoadScene("ExpedistionScene"));
        }

        private static void BuildBattleScene()
        {
            Add<BattleDebugStarter>("BattleDebugStarter");

            BattleUI ui = Add<BattleUI>("BattleUI");
            ui.LocationText = Text("LocationText", "", ui.transform);
            ui.PlayerNameText = Text("PlayerNameText", "", ui.transform);
            ui.PlayerHealthSlider = Add<Slider>("PlayerHealthSlider", ui.transform);
            ui.PlayerHealthText = Text("PlayerHealthText", "", ui.transform);
            ui.EnemyNameText = Text("EnemyNameText", "", ui.transform);
            ui.EnemyHealthSlider = Add<Slider>("EnemyHealthSlider", ui.transform);
            ui.EnemyHealthText = Text("EnemyHealthText", "", ui.transform);
            ui.AttackButton = MakeButton("AttackButton", null, ui.transform);
            ui.DefenseButton = MakeButton("DefenseButton", null, ui.transform);
            ui.KingsRoarButton = MakeButton("KingsRoarButton", null, ui.transform);
            ui.RetreatButton = MakeButton("RetreatButton", null, ui.transform);
            // ResultPanel is a plain GameObject parented to the UI, and the summary text and
            // continue button become its children.
            ui.ResultPanel = new GameObject("ResultPanel");
            ui.ResultPanel.transform.SetParent(ui.transform);
            ui.ResultSummaryText = Text("ResultSummaryText", "", ui.ResultPanel.transform);
            ui.ContinueButton = MakeButton("ContinueButton", null, ui.ResultPanel.transform);

            BattleManager manager = Add<BattleManager>("BattleManager");
            // The two armies are separate root objects that the manager reaches only through these
            // fields.
            manager.PlayerArmy = Add<BattleEntity>("PlayerArmy");
            manager.EnemyArmy = Add<BattleEntity>("EnemyArmy");
            manager.UI = ui;
        }

        private static void BuildExpeditionScene()
        {
            // No field of the panel controller is set; its labels and buttons exist only as named
            // objects under it.
            Transform panel = Add<ExpeditionSessionPanelController>("ExpeditionSessionPanel").transform;
            Text("Text_Gold", "", panel);
            Text("Text_Food", "", panel);
            // The begin label is a child of its button, not of the panel.
            Text("Text_Begin_Expedition", "", MakeButton("Button_Begin_Expedition", null, panel).transform);
            MakeButton("Button_Recall_Party", null, panel);

            // Each location gets a button named Button_ plus the place, with four labels under it,
            // such as Text_Danger_Orc_Camp.
            foreach (string place in new[] { "Abandoned_Tower", "Bandit_Camp", "Ancient_Ruins", "Orc_Camp" })
            {
                Transform button = MakeButton("Button_" + place, null, panel).transform;
                Text("Text_" + place, "", button);
                Text("Text_Danger_" + place, "", button);
                Text("Text_Reward_" + place, "", button);
                Text("Text_Enemies_" + place, "", button);
            }
        }

        private static void BuildCamp()
        {
            DorvitecSceneUI camp = Add<DorvitecSceneUI>("DorvitecSceneUI");

            // Six slots, the same number as MaxExpeditionUnitCount in GameData.
            PartySlotBinding[] slots = new PartySlotBinding[6];
            for (int i = 0; i < slots.Length; i++)
            {
                Button slot = MakeButton("PartySlot" + (i + 1), null, camp.transform);
                slot.gameObject.AddComponent<Image>();
                // Slot names count from 1, so at i = 0 the button is PartySlot1 and its label is
                // PartySlot1_Level.
                slots[i] = new PartySlotBinding { SlotButton = slot, LevelText = Text($"PartySlot{i + 1}_Level", "", slot.transform) };
            }
            Set(camp, "_partySlots", slots);

            // The shop entries hold the GameData units themselves, so they match other data by
            // reference.
            UnitData[] units = { GameData.Militia, GameData.Swordsman, GameData.Shieldman, GameData.Archer };
            UnitShopButtonBinding[] shop = new UnitShopButtonBinding[units.Length];
            for (int i = 0; i < units.Length; i++)
            {
                // Object names come from DisplayName, which gives a Shop_Militia button with a
                // Shop_Militia_Name label under it.
                Button button = MakeButton("Shop_" + units[i].DisplayName, null, camp.transform);
                button.gameObject.AddComponent<Image>();
                Text($"Shop_{units[i].DisplayName}_Name", "", button.transform);
                shop[i] = new UnitShopButtonBinding { Unit = units[i], ShopButton = button };
            }
            Set(camp, "_shopUnits", shop);

            GameObject popup = new GameObject("Popup");
            popup.transform.SetParent(camp.transform);
            Set(camp, "_popupPanel", popup);
            Set(camp, "_popupTitleText", Text("Popup_Title", "", popup.transform));
            Set(camp, "_popupInfoText", Text("Popup_Info", "", popup.transform));
            Set(camp, "_popupBuyButton", MakeButton("Popup_Buy", null, popup.transform));
            Set(camp, "_popupUpgradeButton", MakeButton("Popup_Upgrade", null, popup.transform));
            Set(camp, "_popupCloseButton", MakeButton("Popup_Close", null, popup.transform));

            Set(Add<LoadSceneButton>("BackToRunScene"), "_sceneToLoad", "RunScene");
            Set(Add<LoadSceneButton>("ToExpeditionScene"), "_sceneToLoad", "ExpeditionScene");
        }

        private static T Add<T>(string name, Transform parent = null) where T : Component
        {
            GameObject gameObject = new GameObject(name);
            // The parent is set before the component is added, so the component's object already
            // sits in its final place in the hierarchy.
            if (parent != null)
                gameObject.transform.SetParent(parent);
            return gameObject.AddComponent<T>();
        }

        private static TextMeshProUGUI Text(string name, string text, Transform parent)
        {
            TextMeshProUGUI label = Add<TextMeshProUGUI>(name, parent);
            label.text = text;
            return label;
        }

        private static Button MakeButton(string name, UnityAction onClick, Transform parent = null)
        {
            Button button = Add<Button>(name, parent);
            if (onClick != null)
                button.onClick.AddListener(onClick);
            return button;
        }

        /// <summary>Sets a field, public or [SerializeField] private, as the scene file would.</summary>
        private static void Set(object target, string field, object value)
        {
            // With these flags GetField finds public fields and non-public fields of the target's
            // own type, but not private fields of a base class. A name that is not found makes
            // GetField return null, and SetValue then throws NullReferenceException. A value of
            // the wrong type throws ArgumentException.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
