using System.Linq;
using Pawns.Player;
using Start;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using VALLALIO.Data;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The world as the player goes through it: moving and looking, teleports, gathering, construction and refineries,
    /// with the level content placed in the level scene as a level scene holds it.
    /// </summary>
    [Collection(Game.Collection)]
    public class WorldTests
    {
        readonly Game game;

        public WorldTests(Game game) => this.game = game;

        static InputAction Action(Player player, string name) => player.Input.actions.FindAction(name);

        static void Raise(Player player, string name, InputActionPhase phase, InputControl device, object value = null)
            => Assert.True(Action(player, name).Raise(phase, device, value), $"{name} is not enabled");

        [Fact]
        public void ForwardInputMovesThePlayerAndLookTurnsTheCamera()
        {
            var player = game.Play();
            var start = player.transform.position;
            var view = Ahead(player, 1f) - start;
            var yaw = player.CameraController.FreeLookValueX;

            Raise(player, "Move", InputActionPhase.Performed, Keyboard.current, new Vector2(0, 1));
            game.Tick(30);
            Raise(player, "Move", InputActionPhase.Canceled, Keyboard.current);

            var moved = Vector3.ProjectOnPlane(player.transform.position - start, player.transform.up);
            Assert.True(moved.magnitude > 0.5f, $"moved {moved}");
            Assert.True(Vector3.Dot(moved.normalized, view) > 0.9f, $"moved {moved} on the ground, the view {view}");

            Raise(player, "LookToggle", InputActionPhase.Performed, Mouse.current);
            Raise(player, "Look", InputActionPhase.Performed, Mouse.current, new Vector2(1, 0));
            game.Tick(10);
            Assert.True(player.CameraController.FreeLookValueX > yaw, $"yaw {yaw} -> {player.CameraController.FreeLookValueX}");
            game.Clean();
        }

        [Fact]
        public void WalkingUpToATeleportAndSelectingItMovesThePlayerToItsExit()
        {
            var player = game.Play();
            var ahead = Ahead(player, 2.5f);
            // Its other end is behind the player; the exit a unit in front of that end.
            var other = Teleport(Ahead(player, -4f), null);
            var entrance = Teleport(ahead, other);
            var exit = other.transform.Find("ExitPoint").position;

            Raise(player, "Move", InputActionPhase.Performed, Keyboard.current, new Vector2(0, 1));
            game.Until(() => player.Actions.Interactions.Contains(entrance), 600, "never walked into reach");
            Raise(player, "ButtonRight", InputActionPhase.Performed, Keyboard.current);
            Raise(player, "ButtonRight", InputActionPhase.Canceled, Keyboard.current);
            Raise(player, "Move", InputActionPhase.Canceled, Keyboard.current);

            // The jump comes while the transition covers the screen, about half a second later.
            game.Until(() => Vector3.Distance(exit, player.transform.position) < 0.05f, 60, $"the player never reached the exit {exit}: at {player.transform.position}");
            game.Clean();
        }

        [Fact]
        public void TwoInteractablesInReachSortAndTheFirstIsSelected()
        {
            var player = game.Play();
            var ahead = Ahead(player, 2.5f);
            var far = ahead + player.transform.right * 12f;
            // The teleport is found first; the construction sorts before it.
            var teleport = Teleport(ahead, Teleport(far, null));
            var construction = Construction(ahead, true, new ResourceInfo(ResourceType.Wood, 1));

            WalkUntil(player, () => player.PositionReached(ahead, 0.5f * 0.5f, out _));
            Raise(player, "ButtonRight", InputActionPhase.Performed, Keyboard.current);
            Raise(player, "ButtonRight", InputActionPhase.Canceled, Keyboard.current);
            game.Tick(60);

            // The construction was selected: the player stays, where the teleport would have moved it.
            Assert.Contains(construction, player.Actions.Interactions);
            Assert.True(player.PositionReached(ahead, 1f, out _), $"player at {player.transform.position}, teleport at {ahead}");
            game.Clean();
        }

        [Fact]
        public void ResourcesPutIntoAConstructionBuildItAndItUnlocksTheNext()
        {
            var player = game.Play();
            // Two wood from a pickup at the player: one fewer than the construction needs.
            var pickup = Pickup(player.transform.position, nameof(ResourceType.Wood), 2);
            game.Tick(2);
            Raise(player, "ButtonRight", InputActionPhase.Performed, Keyboard.current);
            game.Until(() => !pickup.gameObject.activeSelf, 120, "the pickup never went");
            var wood = Amount(ResourceType.Wood);
            Assert.True(wood >= 2, "no wood picked up");
            var construction = Construction(Ahead(player, 2.5f), true, new ResourceInfo(ResourceType.Wood, wood + 1));
            var next = Construction(Ahead(player, 6f), false, new ResourceInfo(ResourceType.Wood, 1));
            ((UnityEventDelayed)Boot.Get(construction, "onComplete")).action.AddPersistentListener(next.Unlock);
            Assert.False(next.gameObject.activeSelf);

            // Too few: what the player holds goes in, and the construction waits for the rest.
            WalkUntil(player, () => player.Actions.Interactions.Contains(construction));
            game.Until(() => Amount(ResourceType.Wood) == 0 && construction.CurrentResources[ResourceType.Wood].confirmedAmount == wood, 300, "the wood never went in");
            game.Tick(30);
            Assert.Equal(0, construction.CurrentStage);
            Assert.False(next.Unlocked);

            SaveManager.I.Resources.AddResource(ResourceType.Wood, 5);
            game.Until(() => construction.CurrentStage == 1, 300, "the stage never completed");
            Assert.Equal(5 - 1, Amount(ResourceType.Wood));

            // The build animation's last event, as its clip calls it.
            construction.AnimatorEventHandler.CallCustomEvent("ConstructionCompleted");
            game.Tick(5);
            Assert.True(construction.Completed);
            Assert.True(next.Unlocked && next.gameObject.activeSelf);

            // In the same run, the unlocked one takes the player's wood and builds.
            WalkUntil(player, () => player.Actions.Interactions.Contains(next));
            game.Until(() => next.CurrentStage == 1, 300, "the unlocked construction never built");
            Assert.Equal(5 - 1 - 1, Amount(ResourceType.Wood));
            game.Clean();
        }

        [Fact]
        public void AnAxeSwungAtATreeInReachGathersItsWoodAndTheTreeRegrows()
        {
            var player = game.Play();
            var wood = Amount(ResourceType.Wood);
            const float health = 4f, woodPerDamage = 1.5f;

            // A tree that asks for a better axe: the swings reach it, and it keeps its wood and shows the hint, which scales
            // in from 0.35 over 0.22 s while its text fades in and shows.
            var better = Tree(Ahead(player, 2f), 1, health, woodPerDamage);
            WalkUntil(player, () => player.PositionReached(better.transform.position, 1.2f * 1.2f, out _));
            Game.Swing(player);
            InfoPopup hint = null;
            game.Until(() => hint = better.GetComponentInChildren<InfoPopup>(), 120, "no hint");
            var text = hint.GetComponentInChildren<TMP_Text>();
            Assert.InRange(hint.transform.localScale.x, 0.35f, 0.5f);
            Assert.True(text.alpha > 0f, "no text");
            game.Tick(15);
            Assert.Equal(1f, hint.transform.localScale.x, 3);
            Assert.True(text.alpha > 0.9f, $"the text's alpha {text.alpha}");
            Assert.Equal(wood, Amount(ResourceType.Wood));
            Assert.Equal(health, better.HealthCurrent);
            Raise(player, "ButtonLeft", InputActionPhase.Canceled, Keyboard.current);

            // A tree the axe fits, where that one stood.
            better.gameObject.SetActive(false);
            var tree = Tree(better.transform.position, 0, health, woodPerDamage);
            Game.Swing(player);
            game.Until(() => Amount(ResourceType.Wood) > wood, 300, $"no wood gathered: the tree at {player.Skin.transform.InverseTransformPoint(tree.transform.position)} from the player");
            game.Tick();

            // One hit of the player's damage (10) takes the whole tree: its health times the wood per damage.
            var gathered = wood + (int)(health * woodPerDamage);
            Assert.Equal(gathered, Amount(ResourceType.Wood));
            Assert.Equal(0f, tree.HealthCurrent);
            var slot = GameUI.I.ResourcePanel.GetComponentsInChildren<ResourcePanelElement>().Single(e => e.ResourceType == ResourceType.Wood);
            Assert.Equal(gathered.ToString(), slot.GetComponentInChildren<TextMeshProUGUI>().text);

            // It regrows and is gathered again.
            game.Until(() => Amount(ResourceType.Wood) > gathered, 600, "the tree never regrew");
            Assert.Equal(gathered + (int)(health * woodPerDamage), Amount(ResourceType.Wood));
            Raise(player, "ButtonLeft", InputActionPhase.Canceled, Keyboard.current);
            game.Clean();
        }

        [Fact]
        public void ARefineryOpenedWithButtonRightTakesTheInputAndGivesItsOutputOverTime()
        {
            var player = game.Play();
            var wood = Amount(ResourceType.Wood);
            var planks = Amount(ResourceType.Plank);
            // It asks two more wood than the player holds.
            var refinery = Refinery(Ahead(player, 5f), wood + 2, 1f);
            var screen = player.PlayerCanvas.Screens;
            // In its billboard's reach, the billboard shows.
            game.Until(() => refinery.GetAllBillboardEntities().OfType<RefineryUI>().Any(), 30, "its billboard never showed");

            WalkUntil(player, () => player.Actions.Interactions.Contains(refinery));

            // Too little: the screen opens, accepting takes nothing.
            Raise(player, "ButtonRight", InputActionPhase.Performed, Keyboard.current);
            game.Until(() => screen.RefineryResourceScreen && screen.RefineryResourceScreen.Opened, 60, "its screen never opened");
            Raise(player, "UIButtonRight", InputActionPhase.Performed, Keyboard.current);
            game.Tick(30);
            Assert.Equal(wood, Amount(ResourceType.Wood));
            Assert.True(screen.RefineryResourceScreen.Opened);
            // The refusal reads why.
            var refusal = screen.RefineryResourceScreen.GetComponentInChildren<InfoPopup>().GetComponentInChildren<TMP_Text>();
            Assert.True(refusal.color.a > 0f, "no refusal");
            Assert.Equal("Not enough resources", refusal.text);
            game.Tick(90);
            Raise(player, "UIButtonDown", InputActionPhase.Performed, Keyboard.current);
            game.Until(() => !screen.IsAnyScreenOpened(), 60, "its screen never closed");

            // Enough: the wood is taken, and a plank comes once the refining time has passed.
            SaveManager.I.Resources.AddResource(ResourceType.Wood, 2);
            Raise(player, "ButtonRight", InputActionPhase.Performed, Keyboard.current);
            game.Until(() => screen.RefineryResourceScreen.Opened, 60, "its screen never opened again");
            Raise(player, "UIButtonRight", InputActionPhase.Performed, Keyboard.current);
            game.Tick();
            Assert.Equal(0, Amount(ResourceType.Wood));
            Assert.Equal(planks, Amount(ResourceType.Plank));
            game.Until(() => Amount(ResourceType.Plank) > planks, 300, "no plank came");
            Assert.Equal(planks + 1, Amount(ResourceType.Plank));

            // Walking off out of its reach releases the billboard.
            Raise(player, "Move", InputActionPhase.Performed, Keyboard.current, new Vector2(0, -1));
            game.Until(() => !refinery.GetAllBillboardEntities().Any(), 600, "its billboard was never released");
            Raise(player, "Move", InputActionPhase.Canceled, Keyboard.current);
            game.Clean();
        }

        [Fact]
        public void AnAxeRefineryRefusesTooLittleThenUpgradesTheAxeAndTakesNoSecondOrderMeanwhile()
        {
            var player = game.Play();
            var wood = Amount(ResourceType.Wood);
            var refinery = Refinery(Ahead(player, 5f), wood + 2, 1f, RefineryType.Axe, "Axe1");
            Boot.Set(refinery.Data, "toolType", ToolType.Axe);
            var screen = OpenRefinery(player, refinery, () => player.PlayerCanvas.Screens.RefineryToolScreen);
            try
            {
                Raise(player, "UIButtonRight", InputActionPhase.Performed, Keyboard.current);
                game.Tick();
                Assert.Equal(wood, Amount(ResourceType.Wood));
                Assert.True(screen.GetComponentInChildren<InfoPopup>().GetComponentInChildren<TMP_Text>().color.a > 0f, "no not-enough pop-up");

                SaveManager.I.Resources.AddResource(ResourceType.Wood, 2);
                Raise(player, "UIButtonRight", InputActionPhase.Performed, Keyboard.current);
                game.Tick();
                Assert.Equal(0, Amount(ResourceType.Wood));
                Assert.False(screen.Opened);

                // A second order while the first is refining is refused: no screen, nothing taken, a "Busy" pop-up.
                SaveManager.I.Resources.AddResource(ResourceType.Wood, wood + 2);
                Raise(player, "ButtonRight", InputActionPhase.Performed, Keyboard.current);
                game.Tick(10);
                // One pop-up for one press, though the screen has closed in between.
                Assert.Single(Object.FindObjectsOfType<InfoPopup>(), popup => popup.GetComponentInChildren<TMP_Text>().text == "Busy");
                Assert.False(screen.Opened);
                Assert.Equal(wood + 2, Amount(ResourceType.Wood));

                game.Until(() => player.Inventory.Tools[ToolType.Axe].ToolData.Level == 1, 300, "the axe never reached level 1");
                // The HUD's axe item shows it, counting from 1.
                var axeItem = player.PlayerCanvas.GetComponentInChildren<InventoryItemPanel>().GetComponentsInChildren<ToolItem>().Single(item => item.ToolType == ToolType.Axe);
                Assert.Equal(" 2", axeItem.GetComponentInChildren<I2.Loc.LocalizationParamsManager>().GetParameterValue("param1"));
                game.Clean();
            }
            finally
            {
                // The default tools again, as the debug panel's reset leaves them.
                SaveManager.I.Items.ClearTools();
                SaveManager.I.Game.SetRefineryTier(RefineryType.Axe, 1);
            }
        }

        [Fact]
        public void AHelmetTailorMakesTheBetterHelmetThatTheInventoryListsWithTheResourcesAndTools()
        {
            var player = game.Play();
            SaveManager.I.Resources.AddResource(ResourceType.Wood, 2);
            var health = player.Health.HealthFull;
            var tailor = Refinery(Ahead(player, 5f), 2, 1f, RefineryType.TailorHelmet, "Helmet1");
            Boot.Set(tailor.Data, "armorTypes", new[] { ArmorType.Helmet });
            OpenRefinery(player, tailor, () => player.PlayerCanvas.Screens.RefineryArmorScreen);
            try
            {
                Raise(player, "UIButtonRight", InputActionPhase.Performed, Keyboard.current);
                game.Until(() => player.Inventory.Armors.TryGetValue(ArmorType.Helmet, out var helmet) && helmet.ArmorData.Level == 1, 300, "no helmet made");
                Assert.Equal(health + 20, player.Health.HealthFull);
                var lava = PawnTests.Lava(player);
                game.Tick(60);
                Assert.Empty(player.Effects.Get<Data.Repositories.EffectRepository.Effects.Records.DebuffEffectRecord>());
                Object.Destroy(lava);

                // The inventory lists what is held and worn, and closes on release, giving the pause back. With nothing
                // held its grid is 4x4 empty cells and no part of the selected resource's panel is drawn; its hints read.
                SaveManager.I.Resources.ClearResources();
                Raise(player, "Inventory", InputActionPhase.Started, Keyboard.current);
                var screens = player.PlayerCanvas.Screens;
                game.Until(() => screens.InventoryScreen && screens.InventoryScreen.Opened && !screens.InventoryScreen.Toggling, 60, "no inventory");
                var inventory = screens.InventoryScreen;
                game.Tick(10);
                var grid = inventory.GetComponentInChildren<UnityEngine.UI.GridLayoutGroup>().transform;
                Assert.Equal(16, grid.Cast<Transform>().Count(cell => cell.gameObject.activeSelf));
                Assert.Empty(inventory.GetComponentsInChildren<InventoryResourceItem>());
                var panel = Boot.Get(inventory, "inventoryResourceModule");
                foreach (var part in new[] { "selectedResourceIcon", "selectedResourceTitle", "selectedResourceAmountText" })
                    Assert.Contains(((Component)Boot.Get(panel, part)).GetComponentsInParent<CanvasGroup>(), group => group.alpha == 0f);
                var texts = inventory.GetComponentsInChildren<TMP_Text>().Select(text => text.text).ToList();
                Assert.Contains(texts, text => text.EndsWith(" Navigate"));
                Assert.Contains(texts, text => text.EndsWith(" Close"));

                // With wood and rock held, the most held is selected and its panel reads its name.
                SaveManager.I.Resources.AddResource(ResourceType.Wood, 3);
                SaveManager.I.Resources.AddResource(ResourceType.Rock, 1);
                game.Tick(10);
                Assert.Equal(new[] { ResourceType.Wood, ResourceType.Rock }, inventory.GetComponentsInChildren<InventoryResourceItem>().Select(cell => cell.ResourceType));
                Assert.Equal("Wood", ((TMP_Text)Boot.Get(panel, "selectedResourceTitle")).text);
                Assert.Equal(1f, ((CanvasGroup)Boot.Get(panel, "selectedResourceCanvasGroup")).alpha);
                Assert.Equal(PlayerInventory.toolRotation, inventory.GetComponentsInChildren<ToolItem>().Select(item => item.ToolType));
                Assert.Equal(new[] { ArmorType.Helmet }, inventory.GetComponentsInChildren<UI.PerPlayerUI.ArmorItemInventory>().Select(item => item.ArmorType));
                Raise(player, "UIButtonDown", InputActionPhase.Canceled, Keyboard.current);
                game.Until(() => !inventory.Opened, 60, "the inventory never closed");
                Raise(player, "Menu", InputActionPhase.Performed, Keyboard.current);
                game.Until(() => GameManager.I.paused, 60, "no pause after the inventory");

                // After a restart the helmet is still worn, and the tailor offers the level after it.
                GameManager.I.RestartScene();
                game.Until(() => !GameManager.Restarting && GameManager.I.GameStarted && game.Player.Inventory.Armors.ContainsKey(ArmorType.Helmet), what: "no helmet after the restart");
                Assert.Equal(1, game.Player.Inventory.Armors[ArmorType.Helmet].ArmorData.Level);
                Assert.Equal(2, SaveManager.I.Game.GetRefineryTierSaveData(RefineryType.TailorHelmet).TierCurrent);
                game.Clean();
            }
            finally
            {
                // No armour again, saved as the debug panel's reset saves it.
                SaveManager.I.Items.ClearArmors();
                SaveManager.I.Items.Save();
                SaveManager.I.Game.SetRefineryTier(RefineryType.TailorHelmet, 0);
            }
        }

        [Fact]
        public void ATraderTradesTheBatchesTheSliderPicks()
        {
            var player = game.Play();
            SaveManager.I.Resources.AddResource(ResourceType.Wood, 6);
            var (wood, planks) = (Amount(ResourceType.Wood), Amount(ResourceType.Plank));
            var trader = Refinery(Ahead(player, 5f), 2, 0f, RefineryType.Trader);
            Boot.Set(trader.Data, "refiningQueue", false);
            var screen = OpenRefinery(player, trader, () => player.PlayerCanvas.Screens.RefineryTraderScreen);
            var slider = screen.GetComponentInChildren<CustomSlider>();
            Raise(player, "UIRightShoulder", InputActionPhase.Started, Keyboard.current);
            game.Until(() => slider.value >= 0.5f, 120, "the slider never moved");
            Raise(player, "UIRightShoulder", InputActionPhase.Canceled, Keyboard.current);
            var batches = Mathf.RoundToInt(Mathf.Lerp(1, wood / 2, slider.value));
            Assert.InRange(batches, 2, wood / 2);
            Raise(player, "UIButtonRight", InputActionPhase.Performed, Keyboard.current);
            game.Until(() => Amount(ResourceType.Plank) == planks + batches, 300, "no trade");
            Assert.Equal(wood - 2 * batches, Amount(ResourceType.Wood));

            // Paused at the trader, Exit goes back to the main menu, and the player's going logs nothing.
            game.Until(() => !player.PlayerCanvas.Screens.IsAnyScreenOpened(), 60, "its screen never closed");
            Assert.Contains(trader, player.Actions.Interactions);
            Raise(player, "Menu", InputActionPhase.Performed, Keyboard.current);
            game.Until(() => GameUI.I.PauseScreen.Opened, 60, "no pause screen");
            MenuTests.Click(GameUI.I.PauseScreen, nameof(GameUI.I.PauseScreen.ExitToMainMenu));
            game.Until(() => Boot.AtMainMenu() && !GameManager.Restarting && !GameManager.I.GameStarted, what: "no main menu after Exit");
            game.Clean();
        }

        [Fact]
        public void AnAnimatedRotationStartsEachLegAfterItsDelayFromWhereItStoodAndAgainWhenPlayedAgain()
        {
            game.Play();
            // To a quarter turn and back in a second each, half a second apart; played as its object is enabled.
            var rotation = Boot.Component<AnimatedRotation>(Content("Rotation", Vector3.zero));
            var playback = Boot.Get(rotation, "playbackModule");
            Boot.Set(playback, "delayBeforeRotation", new ParticleSystem.MinMaxCurve(0.5f));
            int legs = 0, plays = 0;
            rotation.CallbackModule.OnRotationStarted.AddListener(() => legs++);
            rotation.CallbackModule.OnFirstRotationStarted.AddListener(() => plays++);
            rotation.gameObject.SetActive(true);
            game.Tick();
            Assert.Equal((1, 1), (legs, plays));

            game.Until(() => legs == 2, 120, "the way back never started");
            Assert.InRange(rotation.transform.localEulerAngles.y, 88f, 90.01f);
            rotation.Stop();
            rotation.Play();
            game.Tick();
            Assert.Equal((3, 2), (legs, plays));
            game.Clean();
        }

        [Fact]
        public void ARaftRefineryRefusesTooLittleThenHasItsSpawnerMakeTheRaftAndAfterThatSpawnsItWithNoScreen()
        {
            var player = game.Play();
            var wood = Amount(ResourceType.Wood);
            var refinery = Refinery(Ahead(player, 5f), wood + 2, 0f, RefineryType.Raft);
            Boot.Set(refinery.Data, "refiningQueue", false);
            // The raft's spawner, which the refinery's refined event calls, with a raft prefab.
            var prefab = new GameObject("Raft");
            prefab.transform.SetParent(AdventureTests.MountSkin().transform.parent, false);
            Boot.Component<SphereCollider>(prefab);
            var raft = AdventureTests.Mount(Boot.Component<Mountable>(prefab));
            Boot.Set(Boot.Get(raft, "mountableData"), "prefab", raft);
            var spawner = Boot.Component<MountableSpawner>(Content("RaftSpawner", Ahead(player, 10f)));
            Boot.Set(spawner, "elementIndex", ++elementIndex);
            Boot.Set(spawner, "mountableData", Boot.Get(raft, "mountableData"));
            Place(spawner);
            refinery.OnRefined.AddPersistentListener(spawner.SpawnMountable);

            var screen = OpenRefinery(player, refinery, () => player.PlayerCanvas.Screens.RefineryMountableScreen);
            Raise(player, "UIButtonRight", InputActionPhase.Performed, Keyboard.current);
            game.Tick();
            Assert.Equal(wood, Amount(ResourceType.Wood));
            Assert.True(screen.Opened);

            SaveManager.I.Resources.AddResource(ResourceType.Wood, 2);
            var rafts = SaveManager.I.CurrentLevel.GetHighestMountableIndex();
            Raise(player, "UIButtonRight", InputActionPhase.Performed, Keyboard.current);
            game.Until(() => SaveManager.I.CurrentLevel.GetHighestMountableIndex() == rafts + 1, 300, "no raft made");
            Assert.Equal(0, Amount(ResourceType.Wood));
            Assert.Contains(refinery.Data.Key, SaveManager.I.Game.FreeRefineries);
            game.Until(() => !player.PlayerCanvas.Screens.IsAnyScreenOpened(), 60, "its screen never closed");

            // Free now: selecting it from where the player stands spawns the next raft, with no screen, and so it does
            // walked off and back.
            Raise(player, "ButtonRight", InputActionPhase.Performed, Keyboard.current);
            game.Until(() => SaveManager.I.CurrentLevel.GetHighestMountableIndex() == rafts + 2, 60, "no free raft");
            Assert.False(player.PlayerCanvas.Screens.IsAnyScreenOpened());
            Raise(player, "Move", InputActionPhase.Performed, Keyboard.current, new Vector2(0, -1));
            game.Until(() => !player.Actions.Interactions.Contains(refinery), 600, "never walked off");
            WalkUntil(player, () => player.Actions.Interactions.Contains(refinery));
            Raise(player, "ButtonRight", InputActionPhase.Performed, Keyboard.current);
            game.Until(() => SaveManager.I.CurrentLevel.GetHighestMountableIndex() == rafts + 3, 60, "no free raft after walking back");
            Assert.False(player.PlayerCanvas.Screens.IsAnyScreenOpened());
            game.Clean();
        }

        [Fact]
        public void GatheringAndBuildingProgressOutlastsAReload()
        {
            var player = game.Play();
            var wood = Amount(ResourceType.Wood);
            int treeIndex = ++elementIndex, constructionIndex = ++elementIndex;
            var tree = Tree(Ahead(player, 2f), 0, 4f, 1f, 600f, treeIndex);
            WalkUntil(player, () => player.PositionReached(tree.transform.position, 1.2f * 1.2f, out _));
            Game.Swing(player);
            game.Until(() => tree.HealthCurrent == 0f, 300, "the tree was never gathered");
            Raise(player, "ButtonLeft", InputActionPhase.Canceled, Keyboard.current);
            var construction = Construction(player.transform.position, true, new ResourceInfo(ResourceType.Wood, wood + 10), constructionIndex);
            game.Until(() => Amount(ResourceType.Wood) == 0 && construction.CurrentResources[ResourceType.Wood].confirmedAmount == wood + 4, 300, "the wood never went in");

            // Walking away leaves the construction with what went in; back to the main menu and into play, the level
            // loads its content again from the save.
            Raise(player, "Move", InputActionPhase.Performed, Keyboard.current, new Vector2(0, -1));
            game.Until(() => !player.Actions.Interactions.Contains(construction), 300, "never walked away");
            Raise(player, "Move", InputActionPhase.Canceled, Keyboard.current);
            player = game.Play();
            tree = Tree(Ahead(player, 20f), 0, 4f, 1f, 600f, treeIndex);
            construction = Construction(Ahead(player, 30f), true, new ResourceInfo(ResourceType.Wood, wood + 10), constructionIndex);
            Assert.Equal(0f, tree.HealthCurrent);
            Assert.Equal(wood + 4, construction.CurrentResources[ResourceType.Wood].confirmedAmount);
            Assert.Equal(0, construction.CurrentStage);
            game.Clean();
        }

        [Fact]
        public void AMovableObjectSelectedStaysWithThePlayerUntilSelectedAgain()
        {
            var player = game.Play();
            var crate = Crate(Ahead(player, 2.5f));

            WalkUntil(player, () => player.PositionReached(crate.transform.position, 0.5f * 0.5f, out _));
            Raise(player, "ButtonRight", InputActionPhase.Performed, Keyboard.current);
            game.Tick(30);
            Assert.Same(crate, player.Attachment);
            Assert.True(crate.Moving);

            Raise(player, "ButtonRight", InputActionPhase.Performed, Keyboard.current);
            game.Tick();
            Assert.Null(player.Attachment);
            Assert.False(crate.Active);
            game.Clean();
        }

        [Fact]
        public void ATwoWoodPickupSelectedInReachGivesTwoWood()
        {
            var player = game.Play();
            var wood = Amount(ResourceType.Wood);
            var pickup = Pickup(Ahead(player, 2.5f), nameof(ResourceType.Wood), 2);

            WalkUntil(player, () => player.Actions.Interactions.Contains(pickup));
            // Its billboard's hint reads the term after the key's sprite.
            var hint = pickup.GetComponentInChildren<PickupUI>().GetComponentInChildren<TMPro.TMP_Text>().text;
            Assert.Matches("<sprite=.*> Pick up$", hint);
            Raise(player, "ButtonRight", InputActionPhase.Performed, Keyboard.current);
            Raise(player, "ButtonRight", InputActionPhase.Canceled, Keyboard.current);
            game.Until(() => !pickup.gameObject.activeSelf, 120, "the pickup never went");
            Assert.Equal(wood + 2, Amount(ResourceType.Wood));
            game.Clean();
        }

        #region Level content

        static int Amount(ResourceType type) => SaveManager.I.Resources.GetResourceAmount(type);

        static int elementIndex = 1000;

        static AnimationCurve Curve() => new AnimationCurve(new Keyframe(0f, 1f));

        /// <summary>
        /// A construction of one stage asking the given resources: its interactable (reach, pivot and indicator), the
        /// animator and event handler its build animation calls; initialized and set up as the level does at load.
        /// </summary>
        static Construction Construction(Vector3 position, bool unlocked, ResourceInfo stage, int index = 0)
            => Place(Construction(Content("Construction", position), unlocked, stage, index));

        internal static Construction Construction(GameObject gameObject, bool unlocked, ResourceInfo stage, int index = 0)
        {
            var construction = Boot.Component<Construction>(gameObject);
            Boot.Set(construction, "elementIndex", index > 0 ? index : ++elementIndex);
            Boot.Set(construction, "unlockedInitially", unlocked);
            Boot.Set(construction, "stageRequirements", new[] { new ResourceCollection { resources = new[] { stage }, OnComplete = new UnityEvent(), OnCompleted = new UnityEvent() } });
            Boot.Link(Boot.Link(construction, "animator", "animatorEventHandler").AnimatorEventHandler, "animator");
            var interactable = (Interactable)Boot.Get(Boot.Wire(construction, "interactable"), "interactable");
            Boot.Wire(interactable, "pivot", "indicator");
            Boot.Set(interactable, "collider", Boot.Component<SphereCollider>(interactable.gameObject));
            foreach (var curve in new[] { "showCurve", "hideCurve", "activationCurve", "deactivationCurve" }) Boot.Set(interactable, curve, Curve());
            return construction;
        }

        /// <summary>
        /// A tree: its content with a crown-high collider on the attackable layer, and its own resource data (wood, gathered
        /// with an axe of the given level, with the given health and wood per damage, regrowing in the given seconds).
        /// </summary>
        Resource Tree(Vector3 position, int toolLevel, float health, float woodPerDamage, float regrowSeconds = 0.01f, int index = 0)
        {
            var wood = Shipped(ResourceType.Wood);
            var data = Boot.Asset<ResourceData>("Tree");
            foreach (var field in new[] { "type", "key", "spriteAsset", "spriteReference", "pickupReference", "assignedSound" })
                Boot.Set(data, field, Boot.Get(wood, field));
            Boot.Set(data, "toolType", ToolType.Axe);
            Boot.Set(data, "requiredToolLevel", toolLevel);
            Boot.Set(data, "health", new RangeF(health, health));
            Boot.Set(data, "resourcesPerDamage", new RangeF(woodPerDamage, woodPerDamage));
            Boot.Set(data, "regenerationRate", new RangeF(regrowSeconds, regrowSeconds));

            var gameObject = Content("Tree", position);
            var tree = Boot.Component<Resource>(gameObject);
            Boot.Set(tree, "elementIndex", index > 0 ? index : ++elementIndex);
            Boot.Set(tree, "resourceData", data);
            Boot.Set(tree, "savable", true);
            var content = (Transform)Boot.Get(Boot.Wire(tree, "content"), "content");
            var collider = Boot.Component<SphereCollider>(content.gameObject);
            collider.center = new Vector3(0f, 2f, 0f);
            collider.radius = 0.6f;
            Boot.Set(tree, "collider", collider);
            Place(tree);
            gameObject.SetLayerRecursive(AssetManager.I.Assets.Layers.attackable);
            return tree;
        }

        /// <summary>The game's resource data of a type, as loaded from its address.</summary>
        ResourceData Shipped(ResourceType type)
        {
            ResourceData resource = null;
            AssetData.LoadResourceData(type, data => resource = data);
            game.Until(() => resource, 10, $"no {type} resource data");
            return resource;
        }

        /// <summary>
        /// A refinery of a type: its data (three tiers, each asking the given wood for one of the product, refined in the
        /// given seconds on its own timer), its interactable, inactive and active reach, billboard point, and its animator
        /// (whose controller would be in its Refine state: the stand-in plays it).
        /// </summary>
        Refinery Refinery(Vector3 position, int woodAsked, float seconds, RefineryType type = RefineryType.Wood, string product = nameof(ResourceType.Plank))
        {
            var data = Boot.Asset<RefineryData>($"{type}Refinery");
            Boot.Set(data, "key", data.name);
            Boot.Set(data, "refineryType", type);
            Boot.Set(data, "refiningDuration", seconds);
            Boot.Set(data, "refiningQueue", true);
            Boot.Set(data, "upgradeData", Boot.Asset<RefineryUpgradeData>());
            var stage = new ResourceCollection { resources = new[] { new ResourceInfo(ResourceType.Wood, woodAsked) }, OnComplete = new UnityEvent(), OnCompleted = new UnityEvent() };
            Boot.Set(data, "refineryTiers", new RefineryData.TierTable(Enumerable.Repeat(new ResourceCollections { resourceCollections = new[] { stage } }, 3).ToArray(),
                Enumerable.Repeat(new RefineryData.ProductTier(new[] { new ProductInfo { productKey = product, amount = 1 } }, new ProductInfo[0]), 3).ToArray()));

            var refinery = Boot.Component<Refinery>(Content("Refinery", position));
            Boot.Set(refinery, "elementIndex", ++elementIndex);
            Boot.Set(refinery, "refineryData", data);
            Boot.Set(refinery, "independentSequence", true);
            Boot.Wire(Boot.Link(refinery, "animator"), "interactable");
            refinery.Animator.Play("Refine", 0, 0f);
            foreach (var (collider, radius) in new[] { ("interactionInactiveCollider", 1f), ("interactionActiveCollider", 1.5f) })
            {
                var sphere = Boot.Component<SphereCollider>(new GameObject(collider));
                sphere.transform.SetParent(refinery.transform, false);
                sphere.radius = radius;
                Boot.Set(refinery, collider, sphere);
            }
            var billboard = new GameObject("Billboard").transform;
            billboard.SetParent(refinery.transform, false);
            Boot.Set(refinery, "billboard", new Optional<Transform>(billboard));
            return Place(refinery);
        }

        /// <summary>Walks up to a refinery and opens its screen with ButtonRight.</summary>
        T OpenRefinery<T>(Player player, Refinery refinery, System.Func<T> screen) where T : UI.PerPlayerUI.PlayerScreen
        {
            WalkUntil(player, () => player.Actions.Interactions.Contains(refinery));
            Raise(player, "ButtonRight", InputActionPhase.Performed, Keyboard.current);
            game.Until(() => screen() && screen().Opened, 60, "its screen never opened");
            return screen();
        }

        /// <summary>A pickup of an amount of a product, with its inactive and active reach and no pieces.</summary>
        internal static Pickup Pickup(Vector3 position, string productKey, int amount, int index = 0)
        {
            var pickup = Boot.Component<Pickup>(Content("Pickup", position));
            Boot.Set(pickup, "elementIndex", index > 0 ? index : ++elementIndex);
            Boot.Set(pickup, "product", new ProductInfo { productKey = productKey, amount = amount });
            Boot.Set(pickup, "appearCurve", Curve());
            Boot.Set(pickup, "billboard", new Optional<Transform>(pickup.transform));
            foreach (var (collider, radius) in new[] { ("interactionInactiveCollider", 1f), ("interactionActiveCollider", 1.5f) })
            {
                var sphere = Boot.Component<SphereCollider>(new GameObject(collider));
                sphere.transform.SetParent(pickup.transform, false);
                sphere.radius = radius;
                Boot.Set(pickup, collider, sphere);
            }
            return Place(pickup);
        }

        /// <summary>
        /// A movable crate: its body (collider and rigidbody; no ground holds it up in the stand-in's physics, so it has no
        /// gravity), graphics, billboard point, its inactive and active reach, and the lift it makes when picked up.
        /// </summary>
        static MovableObject Crate(Vector3 position)
        {
            var gameObject = Content("Crate", position);
            var body = Boot.Link(Boot.Component<PhysicsObject>(gameObject), "rigidbody");
            Boot.Set(body, "collider", Boot.Component<BoxCollider>(gameObject));
            Boot.Set(body, "gravityMultiplier", 0f);
            var crate = Boot.Component<MovableObject>(gameObject);
            Boot.Set(crate, "elementIndex", ++elementIndex);
            Boot.Set(crate, "physicsObject", body);
            Boot.Set(crate, "pickupAnimationCurve", new AnimationCurve(new Keyframe(0f, 0f)));
            Boot.Wire(crate, "graphics", "billboard");
            foreach (var (collider, radius) in new[] { ("interactionInactiveCollider", 1f), ("interactionActiveCollider", 1.5f) })
            {
                var sphere = Boot.Component<SphereCollider>(new GameObject(collider));
                sphere.transform.SetParent(crate.transform, false);
                sphere.radius = radius;
                Boot.Set(crate, collider, sphere);
            }
            Place(body);
            return Place(crate);
        }

        /// <summary>Wakes level content and initializes it as the level does its elements at load, then sets it up.</summary>
        static T Place<T>(T element) where T : LevelElement
        {
            element.gameObject.SetLayerRecursive(AssetManager.I.Assets.Layers.interactable);
            element.gameObject.SetActive(true);
            element.Initialize(LevelManager.I.CurrentLevel);
            (element as ISetup)?.Setup();
            return element;
        }

        /// <summary>A point on the ground the given distance ahead of the player, in the camera's view.</summary>
        internal static Vector3 Ahead(Player player, float distance)
        {
            var up = player.transform.up;
            return player.transform.position + Vector3.ProjectOnPlane(player.CameraController.Rotation * Vector3.forward, up).normalized * distance;
        }

        /// <summary>Holds forward until the condition holds.</summary>
        void WalkUntil(Player player, System.Func<bool> reached)
        {
            Raise(player, "Move", InputActionPhase.Performed, Keyboard.current, new Vector2(0, 1));
            game.Until(reached, 600, "never walked into reach");
            Raise(player, "Move", InputActionPhase.Canceled, Keyboard.current);
            game.Tick(2);
        }

        /// <summary>An inactive object of the level scene at a place on the ground, on the interactable layer, for content to be built on.</summary>
        static GameObject Content(string name, Vector3 position)
        {
            var gameObject = new GameObject(name);
            gameObject.SetActive(false);
            gameObject.transform.SetParent(LevelManager.I.CurrentLevel.transform, true);
            // Standing on the ground as the player does.
            gameObject.transform.SetPositionAndRotation(position, LevelManager.I.CurrentLevel.MainPlayer.transform.rotation);
            gameObject.SetLayer(AssetManager.I.Assets.Layers.interactable);
            return gameObject;
        }

        /// <summary>A teleport: its reach, its exit point a unit in front of it, and the teleport it leads to.</summary>
        static InteractableTeleport Teleport(Vector3 position, InteractableTeleport destination)
        {
            var gameObject = Content("Teleport", position);
            Boot.Component<SphereCollider>(gameObject).radius = 0.5f;
            var exitPoint = new GameObject("ExitPoint").transform;
            exitPoint.SetParent(gameObject.transform, false);
            exitPoint.localPosition = Vector3.forward;
            var teleport = Boot.Component<InteractableTeleport>(gameObject);
            Boot.Set(teleport, "destinationTeleport", destination);
            Boot.Set(teleport, "exitPoint", exitPoint);
            Boot.Set(teleport, "onInteraction", new Optional<UnityEventDelayed>(new UnityEventDelayed()));
            gameObject.SetActive(true);
            return teleport;
        }

        #endregion
    }
}
