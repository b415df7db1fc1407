/*
 * Groups a level's resource, pawn, construction and music sound assets in one object. The
 * constructor fills only the resource list.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelSoundAssets : ScriptableObject
{
    [SerializeField]
    private List<ResourceSound> resources;
    [SerializeField]
    private List<PawnSound> pawns;
    [SerializeField]
    private List<SoundDataSet> constructions;
    [SerializeField]
    private MusicData music;

    public LevelSoundAssets(List<ResourceSound> setResources) { resources = setResources; }
}
