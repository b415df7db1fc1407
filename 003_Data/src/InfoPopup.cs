/*
 * Shows a short text popup either in screen UI or in world space. Show positions and scales the
 * rect, optionally reparents it, resets the text and activates the object. It then builds a set of
 * transition enumerators that fit the animation type and hands them to the ProcessManager as one
 * process. Initialize runs lazily on the first Show, and OnDisable kills the running process. When
 * Show is given a player, LateUpdate turns the popup to match that player's camera rotation each
 * frame.
 */
using DG.Tweening;
using Rennotra.ProcessManagement;
using TMPro;
using UnityEngine;

public class InfoPopup : MonoBehaviour
{
    [Space]
    [SerializeField] private Canvas canvas;
    [SerializeField] private RectTransform rect;
    
    [Space]
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private AnimationType animationType;

    public RectTransform Rect => rect;

    private CurveData _curves;

    private bool _initialized;
    
    private Player _player;
    private ProcessManager _processManager;
    /// <summary>
    /// Each Show runs under this single handle, and OnDisable kills the process by the same handle.
    /// </summary>
    private readonly ProcessHandle _showProcess = new ProcessHandle("InfoPopup/Show");
    public enum AnimationType
    {
        World,
        UI,
    }

    public void Initialize()
    {               
        _processManager = AssetManager.I.ProcessManager;
        _curves = AssetManager.I.Curves;
        Clear();

        _initialized = true;
    }

    private void OnDisable()
    {
        // Skips the kill when Initialize has never run.
        if(_processManager == null)
            return;
        
        _processManager.Kill(_showProcess);
    }

    public void Show()
    {
        // Reuses the current transform with no parent and no player, so _player becomes null and
        // LateUpdate stops rotating the popup.
        Show(rect.position, rect.rotation, rect.localScale, null);
    }

    //SETS INFO POPUP POSITION AND SCALE
    public void Show(Vector3 position, Quaternion rotation, Vector3 localScale, Transform parent, 
        Player player = null, AnimationCurve alphaCurve = null, AnimationCurve positionCurve = null, System.Action callback = null, string text = "", bool scaleAfterParent = true)
    {
        if (_initialized == false) 
            Initialize();
        
        if (player)
        {
            player.PlayerCanvas.LogInfoPopup();
            canvas.worldCamera = player.CameraController.Camera;
        }

        _player = player;
        
        // The order matters. Unity's SetParent keeps world scale by default, so a localScale set
        // before reparenting is recalculated relative to the new parent, while one set afterwards
        // is taken as local to that parent.
        if(scaleAfterParent == false)
        {
            rect.localScale = localScale;
        }       

        if (parent)
        {
            transform.SetParent(parent);
        }

        if (scaleAfterParent)
        {
            rect.localScale = localScale;
        }

        rect.rotation = rotation;
        rect.position = position;

        // An empty or null text keeps the previous title.
        if(string.IsNullOrEmpty(text) == false)
            titleText.text = text;
        

        // Clear sets the text to alpha 0 and unit scale so the transitions start from an invisible
        // state.
        Clear();
        
        gameObject.SetActive(true);
        
        System.Collections.IEnumerator[] transition;
        
        if (animationType == AnimationType.UI)
        {
            transition = new[] {
                new TransitionTextAlpha(titleText, alphaCurve ?? _curves.UIPopupTextAlpha, 
                        type : CustomTransition.Type.Linear).GetTransition(true),
                    new TransitionAnchoredPosition(titleText.rectTransform, CustomTransition.Axis.Y, positionCurve ?? _curves.UIPopupTextPosition)
                        .GetTransition(true),
            };
        }
        else
        {
            // Alternates sides by the player's popup index: an even index drifts left by up to 1
            // unit and an odd index drifts right by up to 1 unit, so consecutive popups spread
            // apart.
            var xOffset = _player.PlayerCanvas.InfoPopupIndex % 2 == 0 ? Random.Range(-1f, 0f) : Random.Range(0f, 1f);
            var yOffset = Random.Range(0.1f, 0.5f);
            
            transition = new[] {
            new TransitionTextAlpha(titleText, alphaCurve ?? _curves.PopupTextAlpha).GetTransition(),
                new TransitionLocalScale(titleText.transform, _curves.PopupTextPosition).GetTransition(),
                new TransitionLocalScale(transform, 0.22f, new Vector3(0.35f, 0.35f, 0.35f), rect.localScale, Curves.smooth).GetTransition(),
                new TransitionLocalPosition(transform, 
                    1.35f, 
                    rect.localPosition,
                    new Vector3(rect.localPosition.x + xOffset, 
                        rect.localPosition.y + yOffset, 
                        rect.localPosition.z),
                    positionCurve ?? _curves.PopupLocalPosition).GetTransition(),
            };
        }
        
        // The caller's callback is passed as the process's completion action.
        _processManager.Run(_showProcess, transition , onComplete: callback);
    }
    
    public void Show(string text, System.Action callback = null)
    {
        Show(rect.position, rect.rotation, rect.localScale, null, callback : callback, text : text);
    }

    private void LateUpdate()
    {
        if (_player == null) 
            return;
        
        // Keeps the popup facing the same way as the player's camera.
        transform.rotation = _player.CameraController.Rotation;
    }

    public void Clear()
    {
        titleText.transform.localScale = Vector3.one;
        // Only the alpha is zeroed, and the text's color is kept for the fade-in.
        titleText.color = titleText.color.SetA(0);
    }
}
