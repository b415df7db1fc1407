// The prefabs, records, screens and pop-ups that AssetData, the player and the game name, and the debug panel's scene: the plainest each job needs, no art.
using System;
using System.Collections.Generic;
using Data;
using Data.Repositories.EffectRepository.Effects.Records;
using Data.Repositories.EffectUIRepository;
using DG.Tweening;
using I2.Loc;
using Pawns.Attributes;
using TMPro;
using UI.Elements;
using UI.PerPlayerUI;
using UI.PerPlayerUI.BoosterCardScreen;
using UI.PerPlayerUI.FishingMinigame;
using UI.World;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VALLALIO.UI.Elements;
using World.LevelMap;

namespace Start
{
    public static partial class Boot
    {
        public const string DebugPanelScene = "DebugPanel";
        public const string RedeemSkinKey = "RedeemSkin";
        public const string RedeemCode = "REDEEM";
        public const string BuffEffectId = "Buff";

        static LevelMap levelMapPrefab;
        static InfoPopup infoPopupUI;

        /// <summary>
        /// What AssetData names beyond the boot's data (layers, billboards, info pop-ups, effects, planets), the player's
        /// screens and pop-ups the game opens by name, the player canvas's buff bar, the level map and the debug panel's scene.
        /// </summary>
        static void ScenePrefabs(AssetData data)
        {
            infoPopupUI = InfoPopupPrefab("InfoPopupUI", InfoPopup.AnimationType.UI);
            Layers(data);
            Billboards(data);
            Set(data, "infoPopupWorld", InfoPopupPrefab("InfoPopupWorld", InfoPopup.AnimationType.World));
            Set(data, "infoPopupWorldDamageDefault", InfoPopupPrefab("InfoPopupWorldDamageDefault", InfoPopup.AnimationType.World));
            Set(data, "infoPopupWorldDamagePlayer", InfoPopupPrefab("InfoPopupWorldDamagePlayer", InfoPopup.AnimationType.World));
            SceneWorld(data);
            var buff = Effects(data);
            Planets(data);
            levelMapPrefab = LevelMapPrefab();
            MapCamera(data.PlayerPrefab);
            RedeemSkin(data);
            PlayerScreens(buff);
            PopUps();
            PlayerBuffs((PlayerBuffUI)Get(Get(data.PlayerPrefab, "playerCanvas"), "playerBuffs"), buff);
            SceneManager.Register(DebugPanelScene, BuildDebugPanelScene);
        }

        /// <summary>
        /// One plain layer for each of AssetData's masks, from 6 up, past the camera layers 20-23, combined as a
        /// project's layer settings combine them: pawn skins are what is attacked, so the attackable mask holds their
        /// layer too; the ground holds the surfaces that the ground step tells apart (death, lava, poison, water,
        /// underwater, vehicle and vehicle puzzle floors); the pawns are the player too. The player and its skin sit
        /// on their layers.
        /// </summary>
        static void Layers(AssetData data)
        {
            object layers = new AssetData.LayerMasks();
            var layer = 6;
            foreach (var field in typeof(AssetData.LayerMasks).GetFields())
            {
                field.SetValue(layers, (LayerMask)(1 << layer));
                layer = layer == 19 ? 24 : layer + 1;
            }
            var masks = (AssetData.LayerMasks)layers;
            masks.attackable |= masks.pawnSkin;
            masks.ground |= masks.death | masks.lava | masks.poison | masks.water | masks.underwater | masks.vehicle | masks.vehiclePuzzle;
            masks.pawn |= masks.player;
            Set(data, "layers", masks);
            data.PlayerPrefab.gameObject.SetLayer(masks.player);
            prefabs.Find("PlayerSkin").gameObject.SetLayerRecursive(masks.pawnSkin);
        }

