using System.Linq;
using Data;
using Data.Repositories.EffectRepository.Effects.Records;
using Data.Repositories.FishRepository;
using Data.Tutorial;
using UI.PerPlayerUI.FishingMinigame;
using Start;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using World.Tutorial;
using Object = UnityEngine.Object;
using Xunit;

namespace Tests
{
    /// <summary>The adventure jobs: fishing, travel, the kraken, the tutorial and the debug panel.</summary>
    [Collection(Game.Collection)]
    public class AdventureTests
    {
        readonly Game game;

        public AdventureTests(Game game) => this.game = game;

        /// <summary>Presses a legacy key for one frame.</summary>
        void Key(KeyCode key)
        {
            UnityEngine.Input.Press(key);
            game.Tick();
            UnityEngine.Input.Release(key);
            game.Tick();
        }

        /// <summary>Raises an action of the player's active map as its device does.</summary>
        static void Raise(Player player, string action, InputActionPhase phase = InputActionPhase.Performed)
            => Assert.True(player.Input.currentActionMap.FindAction(action).Raise(phase, Keyboard.current), action);

        /// <summary>A level element placed in the current level at the player, on the interactable layer, as the level holds it.</summary>
        static T Place<T>(Player player, string name) where T : LevelElement
        {
            var gameObject = new GameObject(name);
            gameObject.SetActive(false);
            gameObject.transform.SetParent(LevelManager.I.CurrentLevel.transform, false);
            gameObject.transform.position = player.transform.position;
            gameObject.SetLayer(AssetManager.I.Assets.Layers.interactable);
            Boot.Component<SphereCollider>(gameObject).radius = 1f;
            return Boot.Component<T>(gameObject);
        }

        /// <summary>A generic billboard over placed content, as fishing spots and shops carry it.</summary>
        static void Billboard(Component content)
        {
            Boot.Set(content, "billboard", new Optional<Transform>(new GameObject("Billboard").transform));
            Boot.Set(content, "genericBillboardController", Object.Instantiate(AssetManager.I.Assets.GenericBillboardController, content.transform));
        }

        /// <summary>A fishing spot at the player, as the level holds it, listing the game's fish of this name and handing over its fishing rod.</summary>
        void FishingSpot(Player player, string fishName)
        {
            FishingRecord fish = null;
            ToolData rod = null;
            AssetManager.LoadAsset<FishingRecord>($"FishRecords/{fishName}.asset", record => fish = record);
            AssetManager.I.Assets.ToolRepository.LoadToolData(ToolType.FishingRod, 0, data => rod = data);
            game.Until(() => fish && rod, 10, "no fish or fishing rod");
            var spot = Place<InteractableFishingSpot>(player, "FishingSpot");
            Boot.Wire(spot, "cameraPosition", "lookPosition", "standPosition", "lineEndPosition");
            spot.transform.Find("lookPosition").localPosition = Vector3.forward;
            Billboard(spot);
            Boot.Set(spot, "fishRecords", new[] { fish });
            Boot.Set(spot, "fishingRod", rod);
            spot.gameObject.SetActive(true);
            spot.Initialize(LevelManager.I.CurrentLevel);
            game.Tick(2);
        }

        /// <summary>Plays the fishing minigame's keys once nearer the mark than near: the right arrow to win, a wrong one to lose.</summary>
        void Reel(FishingScreen screen, bool win, System.Func<bool> until, float near = 40)
        {
            var pressed = new System.Collections.Generic.HashSet<FishingKey>();
            var arrows = new[] { "UIDown", "UIUp", "UILeft", "UIRight" };
            game.Until(() =>
            {
                pressed.RemoveWhere(key => !key.Active);
                var next = screen.GetComponentsInChildren<FishingKey>().Where(key => key.Active && !pressed.Contains(key)).OrderBy(key => key.LocalPosition.x).FirstOrDefault();
                if (next && Mathf.Abs(next.LocalPosition.x) < near)
                {
                    pressed.Add(next);
                    Raise(screen.Player, arrows.First(arrow => next.CorrectInput(arrow) == win));
                }
                return until();
            }, 1200, win ? "no catch" : "no miss");
        }

        /// <summary>
        /// Plays a level scene of the test's own, as the game's level override loads it: the level built on the current
        /// level's planet, with the given content as its preloaded level elements.
        /// </summary>
        Player PlayLevel<T>(string key, System.Func<GameObject, LevelElement[]> content) where T : Level
        {
            var played = game.Play().Level;
            var (planet, map) = (played.PlanetData, Boot.Get(played, "levelMapPrefab"));
            SceneManager.Register(key, () =>
            {
                var gameObject = new GameObject(key);
                gameObject.SetActive(false);
                var level = Boot.Component<T>(gameObject);
                Boot.Set(level, "planetData", planet);
                Boot.Set(level, "skybox", Boot.Asset<SkyboxData>());
                Boot.Set(level, "environmentData", Boot.Asset<EnvironmentData>());
                Boot.Set(level, "SharkAssetReference", new AssetReferenceT<GameObject>(Boot.SharkKey));
                Boot.Set(level, "levelMapPrefab", map);
                Boot.Set(level, "preloadedLevelElements", content(gameObject));
                gameObject.SetActive(true);
            });
            LevelManager.SetLevelOverride(key);
            return game.Play();
        }

