/*
 * Holds a ResourceSound for each resource, from wood and ores through plants, clouds, currencies,
 * fireworks and building materials, plus plain SoundData for three special pick-ups.
 */
using System;
using UnityEngine;

[Serializable]
public class ResourceSoundSets
{
    public ResourceSound wood;
    public ResourceSound rock;
    public ResourceSound opal;

    [Space]
    public ResourceSound uranium;
    public ResourceSound azurite;
    public ResourceSound sulphur;
    public ResourceSound amethyst;
    public ResourceSound floatingCrystal;

    [Space]
    public ResourceSound cactus;
    public ResourceSound mushroom;
    public ResourceSound wheat;

    public ResourceSound cloud;
    public ResourceSound rainCloud;

    [Space]
    public ResourceSound coin;
    public ResourceSound ruby;
    public ResourceSound plazma;

    public ResourceSound fireworks;

    public ResourceSound furniture;
    public ResourceSound masonry;
    
    /// <summary>
    /// These three are plain SoundData, not ResourceSound like the entries above.
    /// </summary>
    [Header("Special Pickps")]
    public SoundData energyCrystal;
    public SoundData dragonStone;
    public SoundData excaliburPickUp;
}
