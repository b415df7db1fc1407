/*
 * Stores an inspector-set list of tiles, a list of biomes, a tracker index and one forced ambience
 * state, and defines no behaviour.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioTrackingSetter : MonoBehaviour
{
    [SerializeField] private List<GroundTile> tiles;
    [SerializeField] private List<BiomeData> biomes;
    [SerializeField] private int trackerIndex;
    [SerializeField] private AmbienceControl.AmbienceState forceDepthAll;
}
