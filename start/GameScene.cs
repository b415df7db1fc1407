// The data of the game scene, its level and the assets they load: the plainest the boot needs, and no art.
using System;
using System.Collections.Generic;
using System.Reflection;
using Cinemachine;
using InputManagement;
using Managers;
using Pawns.Attributes;
using Pawns.Player;
using Rennotra.ProcessManagement;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using VALLALIO.Achievements;
using VALLALIO.Steam;
using VALLALIO.UI.Elements;

namespace Start
{
    public static partial class Boot
    {
        /// <summary>
        /// BuildGameScene hands this to the AssetManager, so it must be assigned before the scene
        /// is built; otherwise the manager receives null.
        /// </summary>
        static AssetData assetData;
        /// <summary>
        /// Assigned in Screens, which runs inside AssetData, and read in BuildGameUI. AssetData
        /// must therefore run before the game scene is built.
        /// </summary>
        static PreviewScene previewScene;
        /// <summary>
        /// Assigned at the start of AssetData and read by every ControlsOverlay call, for both the
        /// game UI's overlay and the player canvas's.
        /// </summary>
        static UI.Screens.MainMenuScreen.ControlsOverlayButton controlsOverlayButton;

        /// <summary>The objects of "GameScene": created inactive, given their data, then woken together as a loaded scene is.</summary>
        static void BuildGameScene()
        {
            // Holds every object created by Add, in creation order. The final loop activates them
            // from this list.
            var objects = new List<GameObject>();
            // Each object is created inactive before its components are added, so Unity holds back
            // their Awake and OnEnable until activation, after every reference below is set.
            // Components are added and passed through Deserialize one at a time, in the order the
            // types are listed.
            GameObject Add(string name, params Type[] components)
            {
                var gameObject = new GameObject(name);
                gameObject.SetActive(false);
                foreach (var type in components) Deserialize(gameObject.AddComponent(type));
                objects.Add(gameObject);
                return gameObject;
            }

            // AssetManager is listed before ProcessManager on the same object, and the next line
            // hands that ProcessManager to it. This object is also first in the list, so its
            // components wake first.
            var assetManager = Add("AssetManager", typeof(AssetManager), typeof(ProcessManager)).GetComponent<AssetManager>();
            Set(assetManager, "processManager", assetManager.GetComponent<ProcessManager>());
            Set(assetManager, "mathData", Asset<MathData>());
            Set(assetManager, "assetData", assetData);
            Set(assetManager, "curveData", Asset<CurveData>());

            // The same DebugData instance is filled by LevelList before the DebugManager receives
            // it.
            var debugData = Asset<DebugData>();
            LevelList(debugData);
            Set(Add("DebugManager", typeof(DebugManager)).GetComponent<DebugManager>(), "debugProfile", debugData);

            Add("GameManager", typeof(GameManager));
            Add("SaveManager", typeof(SaveManager));
            Add("LevelManager", typeof(LevelManager));
            Add("SaveDataCache", typeof(SaveDataCache));
            Add("PlaytimeCounter", typeof(PlaytimeCounter));
            Add("SteamManager", typeof(SteamManager));
            Achievements(Add("AchievementManager", typeof(AchievementManager)).GetComponent<AchievementManager>());
            Add("InputManager", typeof(InputManager));
            Add("EnvironmentManager", typeof(EnvironmentManager));
            Add("SettingsManager", typeof(SettingsManager));
            Add("ProgressTracker", typeof(ProgressTracker));
            BuildSoundManager(Add("SoundManager", typeof(SoundManager)).GetComponent<SoundManager>());
            // RectTransform is listed first so the GameUI object has a UI transform from the
            // start.
            BuildGameUI(Add("GameUI", typeof(RectTransform), typeof(GameUI)).GetComponent<GameUI>());

            // Activating in list order makes Awake and OnEnable run in the order the objects were
            // added.
            foreach (var gameObject in objects) gameObject.SetActive(true);
        }

