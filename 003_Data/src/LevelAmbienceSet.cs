/*
 * Asset that bundles what one level's ambience needs: an edge-spawn sound type, an audio state
 * setting, a LevelAmbienceProfile, and clip lists for the mainland and the layers. It is created
 * from the Sound/Ambience menu.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(fileName = "LevelAmbienceSet", menuName = "Sound/Ambience/AmbienceSet")]
public class LevelAmbienceSet : ScriptableObject
{
    [SerializeField] private TileSounds.EdgeSpawnSoundType edgeType;
    
    [Space]
    [SerializeField] private AudioStateControl.Setting setting;
    [SerializeField] private LevelAmbienceProfile _profile;
    
    [Space]
    [SerializeField] private List<AudioClip> _mainlandClips;
    [SerializeField] private List<AudioClip> _layersClips;

    /// <summary>
    /// Both clip lists are returned by reference, so edits made by callers change the asset's
    /// lists.
    /// </summary>
    public List<AudioClip> MainlandClips => _mainlandClips;
    
    public List<AudioClip> LayersClips => _layersClips;
    
    public TileSounds.EdgeSpawnSoundType EdgeType => edgeType;
    public AudioStateControl.Setting Setting => setting;

    public LevelAmbienceProfile Profile => _profile;
}