        /// <summary>
        /// Each billboard controller that objects instantiate, loading its UI prefab registered under the UI's name; its
        /// reach is a trigger sphere of its default radius on the billboard layer (which the game's triggers pass over). AssetData
        /// names each after its type, but the planet pickup tracker's by a field of its own.
        /// </summary>
        static void Billboards(AssetData data)
        {
            void Billboard<T>(BillboardUI ui, string field = null) where T : BillboardController
            {
                var controller = Prefab(typeof(T).Name, typeof(T)).GetComponent<T>();
                Set(controller, "assetReference", new AssetReference(ui.name));
                var reach = Component<SphereCollider>(controller.gameObject);
                reach.isTrigger = true;
                reach.radius = (float)Get(controller, "defaultColliderRadius");
                controller.gameObject.SetLayer(data.Layers.billboard);
                Set(controller, "sphereCollider", new Optional<SphereCollider>(reach));
                Set(data, field ?? char.ToLower(typeof(T).Name[0]) + typeof(T).Name.Substring(1), controller);
            }
            Billboard<RefineryBillboardController>(Terms(BillboardUIPrefab<RefineryUI>("animator", "productsIcon", "productsProgressBar", "productsText",
                "productsMaxReachedText", "interactionContent", "interactionText", "infoPopupPoint", "interactingPlayerRectTransform",
                "interactingPlayerGraphics", "interactingPlayerKnobGraphics"), ("interactionText", "use")));
            Billboard<ConstructionBillboardController>(BillboardUIPrefab<ConstructionUI>("requirementsRect", "requirementsText", "interactionText"));
            Billboard<GenericBillboardController>(BillboardUIPrefab<GenericUI>("interactionText"));
            Billboard<VehicleBillboardController>(BillboardUIPrefab<VehicleUI>("travelTitleText", "travelCostText"));
            Billboard<MountableBillboardController>(BillboardUIPrefab<MountableUI>("localization"));
            Billboard<KrakenLegBillboardController>(BillboardUIPrefab<KrakenLegUI>("animator", "healthBarFill"));
            // One indicator of each kind for each of the four users the input manager allows.
            var interactable = BillboardUIPrefab<MultiplayerInteractableUI>("canvasGroup", "interactionText", "waitText");
            foreach (var indicators in new[] { "checkmarks", "playerIndicators", "indicatorBackgrounds", "indicatorGenericBackgrounds" })
                Parts<GameObject>(interactable, indicators, 4);
            Billboard<MultiplayerInteractableBillboardController>(interactable);
            Billboard<PickupBillboardController>(Terms(BillboardUIPrefab<PickupUI>("interactionText"), ("interactionText", "pickup")));
            // A pawn's health bar, its fill inside it, scaled in and out by its curves over the billboards' toggle time.
            var pawn = BillboardUIPrefab<PawnUI>("healthBar", "healthBarFill");
            ((Component)Get(pawn, "healthBarFill")).transform.SetParent((Transform)Get(pawn, "healthBar"), false);
            Set(pawn, "showCurve", AnimationCurve.Linear(0f, 0f, 0.25f, 1f));
            Set(pawn, "hideCurve", AnimationCurve.Linear(0f, 1f, 0.25f, 0f));
            Billboard<PawnBillboardController>(pawn);
            Billboard<PlanetPickupProgressTrackerBillboardController>(BillboardUIPrefab<PlanetPickupProgressTrackerUI>("percentageText"),
                "pickupProgressTrackerBillboardController");
        }

        /// <summary>A billboard's UI prefab on its own canvas, with the named parts, registered under its class name.</summary>
        static T BillboardUIPrefab<T>(params string[] parts) where T : BillboardUI
        {
            var ui = Wire(Link(UIPrefab<T>(typeof(T).Name), "canvas"), parts);
            Addressables.Register(ui.name, ui.gameObject);
            return ui;
        }

        /// <summary>A text pop-up: its canvas, rect and title, animated in the world (at a player) or on the UI.</summary>
        static InfoPopup InfoPopupPrefab(string name, InfoPopup.AnimationType type)
        {
            var popup = Link(UIPrefab<InfoPopup>(name), "canvas", "rect");
            Text(popup, "titleText");
            Set(popup, "animationType", type);
            return popup;
        }