        /// <summary>The audio parts the sound manager sorts by type, each with the outputs and mixer it drives.</summary>
        static void BuildSoundManager(SoundManager soundManager)
        {
            // Part records each component in creation order. The finished list becomes the sound
            // manager's components.
            var parts = new List<AudioComponent>();
            T Part<T>() where T : AudioComponent
            {
                var part = Component<T>(soundManager.gameObject);
                parts.Add(part);
                return part;
            }
            var configuration = Part<AudioConfiguration>();
            // The listener goes on the sound manager's own object.
            Set(configuration, "listener", Component<AudioListener>(soundManager.gameObject));
            Set(configuration, "masterMix", new UnityEngine.Audio.AudioMixer());
            var outputs = Part<AudioOutputs>();
            Wire(outputs, "buttonsOut", "uiEventsOut", "gibsOut", "puzzleOut", "itemsOut", "pawnOut", "gameplay", "main", "cutsceneOut");
            Part<SoundSourcePooler>();
            Part<MusicSystem>();
            Part<AudioStateControl>();
            Part<AmbienceControl>();
            // The clip is added to the loaded SoundData before the caster receives it, so the
            // caster's data holds one clip named AbilityStart.
            var abilityStart = Asset<SoundData>("AbilityStart");
            abilityStart._clips.Add(new AudioClip { name = "AbilityStart" });
            Set(Part<AbilitySoundCaster>(), "abilityStart", abilityStart);
            // This is set after every Part call, so the list is complete. A part added after this
            // line would not be in it.
            Set(soundManager, "components", parts);
            SceneSounds(soundManager);
        }

        /// <summary>The UI canvas: its panels, the loading screen, and the gameplay screen placed in the scene.</summary>
        static void BuildGameUI(GameUI gameUI)
        {
            // Wire runs before the Get calls below, which read back the parts it named.
            Wire(gameUI, "canvas", "canvasRect", "screenHolder", "previewHolder", "particleHolder", "resourcePanel", "tutorialPanel", "popPopUpManager", "controlsOverlay", "loadingScreen", "uiCamera");
            // The player canvas uses this same routine, so both overlays get the one button
            // prefab.
            ControlsOverlay((UI.PerPlayerUI.ControlsOverlay)Get(gameUI, "controlsOverlay"));
            Wire((ResourcePanel)Get(gameUI, "resourcePanel"), "rect", "canvasGroup", "inventoryPanel", "mapPanel", "controlsText", "openLevelMapText",
                "_horizontalLayoutData._layoutParent", "_horizontalLayoutData._slideInPivot", "_horizontalLayoutData._particlePivot");
            ResourcePanelElements((ResourcePanel)Get(gameUI, "resourcePanel"));
            Wire((UI.Elements.TutorialPanel)Get(gameUI, "tutorialPanel"), "panelCanvasGroup", "contentCanvasGroup", "rect", "hintLabelTextMeshPro");
            IdleTutorialPanel((UI.Elements.TutorialPanel)Get(gameUI, "tutorialPanel"));
            var loadingScreen = (LoadingScreen)Get(gameUI, "loadingScreen");
            // The loading screen gets its CanvasGroup before its own parts are wired.
            Component<CanvasGroup>(loadingScreen.gameObject);
            Wire(loadingScreen, "loadingBar", "versionText");

            // Every other screen is a prefab registered by Screen<T>; this one is built directly
            // in the scene under screenHolder. SetParent with false keeps its local layout values
            // rather than its world position.
            var gameplay = new GameObject("GameplayScreen", typeof(RectTransform));
            gameplay.transform.SetParent((Transform)Get(gameUI, "screenHolder"), false);
            Set(Component<GameplayScreen>(gameplay), "type", GameScreenType.Gameplay);
            GameplayZonePanel(gameplay.GetComponent<GameplayScreen>());
            Set(gameUI, "previewScenePrefab", previewScene);
            // The gameplay screen is the only initial screen.
            Set(gameUI, "initialScreens", new GameScreen[] { gameplay.GetComponent<GameplayScreen>() });
            LeaderboardScreen(gameUI);
        }

        /// <summary>A controls overlay: its two button rows and the button it fills them with.</summary>
        static void ControlsOverlay(UI.PerPlayerUI.ControlsOverlay overlay)
        {
            Wire(overlay, "leftContainer", "rightContainer");
            Set(overlay, "buttonPrefab", controlsOverlayButton);
        }

