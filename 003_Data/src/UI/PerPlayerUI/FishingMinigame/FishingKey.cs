/*
 * Drives one arrow prompt in the fishing minigame. Initialize stores the path and the fail
 * callback, and SetData turns a speed into a travel time. Each StartMoving then picks one of four
 * input names, shows its arrow sprites and tweens the key from the start position to the end
 * position. If that tween finishes before a collect, the key turns the bad color, slides further
 * right and calls the fail callback. Otherwise the caller checks CorrectInput and reports the hit
 * through PerfectCollect, GoodCollect or BadCollect, with the current input name and the single
 * move tween shared across these calls.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UI.PerPlayerUI.FishingMinigame;
using UnityEngine;
using UnityEngine.UI;

namespace UI.PerPlayerUI.FishingMinigame
{
    public class FishingKey : MonoBehaviour
    {
        [SerializeField] private Image keyIcon;
        [SerializeField] private Image glow;
        
        [Header("Data")]
        [SerializeField] private List<ArrowSprite> arrowSprites;
        
        [Header("Colors")]
        [SerializeField] private Color perfectColor;
        [SerializeField] private Color goodColor;
        [SerializeField] private Color badColor;

        [Header("Animations")]
        [SerializeField] private DOTweenAnimation scalePopAnimation;
        [SerializeField] private DOTweenAnimation scaleInAnimation;
        [SerializeField] private DOTweenAnimation[] fadeAnimations;

        [SerializeField] private AnimationCurve baseMovementCurve;
        [SerializeField] private AnimationCurve failMovementCurve;
        [SerializeField] private float additionalFailMovement = 100;
        [SerializeField] private float failMovementDuration = 0.5f;

        private bool _active;
        private Tween _moveTween;
        private Action _onCollectFail;

        private string _inputKey;
        private float _keyMoveDuration;

        private Vector3 _startPosition;
        private Vector3 _endPosition;
        /// <summary>
        /// Each name here must also be the Key of an entry in arrowSprites, because the chosen name
        /// is looked up in _arrowSpriteDictionary and a missing one throws KeyNotFoundException.
        /// </summary>
        private readonly List<string> inputActions = new()
        {
            "UIDown",
            "UIUp",
            "UILeft",
            "UIRight"
        };

        private readonly Dictionary<string, ArrowSprite> _arrowSpriteDictionary = new ();
        
        public bool Active => _active;
        public Vector3 LocalPosition => transform.localPosition;

        private void OnDestroy()
        {
            DisableAnimations();
        }

        /// <summary>
        /// Toggle(false) ends up here, so hiding a key also stops every tween it owns.
        /// </summary>
        private void OnDisable()
        {
            DisableAnimations();
        }

        /// <summary>
        /// Call this once before SetData and StartMoving; Dictionary.Add throws ArgumentException
        /// on a repeated key, so a second call, or two arrowSprites sharing a key, fails.
        /// </summary>
        public void Initialize(InitializeContext initializeContext)
        {
            _onCollectFail = initializeContext.OnCollectFail;
            _startPosition = initializeContext.StartPosition;
            _endPosition = initializeContext.EndPosition;
            
            foreach (var arrowSprite in arrowSprites)
            {
                _arrowSpriteDictionary.Add(arrowSprite.Key, arrowSprite);
            }
        }

        /// <summary>
        /// Travel time is distance divided by speed: with start (0,0,0), end (-100,0,0) and a speed
        /// of 200, it is 100 / 200 = 0.5 seconds. A speed of zero gives an infinite or NaN
        /// duration.
        /// </summary>
        public void SetData(float speed)
        {
            _keyMoveDuration = Vector3.Distance(_startPosition, _endPosition) / speed;

        }

        public void Toggle(bool toggle)
        {
            _active = toggle;
            gameObject.SetActive(toggle);
        }

        public void DisableAnimations()
        {
            scalePopAnimation.DOKill();
            foreach (var fadeAnimation in fadeAnimations)
            {
                fadeAnimation.DOKill();
            }
            scaleInAnimation.DOKill();
            _moveTween.Kill();
        }

        /// <summary>
        /// Scale starts at zero so scaleInAnimation can grow the key into view, and the DOTween
        /// animations are recreated on every run so they start from this reset state.
        /// </summary>
        public void StartMoving()
        {
            transform.localScale = Vector3.zero;
            transform.localPosition = _startPosition;

            glow.enabled = false;
            
            foreach (var fadeAnimation in fadeAnimations)
            {
                fadeAnimation.CreateTween(true);
            }
            
            scalePopAnimation.CreateTween(true);
            scaleInAnimation.CreateTween(true);

            _inputKey = inputActions.GetRandomElement();
            
            SetDefaultVisual();

            Toggle(true);
            scaleInAnimation.DOPlay();
            
            // Reaching the end without a collect counts as a miss. OnKill clears the field so
            // later Kill calls find no finished tween.
            _moveTween = transform.DOLocalMove(_endPosition, _keyMoveDuration)
                .SetEase(baseMovementCurve)
                .OnComplete(() =>
                {
                    OnFailedToCollect();
                })
                .OnKill(() =>
                {
                    _moveTween = null;
                });

            // Linking ties the tween to this GameObject, so destroying the object also kills the
            // tween.
            _moveTween.SetLink(this.gameObject);
        }

        private void SetDefaultVisual()
        {
            glow.color = Color.white;
            glow.sprite = _arrowSpriteDictionary[_inputKey].GlowSprite;
            
            keyIcon.color = Color.white;
            keyIcon.sprite = _arrowSpriteDictionary[_inputKey].BaseIcon;
        }

        /// <summary>
        /// HideAnimation kills the finished move tween before the new one is stored in _moveTween.
        /// With end (-100,0,0) and additionalFailMovement 100, the key slides to (0,0,0) over
        /// failMovementDuration. The callback runs last, and it throws NullReferenceException if
        /// the context left OnCollectFail null.
        /// </summary>
        private void OnFailedToCollect()
        {
            glow.enabled = true;
            glow.color = badColor;

            HideAnimation();

            _moveTween = transform.DOLocalMove(_endPosition + Vector3.right * additionalFailMovement, failMovementDuration)
                .SetEase(failMovementCurve)
                .OnKill(() =>
                {
                    _moveTween = null;
                });
            
            _moveTween.SetLink(this.gameObject);
            
            _onCollectFail();
        }
        private void CollectAnimation()
        {
            HideAnimation();
            scalePopAnimation.DOPlay();
        }

        /// <summary>
        /// Uses an exact, case-sensitive comparison with the name drawn in StartMoving.
        /// </summary>
        public bool CorrectInput(string inputKey) => inputKey == _inputKey;

        public void PerfectCollect()
        {
            IconChange();
            
            glow.color = perfectColor;
            CollectAnimation();
        }

        public void GoodCollect()
        {
            IconChange();
            
            glow.color = goodColor;
            CollectAnimation();
        }

        /// <summary>
        /// Unlike perfect and good hits, a bad hit only fades out and plays no scale pop.
        /// </summary>
        public void BadCollect()
        {
            IconChange();
            
            glow.color = badColor;
            HideAnimation();
        }

        private void IconChange()
        {
            glow.enabled = true;
            keyIcon.sprite = _arrowSpriteDictionary[_inputKey].PressedIcon;
        }

        /// <summary>
        /// Stops the key where it is, cancels the scale-in, then plays every fade animation.
        /// </summary>
        public void HideAnimation()
        {
            _moveTween.Kill();
            scaleInAnimation.DOKill();
            foreach (var fadeAnimation in fadeAnimations)
            {
                fadeAnimation.DOPlay();
            }
        }

        /// <summary>
        /// Only valid after StartMoving has chosen an input.
        /// </summary>
        public Sprite GetSprite() => _arrowSpriteDictionary[_inputKey].PressedIcon;
    }

    public class InitializeContext
    {
        public Vector3 StartPosition = new (0, 0, 0);
        public Vector3 EndPosition = new (-100, 0, 0);
        public Action OnCollectFail;
    }
    
    /// <summary>
    /// Key ties these sprites to one of the input names in FishingKey.
    /// </summary>
    [Serializable]
    public class ArrowSprite
    {
        [SerializeField] private string key;
        [SerializeField] private Sprite baseIcon;
        [SerializeField] private Sprite pressedIcon;
        [SerializeField] private Sprite glowSprite;
        
        public string Key => key;
        public Sprite BaseIcon => baseIcon;
        public Sprite PressedIcon => pressedIcon;
        public Sprite GlowSprite => glowSprite;
    }
}