        /// <summary>
        /// The default debuff of each type (the asset's name is its id, loaded as EffectRecords/{id}.asset), and the buff
        /// that the fish shop sells and the buff bar shows, with the UI record that gives it an icon. Returns the buff.
        /// </summary>
        static EffectRecord Effects(AssetData data)
        {
            var debuffs = new List<DebuffEffectRecord>();
            foreach (PawnDebuffType type in Enum.GetValues(typeof(PawnDebuffType)))
            {
                var debuff = Effect(Asset<DebuffEffectRecord>($"Debuff{type}"), 3f);
                Set(debuff, "type", type);
                Set(debuff, "damageInterval", 1f);
                Set(debuff, "damage", 1f);
                debuffs.Add(debuff);
            }
            Set(data, "defaultDebuffEffects", debuffs.ToArray());

            var buff = Effect(Asset<AttributeModifiersEffectRecord>(BuffEffectId), 30f);
            Set(buff, "attributeModifiers", new[] { new AttributeModifier(AttributeModifierType.Health, Core.ValueType.Flat, 10f) });
            var ui = Asset<EffectAttributeUIRecord>($"{BuffEffectId}UI");
            Set(ui, "effectRecord", buff);
            Set(ui, "sprite", new AssetReferenceT<Sprite>(ui.name));
            Set(ui, "titleKey", BuffEffectId);
            Set(ui, "descriptionKey", "HealthDescription");
            Addressables.Register(ui.name, BlankSprite());
            Set(data, "effectUIRecords", new List<EffectUIRecord> { ui });
            return buff;
        }

        /// <summary>An effect record that lasts the given seconds, registered at the address its id gives.</summary>
        static T Effect<T>(T record, float lifeTime) where T : EffectRecord
        {
            Set(record, "LifeTime", new Optional<float>(lifeTime));
            Addressables.Register($"EffectRecords/{record.Id}.asset", record);
            return record;
        }

        /// <summary>
        /// The main levels' planets (the first, which every reader skips, is the hub no portal leads to) with their icon,
        /// and the portal screen's planet entry, which it clones once per listed planet.
        /// </summary>
        static void Planets(AssetData data)
        {
            var planets = new LevelPlanetData[3];
            for (var i = 0; i < planets.Length; i++)
            {
                planets[i] = Asset<LevelPlanetData>($"MainLevelPlanetData{i}");
                Set(planets[i], "levelIndex", i);
                Set(planets[i], "planetIndex", i);
                Set(planets[i], "title", $"Planet {i}");
                Term($"Locations/Planet {i}", $"Planet {i}");
                Set(planets[i], "planetIconReference", new AssetReferenceT<Sprite>("PlanetIcon"));
            }
            Set(data, "MainLevelPlanetData", planets);
            Addressables.Register("PlanetIcon", BlankSprite());

            var planet = UIPrefab<PortalScreenPlanet>("PortalScreenPlanet");
            Set(planet, "RectTransform", planet.transform);
            Wire(planet, "resourceTextRectTransform", "resourceBackgroundRectTransform", "iconImage", "glowImage", "orbitLineImage", "titleBackgroundImage",
                "resourceBackgroundImage", "titleText", "infoText", "resourceText");
            Set(planet, "fadeCurve", new AnimationCurve(new Keyframe(0, 1)));
            Set(planet, "scaleCurve", new AnimationCurve(new Keyframe(0, 1)));
            Set(prefabs.Find(nameof(GameScreenType.PortalScreen)).GetComponent<PortalScreen>(), "planetPrefab", planet);
        }

        /// <summary>The level's map: a camera profile for each player count, the marker it places for each player, and its constructions' panel.</summary>
        static LevelMap LevelMapPrefab()
        {
            var map = Prefab("LevelMap", typeof(LevelMap)).GetComponent<LevelMap>();
            var settings = Asset<LevelMapCameraSettingsRecord>();
            var profiles = (Dictionary<Enums.PlayerCount, LevelMapCameraSettingsRecord.Profile>)Get(settings, "profiles");
            foreach (Enums.PlayerCount count in Enum.GetValues(typeof(Enums.PlayerCount)))
                profiles[count] = new LevelMapCameraSettingsRecord.Profile
                {
                    OrthoSizeMin = 10, OrthoSizeMax = 50, OrthoSizeDefault = 30,
                    FollowOffsetZMin = -100, FollowOffsetZMax = -50, FollowOffsetZDefault = -75,
                    FarClipPlaneMin = 100, FarClipPlaneMax = 200, FarClipPlaneDefault = 150, NearClipPlane = 0.1f,
                };
            Set(map, "cameraSettingsRecord", settings);
            var player = Wire(Prefab("MapPlayer", typeof(MapPlayer)).GetComponent<MapPlayer>(), "billboard");
            Set(player, "billboardUIAssetReference", new AssetReference(BillboardUIPrefab<MapPlayerUI>("playerTitleText").name));
            Set(map, "mapPlayerPrefab", player);
            Set(map, "mapConstructionUIReference", new AssetReference(BillboardUIPrefab<MapConstructionUI>("requirementsText").name));
            return map;
        }

