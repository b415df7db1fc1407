/*
 * Drives the camera that renders a light's shadow map through a replacement shader, either over a
 * fixed square volume around the light or over a box fitted to the main cameras. ParentUberLight
 * must be assigned before Initialize, and OnEnable must already have created the lists. When
 * AdaptiveCanvas is on, each LateUpdate takes the frustums of MainCamera-tagged cameras into light
 * space and clamps their bounding box to the light's volume. The box is then snapped to shadow-map
 * texels and sets the camera's transform, size, depth and viewport rect, reusing both lists from
 * frame to frame.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class UberShadowCamera : MonoBehaviour
{
    #region Variables
    public UberLight ParentUberLight { get; set; }
    /// <summary>
    /// Holds the cameras tagged MainCamera that the last adaptive pass found. The list stays empty
    /// until that pass runs, which sends the first Initialize down the fixed path.
    /// </summary>
    private List<Camera> mainCameras;

    private Vector3[] farPlaneCorners = new Vector3[4];
    /// <summary>
    /// Holds five entries per main camera, four far-plane corners followed by the camera position,
    /// all in the light's local space.
    /// </summary>
    private List<Vector3> mainCameraFrustumCorners;

    private Camera shadowCam;

    private Vector3 adaptiveVolumeCenter;
    private Vector3 adaptiveVolumeSize;
    private Quaternion adaptiveVolumeRotation;

    private Rect rectDefaut = new Rect(0, 0, 1, 1);
    private Rect rectAdaptive = new Rect(0, 0, 1, 1);
    #endregion

    #region Set Shadow Camera Attributes
    /// <summary>
    /// The lists are created only when missing, so re-enabling keeps their contents; the capacity
    /// follows the camera count at that moment, and the lists grow as needed.
    /// </summary>
    private void OnEnable()
    {
        if (mainCameras == null)
        {
            mainCameras = new List<Camera>(Camera.allCamerasCount);
        }
        if (mainCameraFrustumCorners == null)
        {
            mainCameraFrustumCorners = new List<Vector3>(Camera.allCamerasCount * 5);
        }
    }

    public void Initialize()
    {
        shadowCam = GetComponent<Camera>();
        shadowCam.SetReplacementShader(ParentUberLight.ShadowCasterShader, "UberShadowCaster");
        shadowCam.targetTexture = ParentUberLight.ShadowMap;
        shadowCam.clearFlags = CameraClearFlags.SolidColor;
        shadowCam.backgroundColor = new Color(ParentUberLight.ShadowVolumeRange, ParentUberLight.ShadowVolumeRange, ParentUberLight.ShadowVolumeRange);
        shadowCam.nearClipPlane = 0.1f;
        // The fixed volume is ShadowVolumeSize wide and ShadowVolumeRange deep, with the camera at
        // the light's origin. When adaptive mode is on and cameras are already known, LateUpdate
        // sets these values instead.
        if (mainCameras.Count == 0 || !ParentUberLight.AdaptiveCanvas)
        {
            ClearBounds();
            shadowCam.farClipPlane = ParentUberLight.ShadowVolumeRange;
            shadowCam.orthographicSize = ParentUberLight.ShadowVolumeSize / 2;
            shadowCam.transform.localPosition = Vector3.zero;
        }
        ParentUberLight.SetShadowMatrix(ParentUberLight.transform.worldToLocalMatrix);
    }

    private void LateUpdate()
    {
        if (shadowCam == null || shadowCam.targetTexture == null)
        {
            ClearBounds();
            return;
        }

        if (ParentUberLight != null && ParentUberLight?.AdaptiveCanvas == true)
        {
            SetAdativeVolume();
        }
    }
    #endregion

    #region Adaptive Shadow Volume
    private void SetAdativeVolume()
    {
        UpdateMainCamerasList();
        // With no main camera there is nothing to fit, so the bounds reset and the camera keeps
        // its last transform.
        if (mainCameras.Count < 1)
        {
            ClearBounds();
            return;
        }
        UpdateFrustumCorners();

        Quaternion lightRotation = ParentUberLight.transform.rotation;

        float shadowHalfSize = ParentUberLight.ShadowVolumeSize / 2;
        float shadowRange = ParentUberLight.ShadowVolumeRange;

        Vector3 min = mainCameraFrustumCorners[0];
        Vector3 max = mainCameraFrustumCorners[0];

        for (int i = 1; i < mainCameraFrustumCorners.Count; i++)
        {
            min = Vector3.Min(min, mainCameraFrustumCorners[i]);
            max = Vector3.Max(max, mainCameraFrustumCorners[i]);
        }

        // With ShadowVolumeSize 100 and range 200, corners spanning x -80..30, y -10..10 and z up
        // to 150 give min (-50, -10, 0) and max (30, 10, 150). Depth always starts at the light's
        // plane.
        min.x = Mathf.Max(min.x, -shadowHalfSize);
        min.y = Mathf.Max(min.y, -shadowHalfSize);
        min.z = 0;

        max.x = Mathf.Min(max.x, +shadowHalfSize);
        max.y = Mathf.Min(max.y, +shadowHalfSize);
        max.z = Mathf.Min(shadowRange, max.z);

        // When all corners lie past one side, clamping can leave min above max: x in 60..80 with
        // half-size 50 gives min 60 and max 50. This step collapses such a span to zero width
        // instead of a negative one.
        min.x = Mathf.Min(min.x, max.x);
        min.y = Mathf.Min(min.y, max.y);

        float shadowResolution = shadowCam.targetTexture.width;
        float volumeSize = ParentUberLight.ShadowVolumeSize;

        // One texel in world units, taken from the target width alone: 102.4 units over 1024
        // pixels gives 0.1, so a min.x of -12.34 snaps to -12.3.
        float texelSize = volumeSize / Mathf.Min(shadowResolution, shadowResolution);

        min.x = Mathf.Round(min.x / texelSize) * texelSize;
        min.y = Mathf.Round(min.y / texelSize) * texelSize;

        max.x = Mathf.Round(max.x / texelSize) * texelSize;
        max.y = Mathf.Round(max.y / texelSize) * texelSize;

        adaptiveVolumeCenter = (min + max) / 2;
        adaptiveVolumeSize = (max - min);
        adaptiveVolumeRotation = lightRotation;

        adaptiveVolumeCenter = ParentUberLight.transform.TransformPoint(adaptiveVolumeCenter);

        UpdateCameraTransform(adaptiveVolumeCenter, adaptiveVolumeSize, adaptiveVolumeRotation);

        // Both branches yield half the box height: a 40 by 20 box gives 40/2 * 0.5 = 10, and a 20
        // by 40 box gives 40/2 * 1 = 20. On a square target, the width then comes from the
        // viewport rect's aspect.
        float aspectRatio = adaptiveVolumeSize.y < adaptiveVolumeSize.x ? adaptiveVolumeSize.y / adaptiveVolumeSize.x : 1;
        shadowCam.orthographicSize = Mathf.Max(adaptiveVolumeSize.x, adaptiveVolumeSize.y) / 2 * aspectRatio;

        shadowCam.nearClipPlane = 0.1f;
        shadowCam.farClipPlane = adaptiveVolumeSize.z;

        float shadowVolumeSize = shadowHalfSize * 2;
        Vector3 localAdaptiveCenter = ParentUberLight.transform.InverseTransformPoint(adaptiveVolumeCenter);
        // Maps the light-space range -S/2..S/2 onto 0..1, the mapping the fixed volume uses over
        // the whole target. With S 100, center x -10 and width 40, x is (-10 - 20) / 100 + 0.5 =
        // 0.2 and width 0.4, so the box renders into the texels the fixed volume gives that area.
        rectAdaptive.x = (localAdaptiveCenter.x - adaptiveVolumeSize.x / 2) / shadowVolumeSize + 0.5f;
        rectAdaptive.y = (localAdaptiveCenter.y - adaptiveVolumeSize.y / 2) / shadowVolumeSize + 0.5f;
        rectAdaptive.width = adaptiveVolumeSize.x / shadowVolumeSize;
        rectAdaptive.height = adaptiveVolumeSize.y / shadowVolumeSize;

        shadowCam.rect = rectAdaptive;

        ParentUberLight.SetShadowMatrix(ParentUberLight.transform.worldToLocalMatrix);
    }

    private void UpdateCameraTransform(Vector3 center, Vector3 size, Quaternion rotation)
    {
        // Moves the camera back from the box center by half the depth along the light's forward
        // axis, so it looks along that axis from the box's near face.
        transform.position = center - rotation * (Vector3.forward * size.z / 2);
        transform.rotation = rotation;
    }
    #endregion

    #region Calculation Main Camera Frustum Corner Positions 
    /// <summary>
    /// Rewrites the list in place: matching cameras overwrite existing slots, extra cameras are
    /// appended and leftover slots are removed. Three cameras last frame and two now overwrite two
    /// slots and drop one.
    /// </summary>
    private void UpdateMainCamerasList()
    {
        int index = 0;
        foreach (Camera cam in Camera.allCameras)
        {
            if (cam.CompareTag("MainCamera"))
            {
                if (index < mainCameras.Count)
                {
                    mainCameras[index] = cam;
                }
                else
                {
                    mainCameras.Add(cam);
                }
                index++;
            }
        }

        if (index < mainCameras.Count)
        {
            mainCameras.RemoveRange(index, mainCameras.Count - index);
        }
    }

    private void UpdateFrustumCorners()
    {
        Matrix4x4 worldToLight = ParentUberLight.transform.worldToLocalMatrix;

        // Resizes the list to exactly five slots per camera, ten for two cameras, so the indexed
        // writes below stay in range.
        int requiredCount = mainCameras.Count * 5;
        if (requiredCount < mainCameraFrustumCorners.Count)
        {
            mainCameraFrustumCorners.RemoveRange(requiredCount, mainCameraFrustumCorners.Count - requiredCount);
        }
        else if (requiredCount > mainCameraFrustumCorners.Count)
        {
            for (int i = mainCameraFrustumCorners.Count; i < requiredCount; i++)
            {
                mainCameraFrustumCorners.Add(Vector3.zero);
            }
        }

        int cornerIndex = 0;

        foreach (Camera mainCam in mainCameras)
        {
            mainCam.CalculateFrustumCorners(rectDefaut, mainCam.farClipPlane, Camera.MonoOrStereoscopicEye.Mono, farPlaneCorners);

            for (int i = 0; i < farPlaneCorners.Length; i++)
            {
                Vector3 worldCorner = mainCam.transform.TransformPoint(farPlaneCorners[i]);
                mainCameraFrustumCorners[cornerIndex++] = worldToLight.MultiplyPoint3x4(worldCorner);
            }
            // Adding the camera position closes the frustum's near end, so the box covers the
            // whole frustum and not only its far face.
            Vector3 camPosition = mainCam.transform.position;
            mainCameraFrustumCorners[cornerIndex++] = worldToLight.MultiplyPoint3x4(camPosition);
        }
    }
    #endregion

    #region Clear
    private void ClearBounds()
    {
        mainCameraFrustumCorners.Clear();
        adaptiveVolumeCenter = Vector3.zero;
        adaptiveVolumeSize = Vector3.zero;
        adaptiveVolumeRotation = Quaternion.identity;

        Rect rect = rectDefaut;
        if (shadowCam != null)
        {
            shadowCam.rect = rect;
        }
    }

    private void OnDisable()
    {
        if (shadowCam != null)
        {
            shadowCam.ResetReplacementShader();
        }
    }
    #endregion

    #region Utility Methods
    /// <summary>
    /// Draws an oriented box with twelve Gizmos lines, so it only works from gizmo drawing
    /// callbacks. Corners 0-3 form the -y face and corners 4-7 the +y face.
    /// </summary>
    public static void DrawWireCube(Vector3 center, Vector3 size, Quaternion rotation)
    {
        Vector3 halfSize = size * 0.5f;
        Vector3[] corners =
        {
            center + rotation * new Vector3(-halfSize.x, -halfSize.y,  halfSize.z),
            center + rotation * new Vector3( halfSize.x, -halfSize.y,  halfSize.z),
            center + rotation * new Vector3( halfSize.x, -halfSize.y, -halfSize.z),
            center + rotation * new Vector3(-halfSize.x, -halfSize.y, -halfSize.z),
            center + rotation * new Vector3(-halfSize.x,  halfSize.y,  halfSize.z),
            center + rotation * new Vector3( halfSize.x,  halfSize.y,  halfSize.z),
            center + rotation * new Vector3( halfSize.x,  halfSize.y, -halfSize.z),
            center + rotation * new Vector3(-halfSize.x,  halfSize.y, -halfSize.z),
        };

        Gizmos.DrawLine(corners[0], corners[1]);
        Gizmos.DrawLine(corners[1], corners[2]);
        Gizmos.DrawLine(corners[2], corners[3]);
        Gizmos.DrawLine(corners[3], corners[0]);

        Gizmos.DrawLine(corners[4], corners[5]);
        Gizmos.DrawLine(corners[5], corners[6]);
        Gizmos.DrawLine(corners[6], corners[7]);
        Gizmos.DrawLine(corners[7], corners[4]);

        Gizmos.DrawLine(corners[0], corners[4]);
        Gizmos.DrawLine(corners[1], corners[5]);
        Gizmos.DrawLine(corners[2], corners[6]);
        Gizmos.DrawLine(corners[3], corners[7]);
    }
    #endregion
}