        [Fact]
        public void FishingWinPaysFishOilAndALossNothing()
        {
            var player = game.Play();
            game.Logged.Clear();
            FishingSpot(player, "Cod");

            var oil = SaveManager.I.Resources.GetResourceAmount(ResourceType.FishOil);
            Raise(player, "ButtonRight");
            var screen = player.PlayerCanvas.Screens;
            game.Until(() => screen.FishingScreen && screen.FishingScreen.Opened, 300, "the minigame never opened");
            var info = screen.FishingScreen.GetComponentsInChildren<FishingInfoPopUp>(true).First();
            var keys = screen.FishingScreen.GetComponentsInChildren<FishingKey>(true);
            Reel(screen.FishingScreen, false, () => info.gameObject.activeSelf);
            Assert.Equal(oil, SaveManager.I.Resources.GetResourceAmount(ResourceType.FishOil));
            // Again from the info pop-up: each key, collected or missed, returns to the pool once it has faded.
            game.Until(() => keys.All(key => !key.Active), 60, "a key never returned to the pool");
            Raise(player, "UIButtonRight");
            Reel(screen.FishingScreen, false, () => info.gameObject.activeSelf);
            game.Until(() => keys.All(key => !key.Active), 60, "a key never returned to the pool");

            // Out of the minigame, and back to the spot for another go.
            Raise(player, "UIButtonDown");
            game.Until(() => !screen.FishingScreen.Opened && player.Input.currentActionMap.name == "Player", 300, "the minigame never closed");
            game.Tick(30);
            Raise(player, "ButtonRight");
            game.Until(() => screen.FishingScreen.Opened, 300, "the minigame never opened again");
            // A press a little early reads "Good" and fills a part of the meter.
            var good = (TMPro.TMP_Text)Boot.Get(Boot.Get(screen.FishingScreen, "feedback"), "textGood");
            Reel(screen.FishingScreen, true, () => good.enabled, 80);
            Assert.Equal("Good", good.text);
            Assert.StartsWith("25/", ((TMPro.TMP_Text)Boot.Get(screen.FishingScreen, "scoreText")).text);
            Reel(screen.FishingScreen, true, () => SaveManager.I.Resources.GetResourceAmount(ResourceType.FishOil) != oil);
            Assert.Equal(oil + 200 * 5 / 100, SaveManager.I.Resources.GetResourceAmount(ResourceType.FishOil));
            game.Clean();
        }

        [Fact]
        public void ACaughtSharkPaysItsFishOilIsSavedAndSwitchesTheLevelsSharksOff()
        {
            var player = game.Play();
            game.Logged.Clear();
            FishingSpot(player, "Shark");
            Assert.True(player.Level.SharkEnabled);

            var oil = SaveManager.I.Resources.GetResourceAmount(ResourceType.FishOil);
            Raise(player, "ButtonRight");
            var screen = player.PlayerCanvas.Screens;
            game.Until(() => screen.FishingScreen && screen.FishingScreen.Opened, 300, "the minigame never opened");
            Reel(screen.FishingScreen, true, () => SaveManager.I.Resources.GetResourceAmount(ResourceType.FishOil) != oil);
            Assert.Equal(oil + 500 * 10 / 100, SaveManager.I.Resources.GetResourceAmount(ResourceType.FishOil));
            Assert.False(player.Level.SharkEnabled);
            game.Clean();

            // Saved: the level plays again without its sharks.
            Assert.False(game.Play().Level.SharkEnabled);
            game.Clean();
        }

        [Fact]
        public void FishShopSellsForFishOilAndRefusesWithTooLittle()
        {
            var player = game.Play();
            game.Logged.Clear();
            var shop = Place<InteractableFishingShop>(player, "FishShop");
            Billboard(shop);
            shop.gameObject.SetActive(true);
            shop.Initialize(LevelManager.I.CurrentLevel);
            game.Tick(2);
            // 99 fish oil, and no more ever gathered; the secret skin still locked.
            var resources = SaveManager.I.Resources;
            resources.ClearResource(ResourceType.FishOil);
            resources.AddResource(ResourceType.FishOil, 99);
            SaveManager.I.Skins.UnlockedSkins.Remove(Boot.RedeemSkinKey);

            Raise(player, "ButtonRight");
            var screens = player.PlayerCanvas.Screens;
            game.Until(() => screens.FishShopScreen && screens.FishShopScreen.Opened, 300, "the shop never opened");
            var screen = screens.FishShopScreen;
            var refusal = (TMPro.TMP_Text)Boot.Get(Boot.Get(screen, "notEnoughResource"), "titleText");
            // It opens on the buff: Submit refuses with too little and tells so.
            game.Tick();
            Raise(player, "Submit", InputActionPhase.Canceled);
            game.Tick(2);
            Assert.Equal(99, resources.GetResourceAmount(ResourceType.FishOil));
            Assert.False(player.Effects.HasSpecificEffect(Boot.BuffEffectId));
            Assert.True(refusal.color.a > 0f, "no not-enough text");
            Assert.Equal("Not enough resources", refusal.text);

            // The skin, below its total of fish oil ever gathered, is refused; at it, it is unlocked and reads so.
            var skin = screen.GetComponentInChildren<UI.PerPlayerUI.FishShopSkinButton>();
            skin.OnPointerDown(null);
            game.Tick(30);
            Raise(player, "Submit", InputActionPhase.Canceled);
            game.Tick(2);
            Assert.False(SaveManager.I.Skins.SkinUnlocked(Boot.RedeemSkinKey));
            resources.AddResource(ResourceType.FishOil, 1);
            game.Tick();
            Raise(player, "Submit", InputActionPhase.Canceled);
            game.Tick(2);
            Assert.True(SaveManager.I.Skins.SkinUnlocked(Boot.RedeemSkinKey));
            Assert.Equal("Unlocked", ((TMPro.TMP_Text)Boot.Get(screen, "costText")).text);
            Assert.Equal(100, resources.GetResourceAmount(ResourceType.FishOil));

            // Back on the buff, Submit buys it.
            screen.GetComponentInChildren<UI.PerPlayerUI.FishShopEffectButton>().OnPointerDown(null);
            game.Tick();
            Raise(player, "Submit", InputActionPhase.Canceled);
            game.Until(() => player.Effects.HasSpecificEffect(Boot.BuffEffectId), 60, "no buff bought");
            Assert.Equal(0, resources.GetResourceAmount(ResourceType.FishOil));
            Assert.Empty(game.Logged);

            // The bought buff comes back after a restart and, as bought, outlasts a death.
            GameManager.I.RestartScene();
            game.Until(() => !GameManager.Restarting && GameManager.I.GameStarted, what: "no play after the restart");
            player = game.Player;
            Assert.True(player.Effects.HasSpecificEffect(Boot.BuffEffectId), "no buff after the restart");
            player.Combat.Kill();
            game.Until(() => player.State.Alive && GameManager.I.GameStarted, 1200, "no respawn");
            Assert.True(player.Effects.HasSpecificEffect(Boot.BuffEffectId), "the death took the bought buff");
            game.Clean();
        }

