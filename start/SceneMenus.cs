// The menus' data: the main menu's buttons, the save-slot, co-op, settings and pause screens' parts, the gameplay screen's zone panel, the level's planet asset, the languages and the player colours.
using System.Linq;
using I2.Loc;
using UI.Elements.Selectable;
using UI.Screens.MainMenuScreen;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Start
{
    public static partial class Boot
    {
        const string PlanetIconKey = "PlanetIcon";

        /// <summary>The co-op screen's join button: the host (or a test) raises it with the device that pressed it.</summary>
        public static InputAction JoinAction { get; private set; }

        static readonly System.Collections.Generic.Dictionary<int, LevelPlanetData> levelPlanets = new System.Collections.Generic.Dictionary<int, LevelPlanetData>();

        /// <summary>The settings' two languages, in the order of their list, and the control hints' and labels' titles in each.</summary>
        static readonly string[] languageNames = { "English", "German" };
        static readonly string[][] languageTerms =
        {
            new[] { "select", "Select", "Auswählen" },
            new[] { "back", "Back", "Zurück" },
            new[] { "delete", "Delete", "Löschen" },
            new[] { "(hold) delete", "(Hold) Delete", "(Halten) Löschen" },
            new[] { "tabs", "Tabs", "Reiter" },
            new[] { "redeem", "Redeem", "Einlösen" },
            new[] { "(hold) reset", "(Hold) Reset", "(Halten) Zurücksetzen" },
            new[] { "navigate", "Navigate", "Navigieren" },
            new[] { "start new game", "Start new game", "Neues Spiel" },
            new[] { "busy", "Busy", "Beschäftigt" },
            new[] { "unlock", "Unlock", "Freischalten" },
            new[] { "unlocked", "Unlocked", "Freigeschaltet" },
            new[] { "close", "Close", "Schließen" },
            new[] { "zoom", "Zoom", "Zoomen" },
            new[] { "discard", "Discard", "Verwerfen" },
            new[] { "use", "Use", "Benutzen" },
            new[] { "join", "Join", "Beitreten" },
            new[] { "sail", "Sail", "Segeln" },
            new[] { "mount", "Mount", "Aufsteigen" },
            new[] { "dismount", "Dismount", "Absteigen" },
            new[] { "pickup", "Pick up", "Aufheben" },
            new[] { "drop", "Drop", "Ablegen" },
            new[] { "craft a raft", "Craft a raft", "Floß bauen" },
            new[] { "Health", "Health", "Leben" },
            new[] { "Power", "Power", "Kraft" },
            new[] { "press", "Press", "Drücke" },
            new[] { "profile", "Profile", "Profil" },
            new[] { "empty", "Empty", "Leer" },
            new[] { "exit", "Exit", "Beenden" },
            new[] { "ok", "OK", "OK" },
            new[] { "restart", "Restart", "Neustart" },
            new[] { "unlimited", "Unlimited", "Unbegrenzt" },
            new[] { "waiting for other players", "Waiting for other players", "Warte auf andere Spieler" },
            new[] { "item level", "Lvl{[param1]}", "Stufe{[param1]}" },
            new[] { "skin progress", "Gather {[Param1]} more to unlock", "Sammle noch {[Param1]} zum Freischalten" },
            new[] { "alreadyUnlocked", "Already unlocked", "Bereits freigeschaltet" },
            new[] { "codeInvalid", "Invalid code", "Ungültiger Code" },
            new[] { "not enough resources", "Not enough resources", "Nicht genug Ressourcen" },
            new[] { "perfect", "Perfect!", "Perfekt!" },
            new[] { "good", "Good", "Gut" },
            new[] { "bad", "Bad", "Schlecht" },
            new[] { "Axe", "Axe", "Axt" },
            new[] { "Pickaxe", "Pickaxe", "Spitzhacke" },
            new[] { "Sword", "Sword", "Schwert" },
            new[] { "Universal", "Universal tool", "Universalwerkzeug" },
            new[] { "FishingRod", "Fishing rod", "Angel" },
            new[] { "Chestplate", "Chestplate", "Brustplatte" },
            new[] { "Helmet", "Helmet", "Helm" },
            new[] { "upgrade", "Upgrade", "Verbessern" },
            new[] { "refinery", "Refinery", "Raffinerie" },
            new[] { "switch", "Switch", "Wechseln" },
            new[] { "need", "Need", "Benötigt" },
            new[] { "lvl", "Lvl ", "Stufe " },
            new[] { "to join", "to join", "zum Beitreten" },
            new[] { "dungeon", "dungeon", "Verlies" },
            new[] { "dungeons", "dungeons", "Verliese" },
            new[] { "completed", "completed", "abgeschlossen" },
            new[] { "resources", "Resources", "Ressourcen" },
            new[] { "BoosterCards/Buff", "Buff", "Stärkung" },
            new[] { "BoosterCards/HealthDescription", "Raises your health", "Erhöht dein Leben" },
        };
        static LanguageSourceData languageSource;

        /// <summary>
        /// A term of the I2 source the engine loads with the game, with its text in each language (the English one where
        /// a name reads the same in both).
        /// </summary>
        static void Term(string term, string english, string german = null)
        {
            if (languageSource == null)
            {
                languageSource = new LanguageSourceData();
                foreach (var language in languageNames) languageSource.AddLanguage(language, null);
            }
            var data = languageSource.AddTerm(term);
            data.SetTranslation(0, english);
            data.SetTranslation(1, german ?? english);
        }

        /// <summary>The menus' part of the game's data asset: the player colours, the language list and its I2 source, the level's planet.</summary>
        static void MenuAssets(AssetData data)
        {
            Set(data, "playerColors", new[] { Color.red, Color.cyan, Color.green, Color.yellow });
            var languageInfo = new LanguageInfoData[languageNames.Length];
            for (var i = 0; i < languageNames.Length; i++) Set(languageInfo[i] = new LanguageInfoData(), "title", languageNames[i]);
            Set(data, "languageInfoData", languageInfo);
            foreach (var term in languageTerms) Term(term[0], term[1], term[2]);
            // Each resource's name, which a resource refinery's title uses too, in words.
            foreach (var name in System.Enum.GetNames(typeof(ResourceType)).Concat(System.Enum.GetNames(typeof(RefineryType))))
                Term($"Resources/{name}", System.Text.RegularExpressions.Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " "));
            LocalizationManager.AddSource(languageSource);
            foreach (var (_, number, title) in Levels) LevelPlanet(number, title);
        }

        /// <summary>A level's planet, built once: the level scene holds it, and it is registered at its address with its icon.</summary>
        static LevelPlanetData LevelPlanet(int number, string title)
        {
            if (levelPlanets.TryGetValue(number, out var planet)) return planet;
            planet = levelPlanets[number] = Asset<LevelPlanetData>($"LevelPlanetDataLevel{number - 1}");
            Set(planet, "levelIndex", number);
            Set(planet, "planetIndex", number);
            Set(planet, "title", title);
            Term($"Locations/{title}", title);
            Set(planet, "planetIconReference", new AssetReferenceT<Sprite>(PlanetIconKey));
            LevelSounds(planet);
            Addressables.Register(PlanetIconKey, Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero));
            Addressables.Register($"Planets/{planet.name}.asset", planet);
            return planet;
        }

        /// <summary>The control hint's Localize sits on the text it fills.</summary>
        static void OverlayButtonText(ControlsOverlayButton button)
            => Set(button, "localize", Component<Localize>(button.MyText.gameObject));

        /// <summary>The tutorial panel waits inactive until a tutorial initializes it (which activates it).</summary>
        static void IdleTutorialPanel(UI.Elements.TutorialPanel panel) => panel.gameObject.SetActive(false);

        /// <summary>The gameplay screen leaves the players on their gameplay map; its zone panel waits hidden for a dungeon.</summary>
        static void GameplayZonePanel(GameplayScreen screen)
        {
            Set(screen, "switchToUIControls", false);
            Wire(screen, "zonePanel");
            ((Component)Get(screen, "zonePanel")).gameObject.SetActive(false);
        }

        /// <summary>The save-slot screen: three slots, each with its planet icon and name, date, playtime, completion and stats.</summary>
        static void SaveSlots(SaveSlotScreen screen)
        {
            var slots = new SaveSlotElement[3];
            for (var i = 0; i < slots.Length; i++)
                slots[i] = Terms(Wire(MenuPart<SaveSlotElement>(screen, $"SaveSlot{i}"), "planetIcon", "planetNameText", "dateText", "playtimeText", "completionText",
                    "stats"), ("planetNameText", "empty"));
            Set(screen, "saveSlotElements", slots);
        }

        /// <summary>The co-op screen: a slot per input user, each with its panels, title curve and skin buttons, and the join action.</summary>
        static void CoopSlots(UI.Screens.CoopScreen.CoopScreen screen)
        {
            // One slot per input user the input manager takes (its maxUserCount).
            var slots = new CoopScreenPlayer[4];
            for (var i = 0; i < slots.Length; i++)
            {
                var slot = slots[i] = Wire(MenuPart<CoopScreenPlayer>(screen, $"Player{i}"), "playerArrowImage", "playerTitleText", "infoPanel", "infoPanelImage",
                    "infoPanelTitleText", "characterPanel", "characterTitleText", "characterLockIcon", "characterPreview", "previousButton", "nextButton",
                    "controllerPanel", "controllerCanvasGroup", "controllerTitleText");
                // Each panel holds its parts, so switching it shows and hides them together.
                foreach (var (panel, parts) in new[] { ("infoPanel", new[] { "infoPanelImage", "infoPanelTitleText" }),
                    ("characterPanel", new[] { "characterTitleText", "characterLockIcon", "characterPreview", "previousButton", "nextButton" }),
                    ("controllerPanel", new[] { "controllerTitleText" }) })
                    foreach (var part in parts) ((Component)Get(slot, part)).transform.SetParent(((GameObject)Get(slot, panel)).transform, false);
                Set(slot, "characterTitlePopCurve", new AnimationCurve(new Keyframe(0f, 1f)));
                ((TMPro.TMP_Text)Get(slot, "playerTitleText")).text = $"Player {i + 1}";
                ((TMPro.TMP_Text)Get(slot, "characterTitleText")).text = "Ready";
                ((RectTransform)((Component)Get(slot, "characterPreview")).transform).sizeDelta = new Vector2(256, 256);
                foreach (var button in new[] { "previousButton", "nextButton" })
                    Set(Get(slot, button), "m_TargetGraphic", Component<Image>(((Component)Get(slot, button)).gameObject));
            }
            Set(screen, "players", slots);
            JoinAction = Asset<InputActionAsset>("JoinActions").AddActionMap("Join").AddAction("Join");
            Set(screen, "joinAction", InputActionReference.Create(JoinAction));
        }

        /// <summary>The settings screen: a tab per page, each page with its controls and their value texts.</summary>
        static void SettingsPages(SettingsScreen screen)
        {
            var controls = MenuPart<SettingsControlsModule>(screen, "Controls");
            var audio = Wire(MenuPart<SettingsAudioModule>(screen, "Audio"), "masterVolume", "masterVolumeText", "sfxVolume", "sfxVolumeText", "musicVolume",
                "musicVolumeText", "environmentVolume", "environmentVolumeText");
            var graphics = Wire(MenuPart<SettingsGraphicsModule>(screen, "Graphics"), "resolution", "graphicsPreset", "windowModeToggle", "ssaoToggle", "bloomToggle",
                "chromaticAbberationToggle", "colorGradeToggle", "vignettaToggle", "lensDistortionToggle", "vSyncToggle", "frameRateSlider", "frameRateText");
            // The slider's far end lifts the cap, and the number's own text reads its word there.
            Set(graphics, "frameRates", new[] { 30, 60, 90, 120, -1 });
            Terms(graphics, ("frameRateText", "unlimited"));
            Set(graphics, "frameRateLocalizer", ((Component)Get(graphics, "frameRateText")).GetComponent<Localize>());
            var general = Wire(MenuPart<SettingsGeneralModule>(screen, "General"), "languages", "languageText", "cameraSensitivity", "cameraSensitivityText",
                "invertYAxis", "invertXAxis", "cameraShake", "manualSwitchTool", "showPlayerIndicators", "manualActions", "mouseCameraToggle", "horizontalSplitScreen");
            foreach (var (module, options) in new (Component, string)[] { (graphics, "resolution"), (graphics, "graphicsPreset"), (general, "languages") })
                Wire((SelectableOptions)Get(module, options), "valueText");
            var tabs = new (SettingsTabType, SettingsModule)[] { (SettingsTabType.Controls, controls), (SettingsTabType.Audio, audio), (SettingsTabType.Graphics, graphics), (SettingsTabType.General, general) };
            var settingsTabs = new SettingsScreen.SettingsTab[tabs.Length];
            for (var i = 0; i < tabs.Length; i++)
            {
                settingsTabs[i] = new SettingsScreen.SettingsTab();
                Set(settingsTabs[i], "type", tabs[i].Item1);
                Set(settingsTabs[i], "module", tabs[i].Item2);
            }
            Set(screen, "tabs", settingsTabs);
        }

        /// <summary>
        /// The main menu's buttons, each linked to the screen's method: Start game (the element selected first), Settings,
        /// Credits, and Quit on the exit button's object.
        /// </summary>
        static void MainMenuButtons(MainMenuScreen menu)
        {
            ((CustomButton)Get(menu, "defaultSelectable")).OnClick.AddPersistentListener(menu.StartGameButton);
            MenuButton(menu, menu.SettingsButton);
            MenuButton(menu, menu.CreditsButton);
            Component<CustomButton>((GameObject)Get(menu, "exitButton")).OnClick.AddPersistentListener(menu.QuitButton);
        }

        /// <summary>
        /// The pause screen, with the planet's progress text and its buttons, each linked to the screen's method: Back to
        /// game (the element selected first), Player settings, Settings and Exit to the main menu.
        /// </summary>
        static void PauseScreen()
        {
            var pause = Screen<UI.Screens.PauseScreen.PauseScreen>(GameScreenType.Pause, "progressText");
            Set(pause, "defaultSelectable", MenuButton(pause, pause.BackToGame));
            MenuButton(pause, pause.PlayerSettingsButton);
            MenuButton(pause, pause.OpenSettings);
            MenuButton(pause, pause.ExitToMainMenu);
        }

        /// <summary>A screen's button: a CustomButton part, named after the screen's method its click calls.</summary>
        static CustomButton MenuButton(Component screen, UnityEngine.Events.UnityAction click)
        {
            var button = MenuPart<CustomButton>(screen, click.Method.Name);
            button.OnClick.AddPersistentListener(click);
            return button;
        }

        /// <summary>A part of a screen: a child UI element holding the component.</summary>
        static T MenuPart<T>(Component parent, string name) where T : Component
        {
            var part = new GameObject(name, typeof(RectTransform));
            part.transform.SetParent(parent.transform, false);
            return Component<T>(part);
        }
    }
}