        /// <summary>The player's map camera with the transposer the map zooms: the rig's own map camera gets it, or a new one is added.</summary>
        static void MapCamera(Player player)
        {
            var rig = (PlayerCameraController)Get(player, "cameraController");
            var cameras = new List<PlayerVirtualCamera>((PlayerVirtualCamera[])Get(rig, "virtualCameras"));
            var rigCamera = cameras.Find(camera => camera.Type == PlayerCameraType.LevelMap);
            if (rigCamera)
            {
                if (!rigCamera.GetComponent<Cinemachine.CinemachineTransposer>()) Component<Cinemachine.CinemachineTransposer>(rigCamera.gameObject);
                return;
            }
            var mapCamera = Component<PlayerVirtualCamera>(new GameObject(nameof(PlayerCameraType.LevelMap)));
            mapCamera.transform.SetParent(rig.transform, false);
            Set(mapCamera, "type", PlayerCameraType.LevelMap);
            Set(mapCamera, "virtualCamera", Component<Cinemachine.CinemachineVirtualCamera>(mapCamera.gameObject));
            Component<Cinemachine.CinemachineTransposer>(mapCamera.gameObject);
            cameras.Add(mapCamera);
            Set(rig, "virtualCameras", cameras.ToArray());
        }

        /// <summary>
        /// The secret skin a redeem code unlocks (the player's skin under its own address), listed among the skins, and the
        /// settings screen's redeem pop-up with the catalog that names it.
        /// </summary>
        static void RedeemSkin(AssetData data)
        {
            Addressables.Register(RedeemSkinKey, prefabs.Find("PlayerSkin").gameObject);
            object skin = new AssetData.PlayerSkinData();
            Set(skin, "AssetReference", new AssetReferenceT<GameObject>(RedeemSkinKey));
            Set(skin, "Secret", true);
            Set(data, "PlayerSkins", new List<AssetData.PlayerSkinData>(data.PlayerSkins) { (AssetData.PlayerSkinData)skin }.ToArray());

            var settings = prefabs.Find(nameof(GameScreenType.Settings)).GetComponent<UI.Screens.MainMenuScreen.SettingsScreen>();
            var popup = (RedeemPopUp)Get(Wire(settings, "redeemPopUp"), "redeemPopUp");
            popup.gameObject.SetActive(false);
            Wire(popup, "redeemSkinCode", "codeText", "incorrectCodeText", "incorrectCode", "acceptKeyCodeText", "declineKeyCodeText", "okKeyCodeText",
                "inputContent", "redeemedContent");
            Terms(popup, ("acceptKeyCodeText", "redeem"), ("declineKeyCodeText", "back"), ("okKeyCodeText", "ok"));
            Component<TMP_SelectionCaret>(((Component)Get(popup, "codeText")).gameObject);
            Set(popup, "uiOverlay", new Material((Shader)null) { name = "UIOverlay" });
            var catalog = Asset<SkinRedeemCatalogRecord>();
            catalog.redeemOptions.Add(new SkinRedeemCatalogRecord.RedeemEntry { code = RedeemCode, skinReference = new AssetReferenceT<GameObject>(RedeemSkinKey) });
            Set(Get(popup, "redeemSkinCode"), "catalog", catalog);
        }

