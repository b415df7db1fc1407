/*
 * Plays tile sounds: an edge-spawn sound chosen by a stored edge type, and point-of-interest layer
 * sounds picked by index. It also holds a fallback build sound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TileSounds
{
    #region fallbackSounds
    public SoundData fallbackBuildTile;
    #endregion

    #region SpawnEdgeSounds

    [SerializeField] List<SoundData> edgeSpawn; 
    [SerializeField] List<SoundData> pOILayer;

    #endregion
    
    private EdgeSpawnSoundType _edgeType = EdgeSpawnSoundType.None;

    public enum EdgeSpawnSoundType
    {
        None,
        Water,
        Lava,
        Air
    }
    
    public void SetEdgeType(EdgeSpawnSoundType type)
    {
        _edgeType = type;
    }
    
    public void EdgeSpawnLayer()
    {
        if (_edgeType==EdgeSpawnSoundType.None)
            return;
        
        // The enum value is used as the list index (Water 1, Lava 2, Air 3), so entry 0 is never
        // played here and the list needs four entries for Air.
        Sound.PlaySound(edgeSpawn[(int) _edgeType]);
    }
    
    public void POILayer(int index,GameObject coords)
    {
        Sound.PlaySound(pOILayer[index], coords.transform.position);
    }
}