        /// <summary>A mount's skin prefab: its body, animator and the points the rider and billboard use.</summary>
        internal static MountableSkin MountSkin()
        {
            var holder = new GameObject("MountPrefab");
            holder.SetActive(false);
            Object.DontDestroyOnLoad(holder);
            var skin = Boot.Component<MountableSkin>(new GameObject("MountSkin"));
            skin.transform.SetParent(holder.transform, false);
            Boot.Link(skin, "rigidbody", "collider", "animator", "animatorEventHandler");
            return Boot.Wire(skin, "centerPoint", "billboardPoint", "pawnPoint");
        }

        /// <summary>A mount as a level holds it: its data (name, skin, ground movement), movement, body, reach, billboard point and events.</summary>
        internal static Mountable Mount(Mountable mount)
        {
            var data = Boot.Asset<MountableData>();
            Boot.Set(data, "mountableName", "Mount");
            Boot.Set(data, "skinPrefab", MountSkin());
            Boot.Set(data, "movementDatas.ground", Boot.Asset<MovementData>("MountGround"));
            Boot.Set(mount, "mountableData", data);
            Boot.Link(mount, "movement", "rigidbody", "collider");
            Boot.Set(mount, "components", new MountableComponent[] { mount.Movement });
            Boot.Set(mount, "billboard", new Optional<Transform>(new GameObject("Billboard").transform));
            Boot.Set(mount, "interactionInactiveCollider", mount.GetComponent<SphereCollider>());
            Boot.Set(mount, "interactionActiveCollider", Boot.Component<SphereCollider>(mount.gameObject));
            Boot.Set(mount, "onActivate", new UnityEngine.Events.UnityEvent());
            Boot.Set(mount, "onDeactivate", new UnityEngine.Events.UnityEvent());
            return mount;
        }

        [Fact]
        public void MountIsMountedAndDismountedAndItsPlaceSaved()
        {
            var player = game.Play();
            game.Logged.Clear();
            var mount = Mount(Place<Mountable>(player, "Mount"));
            // Upright on the planet, as the level stands it.
            mount.transform.rotation = player.transform.rotation;
            // A planet whose gravity is not its radius: the mount falls by its planet's gravity.
            var level = LevelManager.I.CurrentLevel;
            level.SetSurfaceGravity(level.LevelSurfaceRadius / 10f);
            mount.gameObject.SetActive(true);
            mount.Initialize(level);
            var fall = new System.Collections.Generic.List<float> { mount.Movement.LocalVelocity.y };
            game.Until(() =>
            {
                if (mount.Movement.LocalVelocity.y != fall[^1]) fall.Add(mount.Movement.LocalVelocity.y);
                return fall.Count == 3;
            }, 30, "the mount never fell");
            // A fixed step adds gravity x 10 x the step downward (less, off the mount's own up).
            Assert.InRange(fall[2] - fall[1], -level.LevelSurfaceGravity * 10f * Time.fixedDeltaTime - 0.001f, -0.001f);
            level.SetSurfaceGravity(level.PlanetData.Gravity);

            Raise(player, "ButtonRight");
            Assert.True(mount.Active);
            Assert.Same(mount, player.CurrentMountable);
            var start = mount.transform.position;
            player.Input.currentActionMap.FindAction("Move").Raise(InputActionPhase.Performed, Keyboard.current, new Vector2(0, 1));
            game.Tick(30);
            // Half a second's ride at most 5 units a second, along the ground.
            Assert.InRange(Vector3.ProjectOnPlane(mount.transform.position - start, start.normalized).magnitude, 0.5f, 2.5f);
            // Poison ground under the ridden mount, a layer it sees, poisons its rider.
            var poison = PawnTests.Lava(player);
            poison.transform.position = mount.transform.position - mount.transform.up * 0.1f;
            poison.SetLayer(AssetManager.I.Assets.Layers.poison);
            Boot.Set(Boot.Get(mount, "mountableData"), "visibleLayers", AssetManager.I.Assets.Layers.poison);
            game.Until(() => player.Effects.Get<DebuffEffectRecord>().Any(debuff => debuff.DebuffType == PawnDebuffType.Poison), 60, "the poison never reached the rider");
            Object.Destroy(poison);
            Raise(player, "ButtonRight");
            Assert.False(mount.Active);
            Assert.Null(player.CurrentMountable);
            Assert.Equal(mount.transform.position, SaveManager.I.CurrentLevel.GetMountableSaveData(mount.Index).Position);
            game.Clean();
        }