        /// <summary>The player's screens, each under the PlayerScreenType name the game opens it by, with the parts it looks up.</summary>
        static void PlayerScreens(EffectRecord buff)
        {
            RefineryScreenPrefab<RefineryResourceScreen>(PlayerScreenType.RefineryResourceScreen, "rewardTitleText", "rewardAmountText", "slider",
                "leftSliderControlText", "rightSliderControlText", "fxAnimator");
            Terms(RefineryScreenPrefab<RefineryTraderScreen>(PlayerScreenType.RefineryTraderScreen, "rewardTitleText", "rewardAmountText", "slider",
                "leftSliderControlText", "rightSliderControlText"), ("title", "Resources/Trader"));
            foreach (var (upgrade, stats) in new (RefineryScreen, int)[] { (RefineryScreenPrefab<RefineryToolScreen>(PlayerScreenType.RefineryToolScreen), 2),
                         (RefineryScreenPrefab<RefineryArmorScreen>(PlayerScreenType.RefineryArmorScreen), 1) })
            {
                // The stats it shows: health, then, on the tool screen only, power.
                Parts<Localize>(upgrade, "statTexts", stats);
                Parts<TextMeshProUGUI>(upgrade, "statValueTexts", stats);
                Set(upgrade, "refineQueueInfo", InfoPopupPart(upgrade));
            }
            RefineryScreenPrefab<RefineryMountableScreen>(PlayerScreenType.RefineryMountableScreen);
            InventoryScreen();

            foreach (var card in Parts<SelectableBoosterCard>(PlayerScreenPrefab<SelectBoosterScreen>(PlayerScreenType.SelectBoosterScreen, "description",
                         "descriptionParam", "moveControlText", "selectControlText", "closeControlText"), "boosterCards", 3))
                Wire(card, "rarity", "title", "icon");
            foreach (var card in Parts<BoosterCard>(PlayerScreenPrefab<BoosterCardScreen>(PlayerScreenType.BoosterCardScreen, "description", "descriptionParam",
                         "moveControlText", "discardControlText", "closeControlText"), "boosterCards", 3))
                Wire(card, "rarity", "title", "icon", "emptyBackground", "selectionOutline", "discardAnimator", "animatorEventHandler");

            FishingMiniGame();
            FishShop(buff);
            PlayerScreenPrefab<LevelMapScreen>(PlayerScreenType.LevelMapScreen, "navigateText", "closeText", "zoomText");
        }

        /// <summary>
        /// A refinery's screen: the parts all refinery screens share (its requirement lines, sized by their count, and the
        /// not-enough pop-up) and its own.
        /// </summary>
        static T RefineryScreenPrefab<T>(PlayerScreenType type, params string[] parts) where T : RefineryScreen
        {
            var screen = PlayerScreenPrefab<T>(type, "title", "refineryIcon", "acceptButton", "exitButton", "acceptButtonControls", "exitButtonControls",
                "requirementInfoRect");
            Wire(screen, parts);
            foreach (var element in Parts<RequirementElement>(screen, "requirementElements", 3)) Wire(element, "titleText", "valueText");
            Set(screen, "requirementInfoHeights", new[] { 100f, 200f, 300f });
            Set(screen, "notEnoughResources", NotEnoughPopup(screen));
            return screen;
        }

