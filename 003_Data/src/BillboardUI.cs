/*
 * A world-space panel bound to one player. It turns to match that player's camera rotation each
 * late update, scales in and out with tweens, and asks its controller to release it when the
 * player takes hold of a movable object. Initialize runs on every spawn from the pool and Setup
 * then binds the player and shows the panel, so both methods guard against state left over from a
 * previous use.
 */
using DG.Tweening;
using Rennotra.ProcessManagement;
using UnityEngine;

public class BillboardUI : LevelElement, ILateUpdate
{
    [Space, SerializeField] protected Canvas canvas;
    private const float ToggleDuration = 0.25f;

    public Player Player { get; protected set; }
    protected PlayerCameraController _playerCameraController;
    private BillboardController _billboardController;
    protected Transform _cachedTransform;
    protected Tween _animationTween;
    private Vector3 _defaultScale;
    private bool _hiding;

    protected virtual void OnDestroy()
    {
        _animationTween?.Kill();
        if (!Initialized || Player == null) return;
        Player.OnMovableObjectChange -= OnPlayerMovableObjectChanged;
    }

    public virtual void Initialize(Level level, BillboardController billboardController, System.Action onInitialized = null)
    {
        base.Initialize(level, onInitialized);
        _billboardController = billboardController;
        canvas.enabled = false;

        // Only the first Initialize captures the prefab scale and collapses it to zero. A pooled
        // instance reused later may be at zero scale, and that value must not become the default.
        if (!_cachedTransform)
        {
            _cachedTransform = transform;
            _defaultScale = _cachedTransform.localScale;
            _cachedTransform.localScale = Vector3.zero;
        }
    }

    public virtual void Setup(Player player)
    {
        // Drops the subscription to the player from a previous use of this pooled instance.
        if (Player != null) Player.OnMovableObjectChange -= OnPlayerMovableObjectChanged;
        Player = player;
        _playerCameraController = player.CameraController;
        canvas.worldCamera = _playerCameraController.Camera;
        // Moves the whole panel hierarchy onto the layer of that player's camera object.
        Misc.LayerChanger.ChangeLayerRecursively(_cachedTransform, _playerCameraController.gameObject.layer);
        Show();
        player.OnMovableObjectChange += OnPlayerMovableObjectChanged;
    }

    public virtual void OnLateUpdate(float deltaTime, bool force)
    {
        if (_playerCameraController)
            _cachedTransform.rotation = _playerCameraController.Rotation;
    }

    protected virtual void Show(bool animate = true)
    {
        // An already visible panel is left alone. This also ignores Show during a hide, because
        // the canvas stays enabled until the scale-out ends.
        if (canvas.enabled) return;
        canvas.enabled = true;
        _animationTween?.Kill();

        if (!animate)
        {
            _cachedTransform.localScale = _defaultScale;
            return;
        }

        // OutBack overshoots slightly past the default scale before it settles.
        _animationTween = _cachedTransform.DOScale(_defaultScale, ToggleDuration)
            .SetEase(Ease.OutBack)
            .OnKill(() => { _animationTween = null; });
    }

    /// <summary>
    /// Hide disables the canvas once the panel has scaled out, so a repeated call does nothing.
    /// </summary>
    public virtual void Hide(bool animate = true, System.Action onHidden = null)
    {
        if (!canvas.enabled || _hiding) return;
        _animationTween?.Kill();

        if (!animate)
        {
            _cachedTransform.localScale = Vector3.zero;
            canvas.enabled = false;
            onHidden?.Invoke();
            return;
        }

        _hiding = true;
        _animationTween = _cachedTransform.DOScale(Vector3.zero, ToggleDuration)
            .SetEase(Ease.InBack)
            .OnKill(() =>
            {
                canvas.enabled = false;
                _hiding = false;
                onHidden?.Invoke();
                _animationTween = null;
            });
    }

    protected virtual void OnPlayerMovableObjectChanged(MovableObject movableObject)
    {
        // Only acquiring an object releases the panel; a change to null is ignored.
        if (!movableObject) return;
        _billboardController.ReleaseBillboardEntity(Player);
    }
}
