/*
 * Model shown inside a PreviewScene. Initialize parents it under the scene, caches all child
 * renderers, and applies an optional orientation. Each frame, Update eases the accumulated torque
 * toward a target spin rate and rotates by it in unscaled time. After ResetTorque, Update does
 * nothing for 0.75 s. ChangeMaterial depends on the renderers that Initialize cached.
 */
using ModIO.UI;
using UnityEngine;

public class PreviewObject : MonoBehaviour
{
    private const float PreviewRotationSensitivity = 1;
    
    [Space]
    [SerializeField] private Transform[] transforms;
    [Space]
    [SerializeField] private Animator[] animators;
    [SerializeField] private AnimatorEventHandler[] animatorEventHandlers;

    public Transform[] Transforms => transforms;
    public Animator[] Animators => animators;
    public AnimatorEventHandler[] AnimatorEventHandlers => animatorEventHandlers;
    public Renderer[] Renderers { get; private set; }
    
    private bool dragging;
    private Vector3 torque;
    private Vector3 rotation;
    private Vector3 eulersOnDragStart;
    private float resetTime;
    
    public void Initialize(PreviewScene previewScene, Orientation orientation = null)
    {
        transform.SetParent(previewScene.transform);
        // Includes inactive children, so later material overrides reach them too.
        Renderers = GetComponentsInChildren<Renderer>(true);

        // A null orientation leaves the prefab's own local transform unchanged.
        if (orientation == null) 
            return;
        
        transform.localScale = orientation.Scale;
        transform.localRotation = orientation.Rotation;
        transform.localPosition = orientation.Offset;
    }
    
    public void Toggle(bool enable)
    {
        if (enable == gameObject.activeSelf) 
            return;
        
        gameObject.SetActive(enable);
    }
    
    public void SetRotation(Vector3 rotation)
    {
        this.rotation = rotation;
    }
    
    public void SetDrag(bool value)
    {
        dragging = value;
        if (value) 
            eulersOnDragStart = transform.eulerAngles;
    }
    
    public void AddTorque(Vector3 newTorque)
    {
        // Torque accumulates across calls until ResetTorque clears it.
        torque += newTorque;
    }

    public void ResetTorque()
    {
        torque = Vector3.zero;
        // Update does nothing for 0.75 s after this call.
        resetTime = Time.unscaledTime;
    }

    public void ChangeMaterial(Material material)
    {
        for (var i = 0; i < Renderers.Length; i++)
        {
            Renderers[i].sharedMaterial = material;
        }
    }

    public void Update()
    {
        if (Time.unscaledTime - resetTime < 0.75f)
            return;

        if (torque != rotation)
        {
            // The step per second is at least 1 and grows with the distance. A gap of 10 at 60 fps
            // closes by about 10 / 60 ≈ 0.17 this frame.
            torque = Vector3.MoveTowards(torque, rotation, Time.unscaledDeltaTime * Mathf.Max(1, Vector3.Distance(torque, rotation)));
            transform.Rotate(torque * Time.unscaledDeltaTime);
        }
        else if (rotation != Vector3.zero)
        {
            transform.Rotate(rotation * Time.unscaledDeltaTime);    
        }
    }

    public void FindAnimators()
    {
        // Replaces the serialized array with active child Animators only, because
        // GetComponentsInChildren skips inactive ones by default.
        animators = GetComponentsInChildren<Animator>();
    }
}