        /// <summary>
        /// The inventory: its resource grid (a scroll rect whose content lays the cells out, the cell and filler
        /// templates, the tickets' and crates' own cells, the selected resource's panel and the magnifier sprite sheets
        /// it loads), the tools and the armour worn, and its control hints.
        /// </summary>
        static void InventoryScreen()
        {
            var inventory = PlayerScreenPrefab<InventoryScreen>(PlayerScreenType.InventoryScreen, "inventoryResourceModule", "navigateText", "closeText");
            var module = Wire((InventoryResourceModule)Get(inventory, "inventoryResourceModule"), "scrollRect", "selectedResourceCanvasGroup",
                "selectedResourceIcon", "selectedResourceTitle", "selectedResourceAmountText", "selectedResourceAmountContentSizeFitter", "resourceItemTemplate",
                "emptyItemTemplate");
            // The selected resource's parts sit in its panel, which fades them together.
            foreach (var part in new[] { "selectedResourceIcon", "selectedResourceTitle", "selectedResourceAmountText", "selectedResourceAmountContentSizeFitter" })
                ((Component)Get(module, part)).transform.SetParent(((Component)Get(module, "selectedResourceCanvasGroup")).transform, false);
            var grid = Wire((ScrollRect)Get(module, "scrollRect"), "m_Content", "m_Viewport");
            Set(module, "gridLayoutGroup", Component<GridLayoutGroup>(grid.content.gameObject));
            Set(module, "contentSizeFitter", Component<ContentSizeFitter>(grid.content.gameObject));
            Component<Localize>(((Component)Get(module, "selectedResourceTitle")).gameObject);
            // The templates are inactive and the selected resource's panel, which fades in, starts hidden.
            ((CanvasGroup)Get(module, "selectedResourceCanvasGroup")).alpha = 0f;
            ((GameObject)Get(module, "emptyItemTemplate")).SetActive(false);
            var cell = (InventoryResourceItem)Get(module, "resourceItemTemplate");
            cell.gameObject.SetActive(false);
            Wire(cell, "resourceIcon", "resourceIconRect", "amountText", "loadingIcon", "background", "content");
            Set(cell, "appearCurve", new AnimationCurve(new Keyframe(0, 1)));
            foreach (var sprite in new[] { "defaultBackgroundSprite", "currentPlanetBackgroundSprite", "selectedDefaultBackgroundSprite", "selectedCurrentPlanetBackgroundSprite" })
                Set(cell, sprite, BlankSprite());
            var customs = Parts<InventoryCustomResourceItem>(module, "customResourceItems", 2);
            for (var i = 0; i < customs.Length; i++)
            {
                // The tickets' cell, then the crates', the grid's first cells.
                customs[i].transform.SetParent(grid.content, false);
                Set(customs[i], "type", Enum.ToObject(FieldType(typeof(InventoryCustomResourceItem), "type"), i));
                Wire(customs[i], "amountText");
            }
            foreach (var sheet in new[] { "MagnifierDarkDisabled", "MagnifierDarkTransparent" })
                Addressables.Register($"SpriteAssets/UI/{sheet}.asset", Asset<TMP_SpriteAsset>(sheet));
            ToolItems<ToolItemInventory>(inventory, "toolItems");
            var armors = Parts<ArmorItemInventory>(inventory, "armorItems", 2);
            for (var i = 0; i < armors.Length; i++)
            {
                Set(armors[i], "armorType", ArmorType.Chestplate + i);
                Terms(Wire(armors[i], "icon", "labelParams"), ("labelParams", "item level"));
            }
        }

        /// <summary>The fishing minigame: its keys (one arrow sprite set for each direction), the pop-ups, effects and feedback.</summary>
        static void FishingMiniGame()
        {
            var fishing = PlayerScreenPrefab<FishingScreen>(PlayerScreenType.FishingMiniGame, "gameLayoutAnimator", "effects", "fillPercentage", "arrowKey", "catchPopUp",
                "infoPopUp", "infoLayout", "arrowText", "exitText", "collector", "scoreText", "feedback");
            Terms(fishing, ("exitText", "exit"));
            Set(fishing, "keySounds", new SoundData[2]);
            Set(fishing, "startPosition", new Vector3(300, 0, 0));
            Set(fishing, "endPosition", new Vector3(-100, 0, 0));
            Wire((CatchPopUp)Get(fishing, "catchPopUp"), "titleText", "weightText", "rewardText", "acceptInputIcon", "icon", "resourceIcon", "animator");
            Terms(Wire((FishingInfoPopUp)Get(fishing, "infoPopUp"), "restartText", "exitText"), ("restartText", "restart"), ("exitText", "exit"));
            var effects = Wire((FishingMinigameEffects)Get(fishing, "effects"), "effectPosition");
            foreach (var particle in new[] { "perfectParticle", "goodParticle", "badParticle" })
                Set(effects, particle, Prefab(particle, typeof(FishingEffect)).GetComponent<FishingEffect>());
            var feedback = Wire((FishingFeedbackInfo)Get(fishing, "feedback"), "textPerfect", "textGood", "textBad");
            foreach (var (text, kind) in new[] { ("textPerfect", "perfect"), ("textGood", "good"), ("textBad", "bad") })
            {
                Set(feedback, $"{kind}Localize", Component<Localize>(((Component)Get(feedback, text)).gameObject));
                Set(feedback, $"{kind}Keys", new[] { kind });
            }
            foreach (var key in Parts<FishingKey>(fishing, "fishingKeys", 6))
            {
                Wire(key, "keyIcon", "glow");
                Set(key, "scaleInAnimation", KeyAnimation(key, DOTweenAnimation.AnimationType.Scale, Vector3.one));
                Set(key, "scalePopAnimation", KeyAnimation(key, DOTweenAnimation.AnimationType.Scale, Vector3.one * 1.2f));
                // The fade's end hands the key back to the pool.
                var fade = KeyAnimation(key, DOTweenAnimation.AnimationType.Fade, Vector3.zero);
                fade.onComplete.AddPersistentListener(key.Toggle, false);
                Set(key, "fadeAnimations", new[] { fade });
                var arrows = (List<ArrowSprite>)Get(key, "arrowSprites");
                foreach (var direction in new[] { "UIDown", "UIUp", "UILeft", "UIRight" })
                {
                    var arrow = new ArrowSprite();
                    Set(arrow, "key", direction);
                    foreach (var sprite in new[] { "baseIcon", "pressedIcon", "glowSprite" }) Set(arrow, sprite, BlankSprite());
                    arrows.Add(arrow);
                }
                foreach (var curve in new[] { "baseMovementCurve", "failMovementCurve" }) Set(key, curve, AnimationCurve.Linear(0, 0, 1, 1));
            }
        }

