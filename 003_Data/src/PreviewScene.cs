/*
 * Poolable scene that renders preview objects into a render texture. Initialize points the camera
 * at the texture and applies the scene settings, which cover projection, background, camera pose
 * and an optional override material. Objects are stored by string key: Add ignores a repeated key
 * and applies the override material when it is enabled, and Enable shows only the requested key.
 * OnReturn destroys every stored object's GameObject and empties the map, so the scene owns what
 * was added to it.
 */
using System;
using System.Collections.Generic;
using ModIO.UI;
using VALLALIO.UI.Elements;
using UnityEngine;
using Object = UnityEngine.Object;

public class PreviewScene : MonoBehaviour, IPoolable
{
    [Space]
    [SerializeField] private Camera camera;

    public Camera Camera => camera;
    public RenderTexture RenderTexture { get; private set; }
    
    private readonly Dictionary<string, PreviewObject> _previewObjects = new Dictionary<string, PreviewObject>();

    private Optional<Material> _overrideMaterial;
    
    public void OnSpawn()
    {
    }

    public void OnReturn()
    {
        _previewObjects.ForEach(previewObject =>
        {
            Object.Destroy(previewObject.Value.gameObject);
        });
        _previewObjects.Clear();
    }

    public void Initialize(RenderTexture renderTexture, PreviewSceneSettings sceneSettings)
    {
        // The camera's target and the exposed RenderTexture property are the same texture.
        RenderTexture = camera.targetTexture = renderTexture;
        SetSceneSettings(sceneSettings);
    }

    public bool Contains(string previewObjectKey)
    {
        return _previewObjects.ContainsKey(previewObjectKey);
    }
    
    public PreviewObject Get(string previewObjectKey)
    {
        // Throws for an unknown key, so call Contains first.
        return _previewObjects[previewObjectKey];    
    }

    public void Add(string previewObjectKey, PreviewObject previewObject)
    {
        // For a repeated key the new object is neither stored nor destroyed here.
        if (Contains(previewObjectKey))
            return;
        
        _previewObjects.Add(previewObjectKey, previewObject);
        
        // The override is applied only when an object is added, so objects already stored keep
        // their materials if the settings change later.
        if (_overrideMaterial.Enabled == false) 
            return;
        
        previewObject.ChangeMaterial(_overrideMaterial.Value);
    }
    
    public void Enable(string previewObjectKey)
    {
        _previewObjects.ForEach(previewObject =>
        {
            previewObject.Value.Toggle(false);
        });

        // An unknown key throws after every object has already been hidden.
        _previewObjects[previewObjectKey].Toggle(true);
    }

    private void SetSceneSettings(PreviewSceneSettings sceneSettings)
    {
        camera.clearFlags = sceneSettings.CameraClearFlags;
        camera.backgroundColor = sceneSettings.BackgroundColor;
        camera.orthographic = sceneSettings.CameraProjectionType == CameraProjectionType.Orthographic;
        // Both the orthographic size and the field of view are always set; the projection flag
        // decides which one the camera uses.
        camera.orthographicSize = sceneSettings.OrthographicSize;
        camera.fieldOfView = sceneSettings.Fov;
        
        var orientation = sceneSettings.CameraOrientation;
        camera.transform.SetLocalPositionAndRotation(orientation.Offset, orientation.Rotation);

        _overrideMaterial = sceneSettings.OverrideMaterial;
    }
}