        /// <summary>A level's scene, loaded under its level's key: the level with its planet, skybox, environment and shark.</summary>
        static void BuildLevelScene(string key, int number, string title)
        {
            // The object is named after the key the scene is loaded under. It stays inactive until
            // the planet, skybox, environment, shark and map are all set.
            var gameObject = new GameObject(key);
            gameObject.SetActive(false);
            var level = Component<Level>(gameObject);
            var planet = LevelPlanet(number, title);
            Set(level, "planetData", planet);
            Set(level, "skybox", Asset<SkyboxData>());
            Set(level, "environmentData", Asset<EnvironmentData>());
            // SharkKey is also the key AssetData registers the shark prefab under, so this
            // reference resolves to that prefab.
            Set(level, "SharkAssetReference", new AssetReferenceT<GameObject>(SharkKey));
            Set(level, "levelMapPrefab", levelMapPrefab);
            gameObject.SetActive(true);
        }

        /// <summary>
        /// The game's data asset (the level list, the player and its skin, the controller sprite sheets), and with it the
        /// prefabs the boot loads by address.
        /// </summary>
        static AssetData AssetData()
        {
            // Built first because every ControlsOverlay call reads controlsOverlayButton.
            controlsOverlayButton = Wire(Prefab("ControlsOverlayButton", typeof(RectTransform), typeof(UI.Screens.MainMenuScreen.ControlsOverlayButton))
                .GetComponent<UI.Screens.MainMenuScreen.ControlsOverlayButton>(), "myText", "holdProgressImage", "holdProgressOuterImage", "canvasGroup");
            OverlayButtonText(controlsOverlayButton);
            var data = Asset<AssetData>();
            // The progression asset is placed on the data before LevelBoosters reads it back
            // through data.PlayerLevelProgression.
            Set(data, "playerLevelProgression", Asset<Data.PlayerLevelProgression>());
            LevelBoosters(data.PlayerLevelProgression);
            PlanetLevels(data);
            // A 1x1 blank texture fills both the loading sprite and the single skin texture.
            Set(data, "loadingSprite", Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero));
            Set(data, "playerSkinTextures", new Texture[] { new Texture2D(1, 1) });
            // Four masks, each holding a single layer bit: layers 20, 21, 22 and 23 (1 << 20 is
            // 1048576).
            Set(data, "cameraLayers", new LayerMask[] { 1 << 20, 1 << 21, 1 << 22, 1 << 23 });
            // Each AssetData field is named exactly like its sprite sheet asset, so one string
            // serves as both the field name and the asset name.
            foreach (var sheet in new[] { "KeyboardSprites", "UniversalControllerSprites", "XboxControllerSprites", "PlayStationControllerSprites", "SwitchControllerSprites" })
                Set(data, sheet, Asset<TMP_SpriteAsset>(sheet));
            var playerData = Asset<PawnData>("Player");
            Set(playerData, "pawnName", "Player");
            Set(playerData, "movementDatas.ground", Asset<MovementData>("Ground"));
            PlayerAssets(playerData);
            PlayerTools(playerData);
            FishingAssets();
            PlayerArmors();
            Set(data, "playerData", playerData);
            Set(data, "playerPrefab", PlayerPrefab());
            // Held as object so that Set writes into this same instance, which is then cast back
            // when placed in the array.
            object skin = new AssetData.PlayerSkinData();
            Set(skin, "AssetReference", new AssetReferenceT<GameObject>(PlayerSkinKey));
            Set(skin, "Default", true);
            Set(data, "PlayerSkins", new[] { (AssetData.PlayerSkinData)skin });
            // PlayerSkinKey is also the key in the skin's AssetReference above, so the default
            // skin loads this prefab.
            Addressables.Register(PlayerSkinKey, SkinPrefab());
            Addressables.Register(SharkKey, Prefab("Shark", typeof(Shark)));
            // Screens also assigns previewScene, which BuildGameUI reads later.
            Screens();
            ResourceAssets(data);
            MenuAssets(data);
            ScenePrefabs(data);
            return data;
        }