        /// <summary>A fishing key's tween (a scale of the key, a fade of its icon), played when the key asks, not on its own.</summary>
        static DOTweenAnimation KeyAnimation(FishingKey key, DOTweenAnimation.AnimationType type, Vector3 end)
        {
            var animation = key.gameObject.AddComponent<DOTweenAnimation>();
            animation.animationType = type;
            if (type == DOTweenAnimation.AnimationType.Fade) animation.target = (Component)Get(key, "keyIcon");
            animation.endValueV3 = end;
            animation.duration = 0.25f;
            animation.autoPlay = false;
            return animation;
        }

        /// <summary>The fish shop: a button selling the buff and one selling the secret skin, the descriptions and its preview.</summary>
        static void FishShop(EffectRecord buff)
        {
            var shop = PlayerScreenPrefab<FishShopScreen>(PlayerScreenType.FishShopScreen, "fishShopSkinButtons", "effectDescription", "effectTitleText",
                "effectDescriptionText", "effectDescriptionTextParams", "costText", "timeText", "moveText", "exitText", "buttonImage", "characterDescription",
                "characterPreview", "skinDescriptionTextParams", "progressBar", "progressBarParent");
            Terms(shop, ("skinDescriptionTextParams", "skin progress"));
            foreach (var button in Parts<FishShopEffectButton>(shop, "fishShopEffectButtons", 1))
            {
                Set(button, "effect", buff);
                Wire(button, "costText", "icon");
                ButtonState(button);
                // The shop opens on its first effect button.
                Set(shop, "defaultSelectable", button);
            }
            var skinButton = Wire((Component)Get(shop, "fishShopSkinButtons"), "costText", "checkMark");
            Set(skinButton, "skin", new AssetReferenceT<GameObject>(RedeemSkinKey));
            ButtonState(skinButton);
            ((RectTransform)((Component)Get(shop, "characterPreview")).transform).sizeDelta = new Vector2(512, 512);
            Set(shop, "notEnoughResource", NotEnoughPopup(shop));
        }

        /// <summary>A shop button's look: the image on the button, whose sprite follows its state.</summary>
        static void ButtonState(Component button)
        {
            var state = new FishShopButtonState();
            Set(state, "image", Component<Image>(button.gameObject));
            Set(button, "buttonVisualState", new[] { state });
        }

        /// <summary>A player screen prefab registered under its type's name, with the named parts.</summary>
        static T PlayerScreenPrefab<T>(PlayerScreenType type, params string[] parts) where T : PlayerScreen
        {
            var screen = UIPrefab<T>(type.ToString());
            Set(screen, "type", type);
            Wire(screen, parts);
            Addressables.Register(type.ToString(), screen.gameObject);
            return screen;
        }

