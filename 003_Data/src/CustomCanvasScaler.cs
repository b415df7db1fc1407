/*
 * Switches a CanvasScaler's reference resolution and width/height match whenever the portrait or
 * landscape orientation event fires. Initialize stores the scaler and subscribes; OnDestroy
 * unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomCanvasScaler : MonoBehaviour
{
  [SerializeField] private CanvasScaler _canvasScaler;

  public void Initialize(CanvasScaler canvasScaler)
  {
    _canvasScaler = canvasScaler;

    EventManager.UI.OnOrientationChangedToPortrait.AddListener(SetPortrait);
    EventManager.UI.OnOrientationChangedToLandscape.AddListener(SetLandscape);
  }

  private void OnDestroy()
  {
    EventManager.UI.OnOrientationChangedToPortrait.RemoveListener(SetPortrait);
    EventManager.UI.OnOrientationChangedToLandscape.RemoveListener(SetLandscape);
  }

  private void SetPortrait()
  {
    _canvasScaler.referenceResolution = ScreenOrientations.PortraitSize;
    // Match 1 scales by height in portrait; landscape uses 0 to scale by width.
    _canvasScaler.matchWidthOrHeight = 1;
  }

  private void SetLandscape()
  {
    _canvasScaler.referenceResolution = ScreenOrientations.LandscapeSize;
    _canvasScaler.matchWidthOrHeight = 0;
  }
}
