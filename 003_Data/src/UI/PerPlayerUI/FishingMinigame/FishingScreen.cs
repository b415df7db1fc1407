/*
 * Runs a per-player rhythm fishing minigame. A fish is picked by weighted random, arrow keys are
 * spawned in waves, and each directional input is judged by how far the oldest active key is from
 * the local origin. Correct inputs within perfectDistance or goodDistance add the fish's perfect
 * or good value. Wrong or late inputs within badDistance, and the keys' own fail callback, add the
 * fail value and count towards failRepetition. Reaching the win amount or the fail limit hides the
 * layout and then shows the catch pop-up or the info pop-up. Initialize, SetFishes and Open must
 * run before StartMiniGame, which switches the input map and starts spawning; Close restores
 * controls, camera and physics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CollectionExtensions;
using Data.Repositories.FishRepository;
using Data.Repositories.FishRepository.Entities;
using DG.Tweening;
using Rennotra.ProcessManagement;
using I2.Loc;
using InputManagement;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace UI.PerPlayerUI.FishingMinigame
{
    public class FishingScreen : PlayerScreen
    {
        [Header("Key Data")] [SerializeField] private Vector3 startPosition;
        [SerializeField] private Vector3 endPosition;
        /// <summary>
        /// The defaults give these bands: a correct input at 30 is perfect and at 60 is good. Any
        /// input at 120 is a failure, and any input at 150 is ignored.
        /// </summary>
        [SerializeField] private float perfectDistance = 45f;
        [SerializeField] private float goodDistance = 90f;
        [SerializeField] private float badDistance = 140f;

        [Space]
        [Header("Animations")]
        [SerializeField] private Animator gameLayoutAnimator;
        [SerializeField] private RangeF fishingMinigameDelay;
        [SerializeField] private float exitAnimationDelay = 0.25f;

        [Space]
        [Header("Effects")]
        [SerializeField] private FishingMinigameEffects effects;

        [Space]
        [Header("Visuals")]
        [SerializeField] private Image fillPercentage;
        [SerializeField] private Color perfectColor;
        [SerializeField] private Color goodColor;
        [SerializeField] private Color badColor;
        [SerializeField] private Image arrowKey;

        [Space]
        [Header("Pop Ups")]
        [SerializeField] private CatchPopUp catchPopUp;
        [SerializeField] private FishingInfoPopUp infoPopUp;

        [Space]
        [Header("Info Layout")]
        [SerializeField] private GameObject infoLayout;
        [SerializeField] private TextMeshProUGUI arrowText;
        [SerializeField] private Localize exitText;

        [Space]
        [Header("Sounds")]
        [SerializeField] private SoundData startGame;
        [SerializeField] private SoundData perfect;
        [SerializeField] private SoundData[] keySounds;
        [SerializeField] private SoundData fishCeremony;

        [Space]
        [Header("Keys")]
        [SerializeField] private FishingKey[] fishingKeys;
        [SerializeField] private float individualKeyDelay = 0.1f;
        [Space]
        [Header("Collector")]
        [SerializeField] private GameObject collector;
        [SerializeField] private TextMeshProUGUI scoreText;
        [SerializeField] private FishingFeedbackInfo feedback;

        /// <summary>
        /// Counts failures in a row, because every successful collect resets _failCount to zero.
        /// </summary>
        [SerializeField]
        private int failRepetition = 3;

        [Space]
        [Header("Events")]
        [SerializeField] private UnityEvent OnCollectEvent;
        public event Action<IFishingEntity> OnMinigameWinEvent;
        public event Action OnMinigameFailEvent;
        public event Action OnRestartMinigame;

        public event Action OnPerfectCollect;
        public event Action OnBaseCollect;
        public event Action OnBadCollect;

        private IFishingEntity[] _fishEntities;
        private int _fishWeight;

        private IFishingEntity _fishingEntity;
        private int           _collected, _failCount;

        /// <summary>
        /// Holds the chosen fish's WinAmount once GetRandomFish runs; the score text and fill ratio
        /// divide by it.
        /// </summary>
        private int _winAmount = 100;

        /// <summary>
        /// The current wait between key waves. It starts at the fish's KeyDelay.max and drops by
        /// KeyDelayStep after every collect or failure, clamped to KeyDelay.min.
        /// </summary>
        private float _keyDelay;

        private Tween _fillTween, _colorTween;

        /// <summary>
        /// Keys in spawn order. Input is always judged against index 0, which is removed after each
        /// collect or failure.
        /// </summary>
        private readonly List<FishingKey> _activeFishingKeys = new List<FishingKey>();
        private ProcessManager            _processManager;
        /// <summary>
        /// Action names wired to OnInput in StartMiniGame and removed again in Exit, PostGameSetup
        /// and Close. The input's action name is what FishingKey.CorrectInput receives.
        /// </summary>
        private readonly List<string> _inputActions = new List<string>
        {
            "UIDown",
            "UIUp",
            "UILeft",
            "UIRight"
        };

        private readonly ProcessHandle _minigameProcess   = new ProcessHandle("FishingScreen/FishingMinigame");
        private readonly ProcessHandle _infoDelayProcess  = new ProcessHandle("FishingScreen/InfoDelay");
        private readonly ProcessHandle _postGameProcess   = new ProcessHandle("FishingScreen/PostGame");
        private readonly ProcessHandle _keyExitProcess    = new ProcessHandle("FishingScreen/ExitAnimation");

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _fillTween.Kill();
            _colorTween.Kill();

            _processManager.Kill(_minigameProcess);
            _processManager.Kill(_infoDelayProcess);
            _processManager.Kill(_postGameProcess);
            _processManager.Kill(_keyExitProcess);

            DisableKeys();
        }

        private void OnDisable()
        {
            _fillTween.Kill();
            _colorTween.Kill();

            _processManager.Kill(_minigameProcess);
            _processManager.Kill(_infoDelayProcess);
            _processManager.Kill(_postGameProcess);

            DisableKeys();
        }


        public override void Initialize(Player player)
        {
            base.Initialize(player);

            // Closing the catch pop-up leads to the info pop-up, so a win ends at the same restart
            // or exit choice as a loss.
            catchPopUp.OnClose += ShowInfo;

            infoPopUp.Restart += RestartMinigame;
            infoPopUp.Exit    += CancelMinigame;

            effects.Initialize(this);
            feedback.Initialize(this);
            // _processManager is set only here, and the teardown methods call it, so Initialize
            // must run before the screen is disabled or destroyed.
            _processManager = AssetManager.I.ProcessManager;

            // After a shark is caught, the stored list is filtered again so sharks drop out of
            // later draws.
            EventManager.Events.OnSharkCought.AddListener(SharkCought);
            infoPopUp.Initialize(this, player);
            catchPopUp.Initialize(this, player);
            infoPopUp.Hide();

            InitializeCollectables();
        }

        private void InitializeCollectables()
        {
            // Every key gets the same context: its fail callback routes into OnFailedCollect, and
            // its start and end positions come from this screen.
            var context = new InitializeContext
            {
                OnCollectFail = OnFailedCollect,
                StartPosition = startPosition,
                EndPosition   = endPosition,
            };

            foreach (var fishingKey in fishingKeys)
            {
                fishingKey.Initialize(context);
                fishingKey.Toggle(false);
            }
        }

        private void SharkCought()
        {
            SetFishes(_fishEntities);
        }

        public void SetFishes(IFishingEntity[] fishEntities)
        {
            var newFishEntities = new List<IFishingEntity>();
            // When the current level records a caught shark, every SharkEntity is dropped. For
            // example, three entities with one shark leave two. Otherwise the given array is
            // stored as is.
            if (SaveManager.I.CurrentLevel.SharkCought)
            {
                foreach (var fishEntity in fishEntities)
                {
                    newFishEntities.AddIf(fishEntity, entity => entity is not SharkEntity);
                }

                _fishEntities = newFishEntities.ToArray();
            }
            else
            {
                _fishEntities = fishEntities;
            }
        }

        private void GamePaused()
        {
            // Subscribed in Open and removed in Close, so pausing while the screen is open gives
            // the player physics and controls back.
            Player.TogglePhysics(true, false);
            Player.Controls.Enable();
        }

        public override void Open(bool animate = true)
        {
            Player.User.TryGetTarget(out _);

            EventManager.Events.OnGamePaused.AddListener(GamePaused);

            Setup();
            base.Open(animate);
        }

        private void Setup()
        {
            feedback.Hide();
            infoPopUp.Hide();

            ResetArrowColor();

            Player.User.TryGetTarget(out var user);

            // Actions
            this.arrowText.text = InputSpriteHandler.GetSpriteString(user, "UIFishing", default) ?? "";

            // The exit label gets the UIFishMenu input sprite plus a space as its prefix. Setting
            // the same term again makes the Localize component redraw with that prefix.
            exitText.TermPrefix = InputSpriteHandler.GetSpriteString(user, "UIFishMenu", default) + " ";
            exitText.SetTerm(exitText.Term);

            Player.PlayerCanvas.HidableContent.Hide(false);

            ResetValues();

            foreach (var fishingKey in fishingKeys)
            {
                fishingKey.Toggle(false);
            }
        }

        private void ResetArrowColor()
        {
            var color = arrowKey.color;
            color.a     = 0f;
            arrowKey.color = color;
        }

        public override void Close(bool animate = true)
        {
            if (_minigameProcess != null)
            {
                _processManager.Kill(_minigameProcess);
            }

            foreach (var fishingKey in fishingKeys)
            {
                fishingKey.DisableAnimations();
                fishingKey.Toggle(false);
            }
            
            // The skin is checked before use here. When it is present, its attackable colliders
            // are re-enabled and the fishing animation is cancelled.
            PawnSkin pawnSkin = Player.Skin;
            if (pawnSkin)
            {
                pawnSkin.ToggleAttackableColliders(true);
                pawnSkin.Animator.SetTrigger(AnimHash.CancelFishing);
            }
            
            
            foreach (var action in _inputActions)
            {
                Player.Controls.RemoveListener(action, OnInput);
            }

            Player.User.TryGetTarget(out var user);
            // Returns to the "Player" action map, undoing StartMiniGame's switch to "Fishing".
            user.SetActionMap("Player");
            Player.Controls.Enable();

            Player.TogglePhysics(true, false);
            Player.CameraController.SetCamera(PlayerCameraType.FreeLook);
            Player.PlayerCanvas.HidableContent.Show(true);
            
            EventManager.Events.OnGamePaused.RemoveListener(GamePaused);
            base.Close(animate);
        }

        private void PairingScreenOpened()
        {
            _fillTween.Kill();
            _processManager.Kill(_minigameProcess);
            _processManager.Kill(_infoDelayProcess);
            DisableKeys();
            infoPopUp.Hide();
            Close(true);
        }

        public void StartMiniGame()
        {
            ResetArrowColor();

            Player.User.TryGetTarget(out var user);
            user.SetActionMap("Fishing");
            Player.Controls.Enable();

            gameLayoutAnimator.SetTrigger(AnimHash.Show);
            feedback.Hide();
            
            foreach (var action in _inputActions)
            {
                Player.Controls.AddListener(action, OnInput);
            }

            // Cancel goes to Exit, which plays the layout's hide animation before it closes the
            // screen.
            Player.Controls.AddListener("Cancel", Exit);

            // The new run starts with no keys queued for judging.
            _activeFishingKeys.Clear();

            // Sound
            Sound.PlaySound(startGame);


            // The fish is picked before ResetValues, so the score text already shows the new win
            // amount, for example "0/50".
            _fishingEntity = GetRandomFish();
            ResetValues();
            foreach (var fishingKey in fishingKeys)
            {
                // Every pooled key gets this fish's speed, not only the ones that will spawn.
                fishingKey.SetData(_fishingEntity.KeySpeed);
            }

            _processManager.Run(_minigameProcess, CreateMinigame());
        }

        /// <summary>
        /// ShrinkStep uses the shrinking delay. RandomShrinkStep draws between the fish's minimum
        /// and the current delay, so only its upper bound shrinks. RandomDelay ignores the
        /// shrinking delay entirely. For example, with KeyDelay 0.5 to 2 and a step of 0.25, two
        /// collects leave _keyDelay at 1.5, and RandomShrinkStep then draws from 0.5 to 1.5.
        /// </summary>
        private float KeyDelay()
        {
            return _fishingEntity.DelayType switch
            {
                DelayType.ShrinkStep       => _keyDelay,
                DelayType.RandomShrinkStep => Random.Range(_fishingEntity.KeyDelay.min, _keyDelay),
                DelayType.RandomDelay      => _fishingEntity.KeyDelay.GetRandom(),
                _                          => _keyDelay
            };
        }

        private void SetArrowSprite()
        {
            if(_activeFishingKeys.Count <= 0) return;

            var color = arrowKey.color;
            // Shows the hint arrow at low alpha with the front key's sprite; ResetArrowColor hides
            // it again by setting alpha to zero.
            color.a     = 0.2f;
            arrowKey.color = color;

            arrowKey.sprite = _activeFishingKeys[0].GetSprite();
        }

        /// <summary>
        /// Weighted pick: a value in [0, total] is reduced by each weight in turn, and the first
        /// entry that takes it to zero or below wins. With weights 1 and 3, a value of 2.5 becomes
        /// 1.5 and then -1.5, so the second entry is picked. A value of 0 picks the first entry.
        /// </summary>
        private IFishingEntity GetRandomFish()
        {
            float totalWeight = 0.0f;

            foreach (var fishing in _fishEntities)
            {
                totalWeight += fishing.RandomizerWeight;
            }

            float randomValue = Random.Range(0.0f, totalWeight);

            foreach (var fishing in _fishEntities)
            {
                randomValue -= fishing.RandomizerWeight;

                if (randomValue <= 0.0f)
                {
                    // The pick also sets the run's starting delay, the fish weight reported on a
                    // catch and the win amount.
                    _keyDelay    = fishing.KeyDelay.max;
                    _fishWeight  = fishing.GetWeight();
                    _winAmount = fishing.WinAmount;
                    return fishing;
                }
            }

            // Reached only if rounding leaves a positive remainder. _fishEntities must hold at
            // least one entry, since this reads index 0.
            _keyDelay    = _fishEntities[0].KeyDelay.max;
            _fishWeight  = _fishEntities[0].GetWeight();
            _winAmount = _fishEntities[0].WinAmount;
            return _fishEntities[0];
        }

        private void Exit(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Performed)
            {
                return;
            }

            // Input listeners come off first, so no key can be scored while the exit animation
            // runs. Spawning then stops and the keys are disabled.
            foreach (var action in _inputActions)
            {
                Player.Controls.RemoveListener(action, OnInput);
            }

            Player.Controls.RemoveListener("Cancel", Exit);


            // Tweens
            _fillTween.Kill();


            // processes
            _processManager.Kill(_minigameProcess);
            _processManager.Kill(_infoDelayProcess);

            // Keys
            DisableKeys();

            _processManager.Run(_keyExitProcess, CreateKeyExitProcess());
        }

        /// <summary>
        /// Returns the first key whose Active is false. If all keys are busy, it logs an error and
        /// hands back the first key again.
        /// </summary>
        private FishingKey GetInactiveKey()
        {
            foreach (var fishingKey in fishingKeys)
            {
                if (!fishingKey.Active)
                {
                    return fishingKey;
                }
            }

            Debug.LogError("Need bigger fishing key pool!");
            return fishingKeys[0];
        }

        #region Input Functions 

        private void OnInput(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Performed)
            {
                return;
            }

            // Inputs with no queued key are ignored, so they never count as failures.
            if (_activeFishingKeys.Count <= 0) return;
            
            bool isCorrect   = _activeFishingKeys[0].CorrectInput(context.action.name);
            // Only the front key is judged, by its local distance from the origin.
            float distance = Vector3.Distance(_activeFishingKeys[0].LocalPosition, Vector3.zero);

            if (isCorrect)
            {
                if (distance <= perfectDistance)
                {
                    _activeFishingKeys[0].PerfectCollect();
                    PerfectCollect();
                    return;
                }

                if (distance <= goodDistance)
                {
                    _activeFishingKeys[0].GoodCollect();
                    BaseCollect();
                    return;
                }
            }

            // A correct input beyond goodDistance falls through to here and counts as a failure,
            // like a wrong direction. With the defaults, a correct input at 100 fails.
            if (distance <= badDistance)
            {
                _activeFishingKeys[0].BadCollect();

                OnFailedCollect();
            }
        }

        /// <summary>
        /// Shared by good and perfect collects: it clears the fail streak, animates the fill, drops
        /// the front key and refreshes the hint. It checks for a win before it shortens the delay.
        /// </summary>
        private void OnCollect()
        {
            OnCollectEvent.Invoke();
            _failCount = 0;
            FillAnimation();
            RemoveFirstKey();
            SetArrowSprite();
            CheckWinCondition();
            UpdateKeyDelay();
        }

        private void BaseCollect()
        {
            OnBaseCollect.Invoke();
            Player.Skin.Animator.SetTrigger(AnimHash.ReelFishGood);
            // The value is added before OnCollect, so the fill and the win check see the new
            // total.
            _collected += _fishingEntity.GoodValue;
            OnCollect();

            // Sound
            Sound.PlaySound(SoundManager.I.Outputs.UiEvents, keySounds[0]);
            ColorAnimation(goodColor);
        }

        private void PerfectCollect()
        {
            OnPerfectCollect.Invoke();
            _collected += _fishingEntity.PerfectValue;
            Player.Skin.Animator.SetTrigger(AnimHash.ReelFishPerfect);
            OnCollect();

            // Sound
            Sound.PlaySound(SoundManager.I.Outputs.UiEvents, perfect);
            Sound.PlaySound(SoundManager.I.Outputs.UiEvents, keySounds[0]);
            ColorAnimation(perfectColor);
        }

        private void OnFailedCollect()
        {
            OnBadCollect.Invoke();
            UpdateKeyDelay();

            // Sound
            Sound.PlaySound(SoundManager.I.Outputs.UiEvents, keySounds[1]);
            Player.Skin.Animator.SetTrigger(AnimHash.ReelFishBad);
            
            _failCount++;
            
            // The total never drops below zero. For example, 5 collected with a FailValue of -10
            // gives 0.
            _collected = Mathf.Max(_collected + _fishingEntity.FailValue, 0);
            FillAnimation();
            RemoveFirstKey();
            SetArrowSprite();
            CheckWinCondition();

            ColorAnimation(badColor);
        }

        #endregion

        private void RemoveFirstKey()
        {
            _activeFishingKeys.RemoveAt(0);
        }

        private void UpdateKeyDelay()
        {
            _keyDelay = Mathf.Clamp(_keyDelay - _fishingEntity.KeyDelayStep, _fishingEntity.KeyDelay.min,
                                    _fishingEntity.KeyDelay.max);
        }

        private void CheckWinCondition()
        {
            if (_collected >= _winAmount)
            {
                OnMinigameWin();
            }
            else if (_failCount >= failRepetition)
            {
                OnMinigameLose();
            }
        }

        private void ResetValues()
        {
            _collected = 0;
            _failCount = 0;
            fillPercentage.fillAmount = 0;
            SetScoreText();
        }

        private void SetScoreText() => scoreText.text = $"{_collected}/{_winAmount}";

        private void OnMinigameWin()
        {
            PostGameSetup(true);

            // sound
            Sound.PlaySound(fishCeremony);

            OnMinigameWinEvent?.Invoke(_fishingEntity);
        }

        private void OnMinigameLose()
        {
            // A loss zeroes the score and animates the bar back to empty before the post-game
            // sequence.
            _collected = 0;
            FillAnimation();

            PostGameSetup(false);

            OnMinigameFailEvent?.Invoke();
        }

        private void ShowNextPopUp(bool win)
        {
            if (win)
            {
                // The weight comes from the fish picked at the start of the run, so the pop-up and
                // Claim report the same number.
                int weight = _fishWeight;
                catchPopUp.Appear(weight, _fishingEntity);
                _fishingEntity.Claim(weight);
            }
            else
            {
                // After a loss, the info pop-up opens one frame later through InfoDelay.
                _processManager.Run(_infoDelayProcess,InfoDelay());
            }
        }

        private void PostGameSetup(bool win)
        {
            ResetArrowColor();

            foreach (var action in _inputActions)
            {
                Player.Controls.RemoveListener(action, OnInput);
            }

            Player.Controls.RemoveListener("Cancel", Exit);

            // Animator triggers stay set until they are consumed, so pending reel triggers are
            // cleared before the catch result trigger is set.
            Player.Skin.Animator.ResetTrigger(AnimHash.ReelFishBad);
            Player.Skin.Animator.ResetTrigger(AnimHash.ReelFishGood);
            Player.Skin.Animator.ResetTrigger(AnimHash.ReelFishPerfect);
            Player.Skin.Animator.SetTrigger(win ? AnimHash.GoodCatch : AnimHash.BadCatch);
            _processManager.Kill(_minigameProcess);

            // Keys still in flight play their hide animation rather than being switched off at
            // once.
            foreach (var fishingKey in _activeFishingKeys)
            {
                fishingKey.HideAnimation();
            }

            _processManager.Run(_postGameProcess, CreatePostGameProcess(win));
        }

        private void DisableKeys()
        {
            foreach (var fishingKey in fishingKeys)
            {
                fishingKey.DisableAnimations();
                fishingKey.Toggle(false);
            }
        }

        private IEnumerator InfoDelay()
        {
            yield return null;
            ShowInfo();
        }

        private void ShowInfo()
        {
            _fillTween.Kill();
            infoPopUp.Show();
        }

        /// <summary>
        /// Only sets the start-fishing trigger and raises OnRestartMinigame; this method does not
        /// call StartMiniGame itself.
        /// </summary>
        private void RestartMinigame()
        {
            Player.Skin.Animator.SetTrigger(AnimHash.StartFishing);
            OnRestartMinigame.Invoke();
        }

        private void CancelMinigame()
        {
            Close(true);
        }

        private void FillAnimation()
        {
            _fillTween.Kill();
            // The cast keeps the division fractional: 30 of 100 fills to 0.3 over half a second.
            // OnKill clears the field once the tween is killed.
            _fillTween = fillPercentage.DOFillAmount((float)_collected / _winAmount, 0.5f)
                                       .OnKill(() => { _fillTween = null; });

            SetScoreText();
        }

        private void ColorAnimation(Color color)
        {
            _colorTween.Kill();
            // Each call kills the previous colour tween, so the bar tweens only towards the latest
            // result colour.
            _colorTween = fillPercentage.DOColor(color, 0.5f).OnKill(() => { _colorTween = null; });
        }

        private void CheckWeight()
        {
            Debug.LogError(GetRandomFish().Title);
        }

        private IEnumerator CreateMinigame()
        {
            // After a random start delay, the loop spawns waves until the process is killed. Each
            // wave starts a random KeyAmount of keys, individualKeyDelay apart, and then waits
            // KeyDelay().
            yield return new WaitForSeconds(fishingMinigameDelay.GetRandom());
            while (true)
            {
                RangeI amountRange = _fishingEntity.KeyAmount;
                int    arrowCount  = amountRange.GetRandom();

                for (int i = 0; i < arrowCount; i++)
                {
                    FishingKey fishingKey = GetInactiveKey();
                    fishingKey.StartMoving();

                    _activeFishingKeys.Add(fishingKey);
                    // The hint arrow is refreshed after each key is queued and always shows the
                    // front key.
                    SetArrowSprite();

                    yield return new WaitForSeconds(individualKeyDelay);
                }

                yield return new WaitForSeconds(KeyDelay());
            }
        }

        private IEnumerator CreateKeyExitProcess()
        {
            gameLayoutAnimator.SetTrigger(AnimHash.Hide);
            // The hide animation gets exitAnimationDelay to play before Close tears the screen
            // down.
            yield return new WaitForSeconds(exitAnimationDelay);
            Close(true);
        }

        private IEnumerator CreatePostGameProcess(bool win)
        {
            // The post-game sequence waits half a second, hides the layout, waits one more second
            // and then shows the pop-up for the result.
            yield return new WaitForSeconds(0.5f);
            gameLayoutAnimator.SetTrigger(AnimHash.Hide);
            yield return new WaitForSeconds(1f);
            ShowNextPopUp(win);
        }
    }
}