        /// <summary>The pop-ups the game queues, each a plain pop-up on its canvas under its PopUpType name.</summary>
        static void PopUps()
        {
            foreach (var type in new[] { PopUpType.TicketOfferExt, PopUpType.CrateOffer })
            {
                var popUp = Link(UIPrefab<PopUp>(type.ToString()), "canvas");
                Set(popUp, "type", type);
                Addressables.Register(type.ToString(), popUp.gameObject);
            }
        }

        /// <summary>The player canvas's buff bar: three slots, showing the buff.</summary>
        static void PlayerBuffs(PlayerBuffUI buffBar, EffectRecord buff)
        {
            foreach (var slot in Parts<BuffUI>(buffBar, "buffs", 3))
            {
                Wire(slot, "icon", "timerText");
                Set(slot, "graphics", new Graphic[] { (Graphic)Get(slot, "icon") });
            }
            Set(buffBar, "effects", new[] { buff });
        }

        /// <summary>
        /// The scene DebugManager loads in debug mode: the panel on its canvas, with the labels, toggles and info pop-up it
        /// drives, and the tools' and armour's max levels.
        /// </summary>
        static void BuildDebugPanelScene()
        {
            var gameObject = new GameObject(DebugPanelScene, typeof(RectTransform));
            gameObject.SetActive(false);
            var panel = Link(Component<DebugPanel>(gameObject), "canvas");
            Wire(panel, "panel", "infoPanelRect", "defaultSelectable", "currentLevelIndexLabel", "currentLevelNameLabel", "fpsText", "gameVersionText",
                "levelByIndexText", "fpsToggleOnImage", "godModeToggleOnImage", "instantConstructToggleOnImage", "fastForwardToggleOnImage");
            Set(panel, "infoPopupPrefab", infoPopupUI);
            Set(panel, "infoPopupAlphaCurve", new AnimationCurve(new Keyframe(0, 1)));
            Set(panel, "infoPopupPositionCurve", new AnimationCurve(new Keyframe(0, 0)));
            foreach (var tool in new[] { "maxAxeLevel", "maxPickAxeLevel", "maxSwordLevel" }) Set(panel, tool, MaxToolLevel);
            foreach (var armor in new[] { "maxChestPlateLevel", "maxHelmetLevel" }) Set(panel, armor, MaxArmorLevel);
            gameObject.SetActive(true);
        }

        /// <summary>A UI pop-up inside a screen: a clone of the UI info pop-up under it.</summary>
        static InfoPopup InfoPopupPart(Component owner) => UnityEngine.Object.Instantiate(infoPopupUI, owner.transform);

        /// <summary>The pop-up that refuses an order: its title reads the "not enough resources" term.</summary>
        static InfoPopup NotEnoughPopup(Component owner)
        {
            var popup = InfoPopupPart(owner);
            Set(Component<Localize>(((Component)Get(popup, "titleText")).gameObject), "mTerm", "not enough resources");
            return popup;
        }

        /// <summary>A prefab of a UI element: the component on a rect.</summary>
        static T UIPrefab<T>(string name) where T : Component => Prefab(name, typeof(RectTransform), typeof(T)).GetComponent<T>();

        /// <summary>Gives a text field (a TMP_Text, which is abstract) a TextMeshProUGUI child.</summary>
        static void Text(Component owner, string field)
        {
            var child = new GameObject(field, typeof(RectTransform));
            child.transform.SetParent(owner.transform, false);
            Set(owner, field, Component<TextMeshProUGUI>(child));
        }

        /// <summary>Fills an array field with count plain elements of its element type, each a child of the owner.</summary>
        static T[] Parts<T>(Component owner, string field, int count) where T : class
        {
            var parts = new T[count];
            for (var i = 0; i < count; i++)
            {
                var child = new GameObject($"{field}{i}", typeof(RectTransform));
                child.transform.SetParent(owner.transform, false);
                parts[i] = typeof(T) == typeof(GameObject) ? child as T : Deserialize(child.AddComponent(typeof(T))) as T;
                LocalizedText(child);
            }
            Set(owner, field, parts);
            return parts;
        }

        /// <summary>A 1x1 sprite.</summary>
        static Sprite BlankSprite() => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
    }
}
