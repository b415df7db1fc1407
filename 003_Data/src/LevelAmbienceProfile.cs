/*
 * Asset that describes a level's ambience. It holds an array of animation curves and flags for
 * dungeon, static and underwater-first-layer levels, and exposes each one read-only.
 */
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(fileName = "AmbienceProfile", menuName = "Sound/Ambience/AmbienceProfile")]
public class LevelAmbienceProfile : ScriptableObject
{
    /// <summary>
    /// The array starts with four slots, but the serialized asset decides the real length.
    /// </summary>
    [SerializeField] 
    private AnimationCurve[] _curves = new AnimationCurve[4];
    [SerializeField]  private bool isDungeon;
    [SerializeField] private bool isStatic;
    [Tooltip("First Mainland is Underwater")]
    [SerializeField] private bool underwaterLayer;
    
    /// <summary>
    /// Returns the array itself, so a caller that changes its elements changes the stored curves.
    /// </summary>
    public AnimationCurve[] Curves => _curves;
    
    public bool IsDungeon => isDungeon;
    
    public bool IsStatic => isStatic;
    
    public bool UnderWaterLayer => underwaterLayer;
}