        [Fact]
        public void VehicleTripChargesItsCostAndMovesTheVehicleWithThePlayerOnItsDeckAndRefusesWithTooFewCoins()
        {
            var player = game.Play();
            game.Logged.Clear();
            var vehicle = Place<Vehicle>(player, "Vehicle");
            var travel = Boot.Asset<VehicleTravelData>();
            Boot.Set(travel.TravelCost, "type", ResourceType.Coin);
            Boot.Set(travel.TravelCost, "amount", 7);
            Boot.Set(vehicle, "travelData", travel);
            // The route: from the vehicle five degrees round the planet, its points in the level.
            var start = vehicle.transform.position;
            var end = Quaternion.AngleAxis(5f, Vector3.right) * start;
            Boot.Set(vehicle, "wayPoints", new[] { start, end }.Select(point =>
            {
                var wayPoint = new GameObject("WayPoint").transform;
                wayPoint.SetParent(LevelManager.I.CurrentLevel.transform, false);
                wayPoint.position = point;
                return wayPoint;
            }).ToArray());
            Boot.Set(vehicle, "billboard", new Optional<Transform>(new GameObject("Billboard").transform));
            Boot.Set(vehicle, "interactableGameObject", new GameObject("Interactable"));
            Boot.Set(vehicle, "interactionInactiveCollider", vehicle.GetComponent<SphereCollider>());
            Boot.Set(vehicle, "interactionActiveCollider", Boot.Component<SphereCollider>(vehicle.gameObject));
            Boot.Set(vehicle, "onMoveStarted", new UnityEngine.Events.UnityEvent());
            Boot.Set(vehicle, "onDestinationReached", new UnityEngine.Events.UnityEvent());
            // Its deck, on the vehicle layer, where the player stands.
            var deck = new GameObject("Deck");
            deck.transform.SetParent(vehicle.transform, false);
            Boot.Component<SphereCollider>(deck).radius = 0.5f;
            deck.SetLayer(AssetManager.I.Assets.Layers.vehicle);
            vehicle.gameObject.SetActive(true);
            vehicle.Initialize(LevelManager.I.CurrentLevel);
            game.Tick(2);
            // With one coin too few the vehicle stays.
            var resources = SaveManager.I.Resources;
            resources.AddResource(ResourceType.Coin, 6 - resources.GetResourceAmount(ResourceType.Coin));
            Raise(player, "ButtonRight");
            game.Tick(30);
            Assert.Equal(start, vehicle.transform.position);
            Assert.Equal(6, resources.GetResourceAmount(ResourceType.Coin));

            resources.AddResource(ResourceType.Coin, 10);
            Raise(player, "ButtonRight");
            game.Until(() => Vector3.Distance(vehicle.transform.position, end) < 0.01f, 600, "the vehicle never arrived");
            Assert.Equal(16 - 7, resources.GetResourceAmount(ResourceType.Coin));
            // The player, standing on its deck, rode along.
            Assert.True(Vector3.Distance(player.transform.position, end) < 1.5f, $"the player stayed at {player.transform.position}");
            // On the deck the player moves by its vehicle movement.
            Assert.Equal(MovementType.Vehicle, player.Movement.MovementType);
            game.Clean();
        }

        [Fact]
        public void PortalScreenListsThePlanetsAndAPickChangesTheLevel()
        {
            var player = game.Play();
            game.Logged.Clear();
            var portal = Place<Portal>(player, "Portal");
            Boot.Set(portal, "targetLevelIndex", 2);
            Boot.Set(portal, "screenToShow", new Optional<GameScreenType>(GameScreenType.PortalScreen));
            // Its stand, where the player selects it: the scene links the stand's onInteract to the portal's Teleport.
            var stand = new GameObject("Interactable");
            stand.SetActive(false);
            stand.transform.SetParent(portal.transform, false);
            stand.SetLayer(AssetManager.I.Assets.Layers.interactable);
            var reach = Boot.Component<SphereCollider>(stand);
            var interactable = Boot.Component<MultiplayerInteractable>(stand);
            Boot.Set(interactable, "billboard", new GameObject("Billboard").transform);
            Boot.Set(interactable, "interactableCollider", reach);
            ((UnityEngine.Events.UnityEvent)Boot.Get(interactable, "onInteract")).AddPersistentListener(portal.Teleport);
            Boot.Set(portal, "interactable", new Optional<GameObject>(stand));
            portal.gameObject.SetActive(true);
            portal.Initialize(LevelManager.I.CurrentLevel);
            try
            {
                game.Until(() => player.Actions.Interactions.Contains(interactable), 60, "the stand never came in reach");
                // With a second player in play the stand needs both, and asks the first to join; alone again, it goes.
                var pad = InputSystem.AddDevice<Gamepad>();
                var second = InputManagement.InputManager.I.AddUser("Gamepad", pad);
                second.Join();
                var prompt = (I2.Loc.Localize)Boot.Get(Object.FindObjectsOfType<UI.World.MultiplayerInteractableUI>().Single(ui => ui.CachedPlayer == player), "interactionText");
                Assert.Matches("<sprite=.*> Join$", prompt.GetComponent<TMP_Text>().text);
                InputManagement.InputManager.I.RemoveUser(second.Index);
                InputSystem.RemoveDevice(pad);
                Raise(player, "ButtonRight");
                var screen = GameUI.I.PortalScreen;
                game.Until(() => screen.Opened, 300, "no portal screen");
                var planets = screen.GetComponentsInChildren<PortalScreenPlanet>();
                Assert.Equal(AssetManager.I.Assets.MainLevelPlanetData.Skip(1).Select(planet => planet.LevelIndex), planets.Select(planet => planet.LevelPlanetData.LevelIndex));
                player.Controls.SelectionController.SetSelectedObject(planets.Single(planet => planet.LevelPlanetData.LevelIndex == 2));
                Raise(player, "UIButtonRight");
                game.Until(() => LevelManager.I.CurrentLevel && LevelManager.I.CurrentLevel.Data.Key == Boot.SecondLevelKey && GameManager.I.GameStarted, 600, "the level never changed");
                Assert.Equal(1, SaveManager.I.Game.CurrentLevel);
                game.Clean();
            }
            finally
            {
                // Back to the first level for the other tests.
                GameManager.I.ChangeLevel(0);
                game.Until(() => LevelManager.I.CurrentLevel && LevelManager.I.CurrentLevel.Data.Key == Boot.LevelKey && GameManager.I.GameStarted && !GameManager.Restarting, 600);
            }
        }

