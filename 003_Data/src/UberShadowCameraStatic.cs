/*
 * Renders the light's shadow map only at intervals. The coroutine started in Start turns the
 * camera on, reapplies the fixed-volume settings and lets the camera draw until the end of that
 * frame. It then turns the camera off and waits renderInterval seconds. Unlike the adaptive
 * camera, it clears to black, uses the UberShadowCasterStatic replacement tag and keeps the fixed
 * volume.
 */
using System.Collections;
using UnityEngine;

[ExecuteInEditMode]
public class UberShadowCameraStatic : MonoBehaviour
{
    #region Variables
    public UberLight ParentUberLight { get; set; }

    private Camera shadowCam;

    /// <summary>
    /// Seconds between renders, read again on each cycle; WaitForSeconds follows scaled game time.
    /// </summary>
    public float renderInterval = 1.0f;
    #endregion

    private void Start()
    {
        shadowCam = GetComponent<Camera>();
        StartCoroutine(RenderAtInterval());
    }

    /// <summary>
    /// Deactivation stops the coroutine; once Start has run, enabling starts it again.
    /// </summary>
    private void OnEnable()
    {
        // shadowCam is still null on the first enable, which comes before Start, so only Start
        // launches the first loop.
        if (shadowCam != null)
        {
            StartCoroutine(RenderAtInterval());
        }
    }

    private IEnumerator RenderAtInterval()
    {
        while (true)
        {
            shadowCam.enabled = true;
            Initialize();
            yield return new WaitForEndOfFrame();
            shadowCam.enabled = false;
            yield return new WaitForSeconds(renderInterval);
        }
    }

    public void Initialize()
    {
        shadowCam.SetReplacementShader(ParentUberLight.ShadowCasterShader, "UberShadowCasterStatic");
        shadowCam.targetTexture = ParentUberLight.ShadowMap;
        shadowCam.clearFlags = CameraClearFlags.SolidColor;
        shadowCam.backgroundColor = Color.black;
        shadowCam.nearClipPlane = 0.1f;
        shadowCam.farClipPlane = ParentUberLight.ShadowVolumeRange;
        shadowCam.orthographicSize = ParentUberLight.ShadowVolumeSize / 2;
        shadowCam.transform.localPosition = Vector3.zero;
        ParentUberLight.SetShadowMatrix(ParentUberLight.transform.localToWorldMatrix.inverse);
    }

    private void OnDisable()
    {
        if (shadowCam != null)
        {
            shadowCam.ResetReplacementShader();
        }
    }
}