        /// <summary>The player: the pawn and its parts, its input, camera rig and own canvas.</summary>
        static Player PlayerPrefab()
        {
            // All player components are added in one Prefab call, so Link below finds them on the
            // same object.
            var player = Prefab("Player", typeof(Player), typeof(PlayerHealth), typeof(PlayerAttributes), typeof(PlayerActions), typeof(PlayerMovement), typeof(PlayerInventory),
                typeof(Data.Repositories.EffectRepository.PlayerEffects)).GetComponent<Player>();
            Link(player, "input", "rigidbody", "collider", "attributes", "effects", "health", "combat", "actions", "movement", "inventory", "state",
                "controls", "zoneTracker", "boosters", "xRay", "abilitySoundControl");
            Wire(player, "cameraController", "playerCanvas");
            var prefab = player.gameObject;
            // Collected at this point, including inactive children. PawnComponents added by the
            // steps after this line are not in the array.
            Set(player, "components", prefab.GetComponentsInChildren<PawnComponent>(true));
            Wire(player, "skylight", "audioListener", "playerPetFollowPoint");
            CameraRig(player, prefab.GetComponent<PlayerInput>());
            PlayerCanvas((UI.PerPlayerUI.PlayerCanvas)Get(player, "playerCanvas"));
            PlayerParts(player);
            // Assigned before the UI input module reads it back two lines down, so the module and
            // PlayerInput share one InputActionAsset.
            prefab.GetComponent<PlayerInput>().actions = InputActions();
            Link(prefab.GetComponent<PlayerControls>(), "input", "multiplayerEventSystem", "inputSystemUIInputModule");
            prefab.GetComponent<UnityEngine.InputSystem.UI.InputSystemUIInputModule>().actionsAsset = prefab.GetComponent<PlayerInput>().actions;
            Wire(prefab.GetComponent<AbilitySoundController>(), "source");
            return player;
        }

        /// <summary>The player's camera rig: its camera and brain, the UI camera, the follow target and the virtual cameras.</summary>
        static void CameraRig(Player player, PlayerInput input)
        {
            var rig = (PlayerCameraController)Get(player, "cameraController");
            Wire(rig, "uiCamera", "target", "brain");
            // The player's input uses the Camera added to the brain's object.
            input.camera = Component<Camera>(((CinemachineBrain)Get(rig, "brain")).gameObject);
            var cameras = new List<PlayerVirtualCamera>();
            // Four virtual cameras: only the free look uses CinemachineFreeLook, and the other
            // three use a plain virtual camera.
            foreach (var (type, cameraType) in new[] { (PlayerCameraType.MainMenu, typeof(CinemachineVirtualCamera)), (PlayerCameraType.FreeLook, typeof(CinemachineFreeLook)),
                         (PlayerCameraType.LevelMap, typeof(CinemachineVirtualCamera)), (PlayerCameraType.Fishing, typeof(CinemachineVirtualCamera)) })
            {
                // Each camera object is named after its PlayerCameraType value and parented to the
                // rig with its local transform kept.
                var virtualCamera = Component<PlayerVirtualCamera>(new GameObject(type.ToString()));
                virtualCamera.transform.SetParent(rig.transform, false);
                Set(virtualCamera, "type", type);
                // The Cinemachine component is added by its runtime type, passed through
                // Deserialize, and then used through the common base class.
                var camera = (CinemachineVirtualCameraBase)Deserialize(virtualCamera.gameObject.AddComponent(cameraType));
                // The free look orbits the rig's follow target, which the controller moves with the player.
                if (type == PlayerCameraType.FreeLook) camera.Follow = camera.LookAt = (Transform)Get(rig, "target");
                Set(virtualCamera, "virtualCamera", camera);
                cameras.Add(virtualCamera);
            }
            // The array keeps the order listed above: main menu, free look, level map, fishing.
            Set(rig, "virtualCameras", cameras.ToArray());
        }