        /// <summary>
        /// The kraken arena as a level holds it: the kraken's head and two legs, each leg with its parts and colliders
        /// (its body on the attackable layer), the legs 4 and 6.5 units ahead of the player, and its boss fight.
        /// </summary>
        static World.Kraken.Kraken KrakenArena(Player player)
        {
            var arena = new GameObject("KrakenArena");
            arena.SetActive(false);
            arena.transform.SetParent(LevelManager.I.CurrentLevel.transform, false);
            arena.transform.SetPositionAndRotation(player.transform.position, player.Skin.transform.rotation);
            var kraken = Boot.Component<World.Kraken.Kraken>(arena);
            Boot.Set(kraken, "krakenData", Boot.Asset<Data.Kraken.KrakenData>());
            Boot.Wire(kraken, "krakenHead", "headAnimator", "headAnimatorEventHandler", "krakenLegPivot", "poisonEffect");
            Boot.Set(kraken, "headCollider", Boot.Component<SphereCollider>(kraken.transform.Find("krakenHead").gameObject));
            foreach (var kind in new[] { "onActivate", "onDeactivate", "onDeath", "onDied" }) Boot.Set(kraken, kind, new UnityEngine.Events.UnityEvent());
            // The arena's water, which the kraken's poison tints.
            var tile = new GameObject("PoisonTile");
            tile.transform.SetParent(kraken.transform, false);
            var water = Boot.Wire(Boot.Component<GroundTile>(tile), "surfaceMeshRenderer");
            water.SurfaceMeshRenderer.sharedMaterial = new Material((Shader)null);
            Boot.Set(kraken, "poisonTiles", new[] { water });
            // Its biome, which the living kraken turns to the dangerous one and its death back to the safe one.
            foreach (var (field, key) in new[] { ("_biomeDataReferenceSafe", "BiomeSafe"), ("_biomeDataReferenceDangerous", "BiomeDangerous") })
            {
                var biome = Boot.Asset<BiomeData>(key);
                Boot.Set(biome, "surfacePrimaryMaterial", water.SurfaceMeshRenderer.sharedMaterial);
                Addressables.Register(key, biome);
                Boot.Set(kraken, field, new AssetReferenceT<BiomeData>(key));
            }
            Boot.Set(water, "_biomeDataReference", new AssetReferenceT<BiomeData>("BiomeSafe"));
            // The tile its attacks aim at.
            var target = new World.Kraken.Kraken.TargetTile();
            Boot.Set(target, "groundTile", water);
            Boot.Set(kraken, "targetTiles", new[] { target });
            Boot.Set(kraken, "krakenLegs", Enumerable.Range(0, 2).Select(i =>
            {
                var leg = Boot.Component<World.Kraken.KrakenLeg>(new GameObject($"Leg{i}"));
                leg.transform.SetParent(kraken.transform, false);
                leg.transform.localPosition = Vector3.forward * (4f + 2.5f * i);
                var data = Boot.Asset<Data.Kraken.KrakenLegData>();
                Boot.Set(data, "health", 20f);
                Boot.Set(leg, "krakenLegData", data);
                Boot.Wire(leg, "legTipGib", "billboard", "krakenLegFull", "krakenLegCut", "animator", "animatorEventHandler", "tileDetector");
                Boot.Set(leg, "baseCollider", Boot.Component<BoxCollider>(leg.gameObject));
                var body = Boot.Component<BoxCollider>(leg.transform.Find("krakenLegFull").gameObject);
                body.center = Vector3.up;
                body.size = new Vector3(1f, 2f, 1f);
                body.gameObject.SetLayer(AssetManager.I.Assets.Layers.attackable);
                Boot.Set(leg, "attackableColliders", new Collider[] { body });
                foreach (var kind in new[] { "onActivate", "onDeactivate", "onCut", "onDeath" }) Boot.Set(leg, kind, new UnityEngine.Events.UnityEvent());
                return leg;
            }).ToArray());
            // The arena's volume round the legs, from 3 units ahead of the player: its boss trigger lists who is in, and
            // entering it wakes the kraken, whose activation starts the fight and whose death ends it, as the arena's scene
            // links them.
            var entrance = new GameObject("ArenaTrigger");
            entrance.transform.SetParent(kraken.transform, false);
            entrance.transform.localPosition = Vector3.forward * 5f;
            var volume = Boot.Component<SphereCollider>(entrance);
            volume.isTrigger = true;
            volume.radius = 2f;
            Boot.Component<GenericTrigger>(entrance).OnEnterEvent.AddPersistentListener(kraken.Activate);
            var fight = Boot.Wire(Boot.Component<BossFightController>(arena), "respawnPoint");
            fight.transform.Find("respawnPoint").localPosition = Vector3.back;
            Boot.Set(fight, "bossTrigger", Boot.Component<Triggers.BossTrigger>(entrance));
            ((UnityEngine.Events.UnityEvent)Boot.Get(kraken, "onActivate")).AddPersistentListener(fight.BossFightStarted);
            ((UnityEngine.Events.UnityEvent)Boot.Get(kraken, "onDied")).AddPersistentListener(fight.BossKilled);
            arena.SetActive(true);
            water.Initialize(LevelManager.I.CurrentLevel);
            kraken.Initialize(LevelManager.I.CurrentLevel);
            return kraken;
        }

