/*
 * Inspector container of puzzle sounds: spikes, plates, buttons, levers, lasers and scales, boss
 * entry and defeat, and the start and end of the player thrower.
 */
using System;
using UnityEngine;

[Serializable]
public class PuzzleSounds
{
    [Header("Triggers and Buttons")]
    public SoundData floorSpikes;
    public SoundData laserDeflect;
    public SoundData pressurePlate;
    public SoundData button;
    public SoundData lever;
    public SoundData spikePit;
    public SoundData tipTheScale;
    public SoundData impact;
    public SoundData trophy;

    public SoundData bossEnter;
    public SoundData bossDown;

    public SoundData playerThrower;
    public SoundData playerThrowerEnd;
}
