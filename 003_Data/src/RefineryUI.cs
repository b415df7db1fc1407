/*
 * Refinery billboard showing the current product's icon, a progress bar, a queued product count,
 * an interaction prompt and a marker for the player using the refinery. Setup resets per-refinery
 * state for a pooled instance and forces the product display on. UpdateProducts loads the icon for
 * the saved tier through nested asynchronous loads and sets _spriteLoaded, which the overridden
 * Show waits for before running the base show. The animator's Active bool records whether the
 * count is on screen and chooses between the Activate, Pop and Deactivate triggers.
 */
using System;
using System.Collections;
using DG.Tweening;
using I2.Loc;
using InputManagement;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RefineryUI : BillboardUI
{
    [Space]
    [SerializeField]
    protected Animator animator;
    [SerializeField]
    protected Image productsIcon;
    [SerializeField]
    protected Image productsProgressBar;
    [SerializeField]
    protected TextMeshProUGUI productsText;
    [SerializeField]
    protected TextMeshProUGUI productsMaxReachedText;
    [SerializeField]
    private Transform interactionContent;
    [SerializeField]
    private Localize interactionText;
    [SerializeField]
    private Transform infoPopupPoint;
    
    [Space]
    [SerializeField]
    protected RectTransform interactingPlayerRectTransform;
    [SerializeField]
    protected Image interactingPlayerGraphics;
    [SerializeField]
    protected Image interactingPlayerKnobGraphics;
    
    [Space]
    [SerializeField]
    private Vector3 punchScale = new Vector3(0.2f, 0.2f, 0.2f);
    [SerializeField]
    private int vibrato = 10;
    [SerializeField]
    private float elasticity = 1;
    [SerializeField]
    private float duration = 0.25f;

    private Refinery _refinery;

    /// <summary>
    /// -1 means no tier shown yet, so the first UpdateProducts call is never skipped for a saved
    /// tier of zero or more.
    /// </summary>
    private int _currentTier = -1;

    private bool _productsEnabled;

    /// <summary>
    /// Offsets the interacting-player marker expands to; removing the player tweens both back to
    /// zero.
    /// </summary>
    private readonly Vector2 _offsetMin = new Vector2(-39, -20);
    private readonly Vector2 _offsetMax = new Vector2(39, 100);
    private Sequence _interactingPlayerSequence;

    private Coroutine[] _visibilityCoroutines;

    public Transform InfoPopupPoint => infoPopupPoint;
    
    private const float AnimationDuration = 0.25f;

    /// <summary>
    /// Set only by the product sprite callback and cleared by Setup; WaitForSpriteLoad polls it.
    /// </summary>
    private bool _spriteLoaded;
    private Coroutine _waitForSpriteLoad;
    
    /// <summary>
    /// Registers with the level only after Setup has given it a refinery and both this UI and the
    /// refinery are initialized.
    /// </summary>
    public override void OnEnable()
    {
        if (_refinery == null)
        {
            return;
        }

        if (!Initialized || !_refinery.Initialized)
        {
            return;
        }

        Level.AddLevelElement(this);
    }

    public override void OnDisable()
    {
        if (_waitForSpriteLoad != null)
        {
            StopCoroutine(_waitForSpriteLoad);
        }
        base.OnDisable();
    }

    /// <summary>
    /// State is reset before base.Setup so a pooled instance reused for another refinery starts
    /// with no tier, hidden controls, an empty bar and a sprite not yet loaded. Products are then
    /// forced on, which also reloads the icon because the tier was reset.
    /// </summary>
    public void Setup(Refinery refinery, Player player)
    {
        _spriteLoaded = false;
        
        _refinery = refinery;
        _currentTier = -1;
        _productsEnabled = false;

        interactionContent.localScale = Vector3.zero;
        
        SetProgress(0);
        
        base.Setup(player);
        
        ToggleProducts(true, true, true);
    }
    
    public void SetProgress(float progress)
    {
        // Progress of zero or below hides the bar instead of drawing an empty fill; 0.4 shows a 40
        // percent fill.
        if (progress > 0)
        {
            productsProgressBar.fillAmount = progress;
            productsProgressBar.enabled = true;
        }
        else
        {
            productsProgressBar.enabled = false;
        }
    }

    public void ToggleProducts(bool enable, bool update = true, bool force = false)
    {
        // Nothing changes while world UI is disabled for debugging, while the refinery is
        // inactive, or when the state already matches and force is not set.
        if (DebugPanel.worldUIDisabled || !_refinery.Active || (_productsEnabled == enable && !force))
        {
            return;
        }
        
        // An open collect pop-up turns products off even when enabling was asked for.
        if (GameUI.I.PopUpManager.PopUps.ContainsKey(PopUpType.CollectPopUp))
        {
            if (GameUI.I.PopUpManager.PopUps[PopUpType.CollectPopUp].Opened)
            {
                enable = false;
            }
        }
        
        _productsEnabled = enable;

        if (update && enable)
        {
            UpdateProducts();
        }

        // Count is the queued amount times the amount of the first current product; for example 3
        // queued at 5 each shows 15. It is recomputed whether enabling or disabling.
        SetAmount(_refinery.Core.AmountQueued * _refinery.Data.GetProductsCurrent()[0].amount);
    }
    
    public void SetAmount(int amount)
    {
        // For a positive amount the number shows only on resource-type refineries, rounded down,
        // and the animator pops if already active or activates otherwise; zero or less hides the
        // number and deactivates an active animator.
        if (amount > 0)
        {
            productsText.enabled = IsRefineryTypeResource();

            productsText.text = amount.FormatNumber(RoundingType.Down);

            // On an inactive refinery the text is still updated but the animator is left alone.
            if (!_refinery.Active)
            {
                return;
            }
            
            if (animator.GetBool(AnimHash.Active))
            {
                animator.SetTrigger(AnimHash.Pop);
            }
            else
            {
                animator.SetTrigger(AnimHash.Activate);
                animator.SetBool(AnimHash.Active, true);
            }
        }
        else
        {
            productsText.enabled = false;
            
            if (!_refinery.Active || !animator.GetBool(AnimHash.Active))
            {
                return;
            }
            
            animator.SetTrigger(AnimHash.Deactivate);
            animator.SetBool(AnimHash.Active, false);
        }
    }

    public void UpdateControlsText(Player player)
    {
        if (!player.User.TryGetTarget(out InputUser user))
        {
            return;
        }
        
        interactionText.TermPrefix = $"{InputSpriteHandler.GetSpriteString(user, "ButtonRight")} ";
        interactionText.OnLocalize(true);
    }

    public void ToggleControls(bool enable)
    {
        if (enable)
        {
            CustomAnimator.Play(this,
                new TransitionLocalScale(
                    interactionContent, AssetManager.I.Curves.ButtonShow), ref _visibilityCoroutines);
        }
        else
        {
            CustomAnimator.Play(this,
                new TransitionLocalScale(
                    interactionContent, AssetManager.I.Curves.ButtonHide), ref _visibilityCoroutines);
        }
    }

    public void UpdateProducts(bool animateIcon = false)
    {
        int tierCurrent = SaveManager.I.Game.GetRefineryTierSaveData(_refinery.Data.RefineryType).TierCurrent;

        // The icon is only reloaded when the saved tier differs from the last one shown.
        if (tierCurrent == _currentTier)
        {
            return;
        }
        
        _currentTier = tierCurrent;

        // The effective cap is the smaller of the refinery's max tier and the number of product
        // tiers; with max tier 5 and 3 product tiers the cap is 3, so tiers 3 and up show the
        // products at index 2.
        var maxTier = Mathf.Min(_refinery.MaxTier, _refinery.Data.RefineryTiers.ProductTiers.Length);
        var tierMaxReached = tierCurrent >= maxTier;
        // The max-reached label needs both the data's limit flag and a reached cap.
        productsMaxReachedText.enabled = _refinery.Data.LimitMaxProductsReached && tierMaxReached;

        ProductInfo[] products;

        if (tierMaxReached)
        {
            products = _refinery.Data.GetProducts(maxTier - 1);
        }
        else
        {
            products = _refinery.Data.GetProducts(_currentTier);
        }

        // With no products the tier is still recorded, but neither the icon nor _spriteLoaded is
        // touched.
        if (products.IsNullOrEmpty())
        {
            return;
        }
        
        ProductInfo productInfo = products[0];
        // Product data and then its sprite load asynchronously. Only the inner callback swaps the
        // icon and marks it loaded, which releases a waiting Show, and it adds a punch only when
        // animateIcon is set.
        AssetData.GetProductData(productInfo.productKey, AssetData.GetType(productInfo.productKey),
            productData =>
            {
                productData.GetSprite(sprite =>
                {
                    productsIcon.sprite = sprite;
                    _spriteLoaded = true;

                    if (animateIcon)
                    {
                        productsIcon.transform.DOPunchScale(punchScale, duration, vibrato, elasticity);
                    }
                });
            });
    }

    public void SetInteractingPlayer(Player player, bool animate = true)
    {
        if (!player.User.TryGetTarget(out InputUser user))
        {
            return;
        }

        Color color = AssetManager.I.Assets.GetPlayerColor(user.Index);
        
        
        // Any running marker sequence is killed first so two tweens never drive the same color and
        // offsets. With animate false the duration is zero and the values jump straight to their
        // targets.
        _interactingPlayerSequence?.Kill();
        _interactingPlayerSequence = DOTween.Sequence();
        
        float animationDuration = animate ? AnimationDuration : 0;
        
        _interactingPlayerSequence.Join(interactingPlayerGraphics.DOColor(color, animationDuration));
        _interactingPlayerSequence.Join(interactingPlayerKnobGraphics.DOColor(color, animationDuration));

        _interactingPlayerSequence.Join(DOTween.To(() => interactingPlayerRectTransform.offsetMax,
            x => interactingPlayerRectTransform.offsetMax = x,
                _offsetMax, animationDuration)
            .SetEase(Ease.OutBack));
        
        _interactingPlayerSequence.Join(DOTween.To(() => interactingPlayerRectTransform.offsetMin,
            x => interactingPlayerRectTransform.offsetMin = x,
                _offsetMin, animationDuration)
            .SetEase(Ease.OutBack));

        // Clears the field once killed so a later null-conditional Kill skips it.
        _interactingPlayerSequence.OnKill(() =>
        {
            _interactingPlayerSequence = null;
        });
    }

    /// <summary>
    /// Reverse of SetInteractingPlayer: white color and zero offsets, with InBack pulling back
    /// before shrinking.
    /// </summary>
    public void RemoveInteractingPlayer(bool animate = true)
    {
        Color color = Color.white;
        
        _interactingPlayerSequence?.Kill();
        _interactingPlayerSequence = DOTween.Sequence();

        float animationDuration = animate ? AnimationDuration : 0;
        
        _interactingPlayerSequence.Join(interactingPlayerGraphics.DOColor(color, animationDuration));
        _interactingPlayerSequence.Join(interactingPlayerKnobGraphics.DOColor(color, animationDuration));

        _interactingPlayerSequence.Join(DOTween.To(() => interactingPlayerRectTransform.offsetMax,
            x => interactingPlayerRectTransform.offsetMax = x,
                Vector2.zero, animationDuration)
            .SetEase(Ease.InBack));
        
        _interactingPlayerSequence.Join(DOTween.To(() => interactingPlayerRectTransform.offsetMin,
            x => interactingPlayerRectTransform.offsetMin = x,
                Vector2.zero, animationDuration)
            .SetEase(Ease.InBack));
    }

    protected override void Show(bool animate = true)
    {
        // Replaces any earlier wait so only one deferred show is pending; the animate flag is not
        // forwarded and base.Show uses its default.
        if (_waitForSpriteLoad != null)
        {
            StopCoroutine(_waitForSpriteLoad);
        }

        _waitForSpriteLoad = StartCoroutine(WaitForSpriteLoad());
    }

    public override void Hide(bool animate = true, Action onHidden = null)
    {
        // Cancels a pending deferred show so a hidden billboard does not reappear when the sprite
        // arrives.
        if (_waitForSpriteLoad != null)
        {
            StopCoroutine(_waitForSpriteLoad);
        }
        base.Hide(animate, onHidden);
    }

    private IEnumerator WaitForSpriteLoad()
    {
        // Checks once per frame until the product sprite is set, then shows.
        while (!_spriteLoaded)
        {
            yield return null;
        }
        
        base.Show();
        
        _waitForSpriteLoad = null;
    }

    private bool IsRefineryTypeResource()
    {
        // Only the types in the true group count as resources and display a number; every other
        // value, including ones not listed, returns false.
        switch (_refinery.Data.RefineryType)
        {
            case RefineryType.None:
            case RefineryType.Tailor:
            case RefineryType.UniverseBuck:
                return false;
            
            case RefineryType.Wood:
            case RefineryType.Rock:
            case RefineryType.Wool:
            case RefineryType.Azurite:
            case RefineryType.Amethyst:
            case RefineryType.Ruby:
            case RefineryType.Sulphur:
            case RefineryType.Uranium:
            case RefineryType.Diamond:
            case RefineryType.Marble:
            case RefineryType.HardPlank:
            case RefineryType.HardRock:
            case RefineryType.Milk:
            case RefineryType.Coin:
            case RefineryType.Cookie:
            case RefineryType.CopperIngot:
                return true;
            
            case RefineryType.Trader:
            case RefineryType.TraderWood:
            case RefineryType.TraderRock:
            case RefineryType.TraderAzurite:
            case RefineryType.TraderMeat:
            case RefineryType.TraderDiamond:
                return false;
            
            case RefineryType.Axe:
            case RefineryType.Pickaxe:
            case RefineryType.Sword:
                return false;
            
            case RefineryType.TailorChestplate:
            case RefineryType.TailorHelmet:
                return false;
            
            case RefineryType.Raft:
            case RefineryType.Ship:
                return false;
            
            default:
                return false;
        }
    }
}