        /// <summary>Walks forward until the leg stands within a step ahead of the player.</summary>
        void WalkUpTo(Player player, Component leg)
        {
            var move = player.Input.actions.FindAction("Move");
            move.Raise(InputActionPhase.Performed, Keyboard.current, new Vector2(0, 1));
            game.Until(() => player.Skin.transform.InverseTransformPoint(leg.transform.position).z < 1f, 300, $"never walked up to {leg.name}");
            move.Raise(InputActionPhase.Canceled, Keyboard.current);
        }

        [Fact]
        public void KrakenFightStartsLegsAreCutTheKillIsSavedAndDeathResetsIt()
        {
            var player = game.Play();
            game.Logged.Clear();
            var kraken = KrakenArena(player);
            var legs = kraken.GetComponentsInChildren<World.Kraken.KrakenLeg>();
            var arena = kraken.GetComponentInChildren<Triggers.BossTrigger>();
            var fights = 0;
            ((UnityEngine.Events.UnityEvent)Boot.Get(kraken.GetComponent<BossFightController>(), "onFightStarted")).AddListener(() => fights++);

            // Short of the arena the player is not in it; walking in starts the fight and moves its respawn point into the
            // arena; the last player's death ends and resets it, and the player comes back at the arena's point.
            game.Tick(2);
            Assert.False(kraken.Activated);
            Assert.Empty(arena.PlayersInArena);
            WalkUpTo(player, legs[0]);
            Assert.True(kraken.Activated && legs.All(leg => leg.Activated));
            Assert.Equal("BiomeDangerous", kraken.GetComponentInChildren<GroundTile>().BiomeData.name);
            Assert.Equal(new[] { player }, arena.PlayersInArena);
            Assert.Equal(1, fights);
            player.Combat.Kill();
            Assert.False(kraken.Activated);
            Assert.Empty(arena.PlayersInArena);
            game.Until(() => player.State.Alive && GameManager.I.GameStarted, 1200, "no respawn");
            Assert.True(Vector3.Distance(kraken.transform.Find("respawnPoint").position, player.transform.position) < 0.5f, "not back at the arena");
            // The camera glides from where the player fell to behind it again.
            game.Tick(60);

            var hit = player.Attributes.Damage.Value;
            WalkUpTo(player, legs[0]);
            Assert.True(kraken.Activated);
            Assert.Equal(2, fights);
            var bossMusic = (System.Collections.Generic.List<AudioSource>)Boot.Get(SoundManager.I.Settings.musicSequencers[0], "outputs");
            Assert.True(bossMusic.All(stem => stem.isPlaying), "no boss music");
            // Its legs rise in its attack, where their clip's AttackableEnable event (the stand-in animator plays no clips)
            // lets hits meet their bodies.
            foreach (var leg in legs) leg.AnimatorEventHandler.CallCustomEvent("AttackableEnable");
            game.Hit(player, () => legs[0].HealthCurrent < legs[0].HealthFull);
            Assert.Equal(legs[0].HealthFull - hit, legs[0].HealthCurrent);
            game.Hit(player, () => !legs[0].Alive);
            Assert.True(kraken.Alive);
            Assert.Equal(legs[1].HealthFull, legs[1].HealthCurrent);

            // The other leg's cut kills the kraken.
            WalkUpTo(player, legs[1]);
            game.Hit(player, () => legs[1].HealthCurrent < legs[1].HealthFull);
            game.Hit(player, () => !legs[1].Alive);
            Assert.False(kraken.Alive);
            Assert.True(SaveManager.I.CurrentLevel.KrakenKilled);
            Assert.Equal("BiomeSafe", kraken.GetComponentInChildren<GroundTile>().BiomeData.name);
            Assert.DoesNotContain(bossMusic, stem => stem.isPlaying);
            game.Clean();
        }

        [Fact]
        public void ALevelWhoseMapHoldsAConstructionPlaysAndItsOpenMapShowsWhatTheConstructionNeeds()
        {
            game.Logged.Clear();
            var player = PlayLevel<Level>("MapConstructionTest", level =>
            {
                var site = new GameObject("Construction");
                site.transform.SetParent(level.transform, false);
                var construction = WorldTests.Construction(site, true, new ResourceInfo(ResourceType.Wood, 5));
                site.SetLayerRecursive(AssetManager.I.Assets.Layers.interactable);
                // The level's map as its prefab holds the construction's copy: its content, billboard and reach.
                var holder = new GameObject("MapPrefab");
                holder.SetActive(false);
                Object.DontDestroyOnLoad(holder);
                var map = Object.Instantiate((World.LevelMap.LevelMap)Boot.Get(level.GetComponent<Level>(), "levelMapPrefab"), holder.transform);
                var copy = new GameObject("MapConstruction");
                copy.transform.SetParent(map.transform, false);
                var mapConstruction = Boot.Wire(Boot.Component<World.LevelMap.MapConstruction>(copy), "content", "billboard", "interactZone");
                Boot.Set(mapConstruction, "elementIndex", construction.ElementIndex);
                Boot.Set(map, "mapConstructions", new System.Collections.Generic.List<World.LevelMap.MapConstruction> { mapConstruction });
                Boot.Set(level.GetComponent<Level>(), "levelMapPrefab", map);
                return new LevelElement[] { construction };
            });
            Raise(player, "Map", InputActionPhase.Started);
            game.Until(() => player.PlayerCanvas.Screens.LevelMapScreen && player.PlayerCanvas.Screens.LevelMapScreen.Opened, 120, "the map never opened");
            MapConstructionUI panel = null;
            game.Until(() => (panel = Object.FindObjectOfType<MapConstructionUI>()) && panel.GetComponentInChildren<TextMeshProUGUI>(true).text != "", 120, "no construction panel");
            Assert.StartsWith("5<sprite=", panel.GetComponentInChildren<TextMeshProUGUI>(true).text);

            // Closed, 2 wood delivered, and opened again: the panel shows what is still needed.
            Raise(player, "UIButtonDown", InputActionPhase.Canceled);
            game.Until(() => !player.PlayerCanvas.Screens.LevelMapScreen.Opened && !player.PlayerCanvas.Screens.LevelMapScreen.Toggling, 120, "the map never closed");
            var construction = (Construction)LevelManager.I.CurrentLevel.ConstructionsCache.Values.Single();
            // Once the camera is back behind the player, the site is set just ahead, where the player walks.
            game.Tick(60);
            construction.transform.SetPositionAndRotation(WorldTests.Ahead(player, 2.5f), player.transform.rotation);
            SaveManager.I.Resources.ClearResource(ResourceType.Wood);
            SaveManager.I.Resources.AddResource(ResourceType.Wood, 2);
            player.Input.currentActionMap.FindAction("Move").Raise(InputActionPhase.Performed, Keyboard.current, new Vector2(0, 1));
            game.Until(() => construction.CurrentResources[ResourceType.Wood].confirmedAmount == 2, 300, "the wood never went in");
            Raise(player, "Move", InputActionPhase.Canceled);
            Raise(player, "Map", InputActionPhase.Started);
            game.Until(() => player.PlayerCanvas.Screens.LevelMapScreen.Opened, 120, "the map never opened again");
            game.Until(() => (panel = Object.FindObjectOfType<MapConstructionUI>()) && panel.GetComponentInChildren<TextMeshProUGUI>(true).text.StartsWith("3<sprite="), 120,
                "the panel never showed the smaller need");
            game.Clean();
        }

