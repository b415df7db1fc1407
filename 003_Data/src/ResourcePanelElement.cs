/*
 * One counter in the resource panel: an icon, a formatted amount that pops when it changes, and a
 * slot index that the panel assigns and then moves the counter to with short tweens.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResourcePanelElement : MonoBehaviour
{
    [SerializeField] private Image _resourceIcon;
    [SerializeField] private TextMeshProUGUI _resourceText;

    [SerializeField] private RectTransform _rectTransform;
    public RectTransform RectTransform => _rectTransform;

    private Coroutine[] _scaleCoroutines;
    private Coroutine[] _movementCoroutines;

    /// <summary>
    /// Set to -1 so the first SetAmount, even with 0, updates the text and pops.
    /// </summary>
    private int _amount = -1;
    public ResourceType ResourceType { get; private set; }
    public int PivotIndex { get; private set; }

    /// <summary>
    /// Stores the starting slot and stays inactive until Setup assigns a type.
    /// </summary>
    public void Initialize(int pivotIndex)
    {
        PivotIndex = pivotIndex;
        gameObject.SetActive(false);
    }

    public void Setup(ResourceType resourceType, int amount)
    {
        ResourceType = resourceType;
        SetAmount(amount);

        gameObject.SetActive(true);
    }

    public void SetSprite(Sprite sprite)
    {
        _resourceIcon.sprite = sprite;
    }

    /// <summary>
    /// Resets to None and 0; there is no pop if the amount was already 0.
    /// </summary>
    public void Clear()
    {
        ResourceType = ResourceType.None;
        SetAmount(0);
    }

    public void SetAmount(int amount)
    {
        if(_amount == amount)
        {
            return;
        }
       
        _amount = amount;
        _resourceText.text = MathExt.GetNumberWithSuffix(_amount);
        Pop();
    }

    public void SetPivotIndex(int pivotIndex)
    {
        PivotIndex = pivotIndex;
    }

    public void Pop()
    {
        TransitionLocalScale tr = new TransitionLocalScale(_rectTransform, AssetManager.I.Curves.ResourcePop);
        CustomAnimator.Play(LevelManager.I, tr, ref _scaleCoroutines, true);
    }

    /// <summary>
    /// Animated moves take 0.1 s from the current position. A snap first stops the running move so
    /// it can't keep overriding the new position.
    /// </summary>
    public void Move(Vector2 position, bool animate = true)
    {
        if (animate)
        {
            TransitionAnchoredPosition tr = new(_rectTransform, 0.1f, _rectTransform.anchoredPosition, position, Curves.smooth);
            CustomAnimator.Play(LevelManager.I, tr, ref _movementCoroutines, true);
        }
        else
        {
            CustomAnimator.Stop(LevelManager.I, ref _movementCoroutines);
            _rectTransform.anchoredPosition = position;
        }
    }
}
