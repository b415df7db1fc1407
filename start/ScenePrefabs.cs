// The prefabs and records that AssetData names, and the level's map: the plainest each job needs, no art.
using System;
using System.Collections.Generic;
using Data;
using Data.Repositories.EffectRepository.Effects.Records;
using Data.Repositories.EffectUIRepository;
using Pawns.Attributes;
using TMPro;
using UI.World;
using UnityEngine;
using UnityEngine.AddressableAssets;
using World.LevelMap;

namespace Start
{
    public static partial class Boot
    {
        public const string BuffEffectId = "Buff";

        static LevelMap levelMapPrefab;

        /// <summary>What AssetData names beyond the boot's data: layers, billboards, info pop-ups, effects, planets and the level map.</summary>
        static void ScenePrefabs(AssetData data)
        {
            Layers(data);
            Billboards(data);
            Set(data, "infoPopupWorld", InfoPopupPrefab("InfoPopupWorld", InfoPopup.AnimationType.World));
            Set(data, "infoPopupWorldDamageDefault", InfoPopupPrefab("InfoPopupWorldDamageDefault", InfoPopup.AnimationType.World));
            Effects(data);
            Planets(data);
            levelMapPrefab = LevelMapPrefab();
            MapCamera(data.PlayerPrefab);
        }

        /// <summary>
        /// One plain layer for each of AssetData's masks, from 6 up, past the camera layers 20-23. Pawn skins are what
        /// is attacked, so the attackable mask holds their layer too; the player and its skin sit on their layers.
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
            Set(data, "layers", masks);
            data.PlayerPrefab.gameObject.SetLayer(masks.player);
            prefabs.Find("PlayerSkin").gameObject.SetLayerRecursive(masks.pawnSkin);
        }

        /// <summary>Each billboard controller that objects instantiate, loading its UI prefab registered under the UI's name.</summary>
        static void Billboards(AssetData data)
        {
            void Billboard<T>(BillboardUI ui) where T : BillboardController
            {
                var controller = Prefab(typeof(T).Name, typeof(T)).GetComponent<T>();
                Set(controller, "assetReference", new AssetReference(ui.name));
                Set(data, char.ToLower(typeof(T).Name[0]) + typeof(T).Name.Substring(1), controller);
            }
            Billboard<RefineryBillboardController>(BillboardUIPrefab<RefineryUI>("animator", "productsIcon", "productsProgressBar", "productsText",
                "productsMaxReachedText", "interactionContent", "interactionText", "infoPopupPoint", "interactingPlayerRectTransform",
                "interactingPlayerGraphics", "interactingPlayerKnobGraphics"));
            Billboard<ConstructionBillboardController>(BillboardUIPrefab<ConstructionUI>("requirementsRect", "requirementsText", "interactionText"));
            Billboard<GenericBillboardController>(BillboardUIPrefab<GenericUI>("interactionText"));
            Billboard<VehicleBillboardController>(BillboardUIPrefab<VehicleUI>("travelTitleText", "travelCostText"));
            Billboard<MountableBillboardController>(BillboardUIPrefab<MountableUI>("localization"));
            Billboard<KrakenLegBillboardController>(BillboardUIPrefab<KrakenLegUI>("animator", "healthBarFill"));
            Billboard<MultiplayerInteractableBillboardController>(BillboardUIPrefab<MultiplayerInteractableUI>("canvasGroup", "interactionText", "waitText"));
            Billboard<PickupBillboardController>(BillboardUIPrefab<PickupUI>("interactionText"));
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
            Set(ui, "descriptionKey", BuffEffectId);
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

        /// <summary>The level's map: a camera profile for each player count, and the marker it places for each player.</summary>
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
            return map;
        }

        /// <summary>The player's map camera (with the transposer the map zooms), unless its rig already has one.</summary>
        static void MapCamera(Player player)
        {
            var rig = (PlayerCameraController)Get(player, "cameraController");
            var cameras = new List<PlayerVirtualCamera>((PlayerVirtualCamera[])Get(rig, "virtualCameras"));
            if (cameras.Exists(camera => camera.Type == PlayerCameraType.LevelMap)) return;
            var mapCamera = Component<PlayerVirtualCamera>(new GameObject(nameof(PlayerCameraType.LevelMap)));
            mapCamera.transform.SetParent(rig.transform, false);
            Set(mapCamera, "type", PlayerCameraType.LevelMap);
            Set(mapCamera, "virtualCamera", Component<Cinemachine.CinemachineVirtualCamera>(mapCamera.gameObject));
            Component<Cinemachine.CinemachineTransposer>(mapCamera.gameObject);
            cameras.Add(mapCamera);
            Set(rig, "virtualCameras", cameras.ToArray());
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

        /// <summary>A 1x1 sprite.</summary>
        static Sprite BlankSprite() => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
    }
}
