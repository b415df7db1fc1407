/*
 * Inspector container of sound sets per buildable, separated by spacing: rocket, tiles and
 * bridges, harbour and ship, cutters and crafters, refinery and armour crafter, trader, excalibur,
 * portal and cage. It has no logic, so callers read a field directly.
 */
using System;
using UnityEngine;

[Serializable]
public class ConstructionSoundSets
{
    public SoundDataSet rocket;

    [Space]
    public SoundDataSet hexagonTile;
    public SoundDataSet bridge;
    public SoundDataSet stoneBridge;
    public SoundDataSet ropeBridge;
    public SoundDataSet lightBridge;
    public SoundDataSet harbour;
    public SoundDataSet ship;


    [Space]
    public SoundDataSet woodCutter;
    public SoundDataSet stoneCutter;
    public SoundDataSet axeCrafter;
    public SoundDataSet pickaxeCrafter;
    public SoundDataSet weaponCrafter;

    [Space]
    public SoundDataSet woolRefinery;
    public SoundDataSet armourCrafter;


    [Space]
    public SoundDataSet trader;

    [Space]
    public SoundDataSet excalibur;

    [Space]
    public SoundDataSet portal;
    [Space]
    public SoundDataSet cage;
}