        [Fact]
        public void TutorialStepCompletesShowsTheNextHintAndSavesTheIndexAndTheCastStepTurnsOnThePlayersAbility()
        {
            game.Logged.Clear();
            var steps = new[] { "Move with the stick", "Reach the marker", "Cast the ability" }.Select(hint =>
            {
                var step = Boot.Asset<TutorialStepData>(hint);
                Boot.Set(step, "descriptionType", DescriptionType.Direct);
                Boot.Set(step, "directDescription", hint);
                return step;
            }).ToArray();
            var player = PlayLevel<TutorialLevel>("TutorialTest", level =>
            {
                var data = Boot.Asset<TutorialData>();
                Boot.Set(data, "stepDatas", steps);
                var manager = Boot.Component<TutorialManager>(new GameObject("TutorialManager"));
                Boot.Set(manager, "data", data);
                Boot.Set(level.GetComponent<TutorialLevel>(), "tutorialManager", manager);
                var move = Boot.Component<TutorialMoveStepTracker>(new GameObject(steps[0].name));
                // The place the second step asks the player to reach: its trigger volume.
                var place = new GameObject(steps[1].name);
                var volume = Boot.Component<SphereCollider>(place);
                volume.isTrigger = true;
                var reach = Boot.Component<TutorialReachStepTracker>(place);
                Boot.Set(reach, "colliders", new Optional<Collider[]>(new Collider[] { volume }));
                var cast = Boot.Component<TutorialCastAbilityStepTracker>(new GameObject(steps[2].name));
                var trackers = new TutorialStepTracker[] { move, reach, cast };
                for (var i = 0; i < steps.Length; i++) Boot.Set(trackers[i], "data", steps[i]);
                foreach (var element in trackers.Prepend<LevelElement>(manager)) element.transform.SetParent(level.transform, false);
                return trackers.Prepend<LevelElement>(manager).ToArray();
            });
            Assert.IsType<TutorialLevel>(LevelManager.I.CurrentLevel);
            var start = SaveManager.I.Game.TutorialStepIndex;
            var hint = GameUI.I.TutorialPanel.GetComponentsInChildren<TextMeshProUGUI>(true).First(t => t.name == "hintLabelTextMeshPro");
            game.Until(() => hint.text == steps[start].DirectDescription, 120, "the first hint never showed");

            // A first tutorial asks for the action type first: the player takes the one the screen selects.
            if (GameUI.I.CurrentScreen is SelectActionTypeScreen select)
            {
                game.Until(() => select.SelectedActionTypeElement, 120, "no action type selected");
                select.UseActionType(select.SelectedActionTypeElement);
                game.Until(() => GameUI.I.CurrentScreen.Type == GameScreenType.Gameplay, 120, "still choosing the action type");
            }
            Raise(player, "Move");
            game.Until(() => SaveManager.I.Game.TutorialStepIndex == start + 1, 60, "the step never completed");
            game.Until(() => hint.text == steps[start + 1].DirectDescription, 120, "the next hint never showed");

            // Before the cast step the ability is off: once off its cooldown, ButtonDown still casts nothing.
            game.Until(() => player.Combat.HasAvailableAbility(out _), 300, "the player's ability never became available");
            Raise(player, "ButtonDown");
            game.Tick();
            Assert.False(player.Combat.AbilityInCasting);
            Raise(player, "ButtonDown", InputActionPhase.Canceled);

            // The place to reach lies on the ground 10 units ahead, beyond the player's billboard reach: walking into it
            // completes the step, and nothing short of it does.
            var place = LevelManager.I.CurrentLevel.GetComponentInChildren<TutorialReachStepTracker>().transform;
            var ground = player.Skin.transform.position;
            place.position = (ground + player.Skin.transform.forward * 10f).normalized * ground.magnitude;
            var walk = player.Input.actions.FindAction("Move");
            walk.Raise(InputActionPhase.Performed, Keyboard.current, new Vector2(0, 1));
            game.Until(() => SaveManager.I.Game.TutorialStepIndex == start + 2, 600, "the place was never reached");
            walk.Raise(InputActionPhase.Canceled, Keyboard.current);
            Assert.InRange(Vector3.Distance(place.position, player.Skin.transform.position), 0f, 2f);

            // The cast step turns the ability on: ButtonDown held casts it, which completes the step, and its release uses
            // it. At the smash's impact, an event of its clip that the stand-in animator doesn't call (called here a sixth of
            // a second into the ability), a crab ahead takes the player's damage and ability damage.
            var crab = PawnTests.NpcSpawner(player, 100, new Optional<PawnLootDrops[]>(new PawnLootDrops[0], false));
            NPC npc = null;
            game.Until(() => npc = player.Level.GetComponentsInChildren<NPC>().FirstOrDefault(pawn => pawn.Data == crab && pawn.SkinSet), 300, "no crab");
            Raise(player, "ButtonDown");
            game.Until(() => SaveManager.I.Game.TutorialStepIndex == start + 3, 120, "the cast step never completed");
            Raise(player, "ButtonDown", InputActionPhase.Canceled);
            game.Until(() => player.Combat.AbilityInProgress, 60, "the ability was never used");
            game.Tick(10);
            player.Skin.AnimatorEventHandler.CallCustomEvent("SmashAttackImpact");
            game.Until(() => npc.Health.HealthCurrent < 100, 60, "the ability never hit the crab");
            Assert.True(player.Attributes.AbilityDamage.Value > 0, "the ability hits no harder than a swing");
            Assert.Equal(100 - player.Attributes.Damage.Value - player.Attributes.AbilityDamage.Value, npc.Health.HealthCurrent);
            player.Skin.AnimatorEventHandler.CallCustomEvent("AbilityEnded");
            game.Until(() => !player.Combat.AbilityInProgress, 60, "the ability never ended");
            // Back to the main menu, the game writes the marked saves.
            game.ToMainMenu();
            Assert.True(SaveManager.I.LoadSaveFile(SaveManager.I.GetFileInfo(GameSave.FileDirectory, GameSave.FileName), out GameSave saved));
            Assert.Equal(start + 3, saved.TutorialStepIndex);
            game.Clean();
        }