        /// <summary>The player's own canvas: its labels, panels and booster info.</summary>
        static void PlayerCanvas(UI.PerPlayerUI.PlayerCanvas canvas)
        {
            Wire(canvas, "controlsOverlay", "screenHolder", "transitionAnimator", "playerInfoPC", "playerInfoSwitch", "inventoryItemPanel", "boosterCardInfo",
                "actionPanel", "levelUpText", "playerBuffs", "playerUIParticle", "indicatorsManager", "hidableContent.canvasGroup",
                "removeBoosterCardAnimation");
            // The level-up hint's Localize fills the text that scales in.
            Set(canvas, "levelUpTextLocalize", Component<I2.Loc.Localize>(((Component)Get(canvas, "levelUpText")).gameObject));
            ControlsOverlay((UI.PerPlayerUI.ControlsOverlay)Get(canvas, "controlsOverlay"));
            // Both player info panels are wired with the same two parts.
            foreach (var info in new[] { "playerInfoPC", "playerInfoSwitch" }) Wire((Component)Get(canvas, info), "playerTitleText", "controllerImages");
            Wire((Component)Get(canvas, "inventoryItemPanel"), "toolIndicatorHolder", "controlsText", "background");
            ToolPanel((InventoryItemPanel)Get(canvas, "inventoryItemPanel"));
            Wire((Component)Get(canvas, "actionPanel"), "canvasGroup", "rect", "radialMenu");
            // The radial menu is read from the action panel after the Wire above has set it.
            ActionWheel((UI.Elements.Radial.RadialMenu)Get(Get(canvas, "actionPanel"), "radialMenu"));
            Wire((Component)Get(canvas, "boosterCardInfo"), "standaloneControls", "defaultControls", "standaloneControlsText", "defaultControlsText", "levelText",
                "progressBar", "levelUpContent", "animator");
            Wire((Component)Get(canvas, "removeBoosterCardAnimation"), "animator", "rarity", "title", "icon");
        }

        /// <summary>The game's input actions: the gameplay and UI maps with the actions InputActions names, and the fishing and redeem maps.</summary>
        static InputActionAsset InputActions()
        {
            // The maps below are added to this loaded asset, and the same asset is returned.
            var actions = Asset<InputActionAsset>("InputActions");
            var maps = new List<InputActionMap>();
            // The maps are created in this order, which fixes maps[0] as gameplay, maps[1] as UI,
            // and maps[2] and maps[3] as the fishing and redeem maps passed to MapActions.
            foreach (var map in new[] { InputManagement.InputActions.PlayerActionMapName, InputManagement.InputActions.UIActionMapName,
                         InputManagement.InputActions.FishingActionMapName, InputManagement.InputActions.RedeemActionMapName })
            {
                // Every map carries the pointer actions the UI input module is bound to.
                maps.Add(actions.AddActionMap(map));
                maps[^1].AddAction("Click");
                maps[^1].AddAction("Point");
            }
            var (player, ui) = (maps[0], maps[1]);
            // Reflection over InputActions' public static fields; IsLiteral keeps only the
            // constants.
            foreach (var field in typeof(InputManagement.InputActions).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                // Map-name constants are skipped, and so is the constant named Point, because
                // every map already has that action.
                if (!field.IsLiteral || field.Name.EndsWith("ActionMapName") || field.Name == "Point") continue;
                // Routing goes by the constant's value, not its name. A value starting with "UI",
                // or exactly Navigate, Submit or Cancel, goes to the UI map; any other value, such
                // as "Jump", goes to the gameplay map.
                var name = (string)field.GetValue(null);
                (name.StartsWith("UI") || name == "Navigate" || name == "Submit" || name == "Cancel" ? ui : player).AddAction(name);
            }
            MapActions(maps[2], maps[3]);
            return actions;
        }

