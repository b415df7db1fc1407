// The player's data that play reads (camera blends and cameras, canvas parts, the exit pop-up), the level list with each level's scene, and the input maps' actions.
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using UI.Elements.Radial;
using UI.Indicators;
using UI.PerPlayerUI;
using UI.Screens.MainMenuScreen;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Start
{
    public static partial class Boot
    {
        public const string SecondLevelKey = "Level_2";
        public const string CreditsLevelKey = "Credits";

        /// <summary>
        /// The level list: each level's key (its scene's name too), its one-based number and its planet's title. The
        /// credits level has the number MainMenuScreen.CreditsButton asks for (its creditsLevelIndex, -2000).
        /// </summary>
        public static readonly (string key, int number, string title)[] Levels =
        {
            (LevelKey, 1, "Planet 1"),
            (SecondLevelKey, 2, "Planet 2"),
            (CreditsLevelKey, -2000, "Credits"),
        };

        /// <summary>The debug profile's level lists: every level's scene under its key, numbered as in Levels.</summary>
        static void LevelList(DebugData debugData)
        {
            Set(debugData, "remoteLevelJSON", JsonUtility.ToJson(new RemoteLevels { remoteLevels = Levels.Select(level => new RemoteLevel { k = level.key, p = level.key }).ToArray() }));
            Set(debugData, "manualLevelJSON", JsonUtility.ToJson(new ManualLevels { manualLevels = Levels.Select(level => new ManualLevel { k = level.key, n = level.number }).ToArray() }));
        }

        /// <summary>The main levels in AssetData, each on its own planet.</summary>
        static void PlanetLevels(AssetData data)
        {
            var numbers = Levels.Where(level => level.number > 0).Select(level => level.number).ToArray();
            Set(data, "levelIndexes", numbers);
            Set(data, "planetConnectedLevels", numbers.Select(number => new PlanetConnectedLevels(number, new List<int> { number })).ToList());
        }

        /// <summary>
        /// The player's parts play reads: the camera brain's blend from the menu camera into play, the post-processing
        /// camera the level map switches off, the canvas's indicators of the other players, the level-up particles its
        /// content fades and the UI particles, and the billboard point its health bar and damage numbers hang from.
        /// </summary>
        static void PlayerParts(Player player)
        {
            var rig = (PlayerCameraController)Get(player, "cameraController");
            var brain = (CinemachineBrain)Get(rig, "brain");
            brain.m_CustomBlends = Asset<CinemachineBlenderSettings>("PlayerCameraBlends");
            brain.m_CustomBlends.m_CustomBlends = new[]
            {
                new CinemachineBlenderSettings.CustomBlend
                {
                    m_From = nameof(PlayerCameraType.MainMenu), m_To = nameof(PlayerCameraType.FreeLook), m_Blend = new CinemachineBlendDefinition(1f),
                },
            };
            Set(rig, "uberCamera", Component<UberCamera>(brain.gameObject));
            // The shaders the camera's post-processing materials are made from, loaded as blank assets like all art here.
            var resources = Asset<UberResources>();
            foreach (var shader in new[] { "_ssaoShader", "_bloomShader", "_postProcessShader", "_shadowCasterShader" })
                Set(resources, shader, (Shader)System.Activator.CreateInstance(typeof(Shader), true));

            var canvas = (PlayerCanvas)Get(player, "playerCanvas");
            var indicators = Wire((IndicatorsManager)Get(canvas, "indicatorsManager"), "container");
            Set(indicators, "indicatorPrefab", Prefab("Indicator", typeof(RectTransform), typeof(Image)).GetComponent<Image>());
            Wire(canvas, "hidableContent.levelUpParticleSystem");
            var particle = Wire((PlayerUIParticle)Get(canvas, "playerUIParticle"), "particleHolder", "canvasRect");
            Set(particle, "uiCamera", Get(rig, "uiCamera"));
            Set(particle, "particlePrefab", Prefab("UIParticle", typeof(RectTransform), typeof(Image)).GetComponent<Image>());

            var billboard = new GameObject("Billboard").transform;
            billboard.SetParent(player.transform, false);
            Set(player, "billboard", new Optional<Transform>(billboard));
        }

        /// <summary>
        /// The HUD's tool panel: an item for each tool, and under its holder an indicator for each tool, in the order
        /// PlayerInventory rotates them (the panel finds a tool's indicator by its place in that rotation).
        /// </summary>
        static void ToolPanel(InventoryItemPanel panel)
        {
            ToolItems<ToolItem>(panel, "toolItems");
            var holder = (GameObject)Get(panel, "toolIndicatorHolder");
            foreach (var indicator in Parts<InventoryToolIndicator>(panel, "toolIndicators", PlayerInventory.toolRotation.Length))
            {
                indicator.transform.SetParent(holder.transform, false);
                Wire(indicator, "image", "activeHighlight");
            }
        }

        /// <summary>
        /// Fills a ToolItem array field with an item of type T for each tool, in PlayerInventory's rotation (axe, sword,
        /// pickaxe): its tool type, its icon and its level label's parameters.
        /// </summary>
        static T[] ToolItems<T>(Component owner, string field) where T : ToolItem
        {
            var items = Parts<T>(owner, field, PlayerInventory.toolRotation.Length);
            for (var i = 0; i < items.Length; i++)
            {
                Set(items[i], "toolType", PlayerInventory.toolRotation[i]);
                Terms(Wire(items[i], "icon", "labelParams"), ("labelParams", "item level"));
            }
            return items;
        }

        /// <summary>
        /// The action wheel's slots: one for each action that does something (inventory, map, and boosters, whose slot is a
        /// booster slot), each with its highlight; left at the wheel's centre, they are spaced evenly clockwise from the top.
        /// </summary>
        static void ActionWheel(RadialMenu wheel)
        {
            var slots = new List<RadialMenuSlot>();
            foreach (PlayerUIRadialActionType action in System.Enum.GetValues(typeof(PlayerUIRadialActionType)))
            {
                if (action == PlayerUIRadialActionType.None) continue;
                var type = action == PlayerUIRadialActionType.Boosters
                    ? typeof(BoosterRadialMenuSlot)
                    : typeof(PlayerUIRadialMenuSlot);
                var slot = new GameObject(action.ToString(), typeof(RectTransform));
                slot.transform.SetParent(wheel.transform, false);
                var part = (PlayerUIRadialMenuSlot)Deserialize(slot.AddComponent(type));
                Set(part, "targetAction", action);
                slots.Add(Wire(part, "selectedHighlight"));
            }
            Set(wheel, "slots", slots.ToArray());
        }

        /// <summary>The main menu's exit pop-up: its screen, icon texts and buttons, whose clicks exit and cancel.</summary>
        static void ExitPopUp(MainMenuScreen mainMenu)
        {
            var popUp = Terms(Wire((ExitPopUp)Get(mainMenu, "exitPopUp"), "acceptIconText", "declineIconText", "exitButton", "cancelButton"),
                ("acceptIconText", "exit"), ("declineIconText", "back"));
            Set(popUp, "mainMenuScreen", mainMenu);
            ((CustomButton)Get(popUp, "exitButton")).OnClick.AddPersistentListener(popUp.ExitGame);
            ((CustomButton)Get(popUp, "cancelButton")).OnClick.AddPersistentListener(popUp.Cancel);
        }

        /// <summary>The preview the action-type screen animates.</summary>
        static void SelectActionTypePreview()
        {
            Component<Animator>(prefabs.Find("SelectActionTypePreview").gameObject);
        }

        /// <summary>The actions the fishing mini-game and the redeem pop-up listen for, in their own maps.</summary>
        static void MapActions(InputActionMap fishing, InputActionMap redeem)
        {
            foreach (var name in new[] { InputManagement.InputActions.UIUp, InputManagement.InputActions.UIDown, InputManagement.InputActions.UILeft,
                         InputManagement.InputActions.UIRight, InputManagement.InputActions.Cancel })
                fishing.AddAction(name);
            foreach (var name in new[] { InputManagement.InputActions.UIButtonDown, InputManagement.InputActions.UIButtonRight })
                redeem.AddAction(name);
        }
    }
}