        /// <summary>The levels of the chestplate and the helmet the player wears, -1 for none.</summary>
        static (int, int) Armor(Player player)
            => (player.Inventory.Armors.TryGetValue(ArmorType.Chestplate, out var chest) ? chest.ArmorData.Level : -1,
                player.Inventory.Armors.TryGetValue(ArmorType.Helmet, out var helmet) ? helmet.ArmorData.Level : -1);

        [Fact]
        public void DebugPanelOpensAddsResourcesHoldsHealthInGodModeAndPutsOnArmourThatARestartKeeps()
        {
            var player = game.Play();
            game.Logged.Clear();
            // The debug profile of a debug build: the panel's scene loads.
            Boot.Set(DebugManager.I.Profile, "debugMode", true);
            try
            {
                DebugManager.I.Initialize();
                game.Until(() => DebugPanel.I, 60, "no debug panel");

                Key(KeyCode.T);
                Assert.True(DebugPanel.isPanelOpened);
                Assert.Equal(0f, Time.timeScale);
                Key(KeyCode.T);
                Assert.False(DebugPanel.isPanelOpened);

                var wood = SaveManager.I.Resources.GetResourceAmount(ResourceType.Wood);
                Key(KeyCode.Equals);
                Assert.Equal(wood + 100000, SaveManager.I.Resources.GetResourceAmount(ResourceType.Wood));

                var lethal = player.Health.HealthFull + 5;
                Key(KeyCode.Keypad2);
                player.Combat.Damage(lethal, AttackType.None);
                game.Tick();
                Assert.True(DebugPanel.godModeEnabled);
                Assert.Equal(int.MaxValue, player.Health.HealthCurrent);
                Key(KeyCode.Keypad2);
                Assert.Equal(player.Health.HealthFull, player.Health.HealthCurrent);

                // Each tool goes up a level.
                Key(KeyCode.Keypad4);
                game.Until(() => player.Inventory.Tools[ToolType.Axe].ToolData.Level == 1, 60, "the axe never reached level 1");

                // Level 0 of each armour goes on, then the next: their health reaches the player's, and the better helmet
                // refuses lava's fire (not poison). A restart puts it back on.
                var health = player.Health.HealthFull;
                foreach (var level in new[] { 0, 1 })
                {
                    Key(KeyCode.Keypad5);
                    game.Until(() => Armor(player) == (level, level), 60, $"no armour of level {level}");
                    Assert.Equal(health + 2 * 10 * (level + 1), player.Health.HealthFull);
                }
                var lava = PawnTests.Lava(player);
                game.Tick(60);
                player.Effects.AddDefaultDebuff(Data.PawnDebuffType.Poison);
                game.Tick(2);
                Assert.Equal(new[] { Data.PawnDebuffType.Poison }, player.Effects.Get<Data.Repositories.EffectRepository.Effects.Records.DebuffEffectRecord>().Select(debuff => debuff.DebuffType));
                Object.Destroy(lava);
                GameManager.I.RestartScene();
                game.Until(() => !GameManager.Restarting && GameManager.I.GameStarted && Armor(game.Player) == (1, 1), what: "the armour was not back on after the restart");

                // The panel's reset button takes the player's progress back.
                DebugPanel.I.ResetPlayerProgress();
                game.Until(() => !GameManager.Restarting && GameManager.I.GameStarted, what: "no play after the reset");
            }
            finally
            {
                DebugPanel.godModeEnabled = false;
                Boot.Set(DebugManager.I.Profile, "debugMode", false);
            }
            game.Clean();
        }
    }
}