        /// <summary>
        /// The player's skin: its body (the collider that hits meet, listed as attackable), animator and the points
        /// effects attach to.
        /// </summary>
        static GameObject SkinPrefab()
        {
            var skin = Link(Prefab("PlayerSkin", typeof(PawnSkin)).GetComponent<PawnSkin>(), "rigidbody", "animator", "animatorEventHandler", "pawnParticles");
            var body = Component<CapsuleCollider>(skin.gameObject);
            // Centered one unit up with a height of 2, the capsule spans local y 0 to 2 with a
            // diameter of 1, so it stands on the skin's origin.
            body.center = Vector3.up;
            body.height = 2f;
            body.radius = 0.5f;
            // The body capsule is the only collider listed as attackable.
            Set(skin, "attackableColliders", new Collider[] { body });
            Wire(skin, "skinnedMeshRenderer", "centerPoint", "billboardPoint", "headPoint", "chestPoint", "leftHandPoint", "rightHandPoint", "baseBone");
            Wire((PawnParticles)Get(skin, "pawnParticles"), "swimmingEffect.value", "levelUpEffectController");
            ((SkinnedMeshRenderer)Get(skin, "skinnedMeshRenderer")).sharedMaterial = new Material((Shader)null) { name = "PlayerSkin" };
            return skin.gameObject;
        }

        /// <summary>The screens the boot preloads, each under its GameScreenType name, and the previews they load.</summary>
        static void Screens()
        {
            var mainMenu = Screen<UI.Screens.MainMenuScreen.MainMenuScreen>(GameScreenType.MainMenu, "preview", "contentCanvasGroup", "defaultSelectable",
                "exitButton", "continueButtonContent", "startNewGameButtonContent", "exitPopUp");
            ExitPopUp(mainMenu);
            MainMenuButtons(mainMenu);
            Set(mainMenu, "skyboxData", Asset<SkyboxData>());
            ((RectTransform)((Preview)Get(mainMenu, "preview")).transform).sizeDelta = new Vector2(512, 512);
            // The main menu's preview is sized to 512 by 512 just above. This preview scene is
            // kept for BuildGameUI, which gives it to GameUI as previewScenePrefab.
            previewScene = Wire(Prefab("PreviewScene", typeof(PreviewScene)).GetComponent<PreviewScene>(), "camera");
            CoopSlots(Screen<UI.Screens.CoopScreen.CoopScreen>(GameScreenType.Coop));
            SettingsPages(Screen<UI.Screens.MainMenuScreen.SettingsScreen>(GameScreenType.Settings));
            SaveSlots(Screen<SaveSlotScreen>(GameScreenType.SaveSlot, "selectedProfileTitle", "screenContent", "popupContent"));
            PauseScreen();
            Screen<SelectActionTypeScreen>(GameScreenType.SelectActionType, "automaticPreview", "manualPreview", "manualSelectable", "automaticSelectable",
                "manualDescriptionParams", "controlsSprite", "buttonAnimator");
            var portal = Screen<PortalScreen>(GameScreenType.PortalScreen, "rectTransform", "destinationScrollRect", "sunPreview", "sunPreviewObject");
            // The portal's scroll rect gets its content through Unity's serialized m_Content
            // field.
            Wire((ScrollRect)Get(portal, "destinationScrollRect"), "m_Content");
            // Both previews get the same two children, CameraTarget then Mesh, stored in that
            // order in transforms.
            foreach (var preview in new[] { "MainMenuPreview", "SelectActionTypePreview" })
            {
                var previewObject = Prefab(preview, typeof(PreviewObject)).GetComponent<PreviewObject>();
                Set(previewObject, "transforms", new[] { new GameObject("CameraTarget").transform, new GameObject("Mesh").transform });
                // The children are parented after the array is stored, read back through Get, so
                // each part ends up under its own preview object.
                foreach (var part in (Transform[])Get(previewObject, "transforms")) part.SetParent(previewObject.transform, false);
                Addressables.Register(preview, previewObject.gameObject);
            }
            SelectActionTypePreview();
        }

        /// <summary>A screen prefab registered under its type's name, with its animator and the named parts.</summary>
        static T Screen<T>(GameScreenType type, params string[] parts) where T : GameScreen
        {
            // The prefab's name, its type field and its registration key all use the enum's name;
            // for example, GameScreenType.Coop is registered as "Coop".
            var screen = Prefab(type.ToString(), typeof(RectTransform), typeof(T)).GetComponent<T>();
            Set(screen, "type", type);
            // The animator is wired before the screen's own named parts.
            Wire(screen, "animator");
            Wire(screen, parts);
            Addressables.Register(type.ToString(), screen.gameObject);
            return screen;
        }
    }
}
