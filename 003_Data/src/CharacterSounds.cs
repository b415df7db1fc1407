/*
 * Holds character sound assets, grouped in the inspector: swimming, skin swap, the player, each
 * regular enemy kind, the giants, the bat and the shark appearance. Only the swim sound has logic,
 * which picks a variant by audio setting.
 */
using System;
using UnityEngine;

[Serializable]
public class CharacterSounds
{
    public SoundData swim;
    [SerializeField] private SoundData swimUnderwater;
    
    [Space]
    public SoundData skinSwapSound;
    
    public PawnSound player;

    public PawnSound troll;
    public PawnSound redBandit;
    public PawnSound fungiMan;
    public PawnSound treeMan;
    public PawnSound skeleton;

    public PawnSound spider;
    public PawnSound bear;
    public PawnSound crock;
    public PawnSound harpie;
    public PawnSound knite;
    public PawnSound robot;
    
    [Header("Giants")]
    public PawnSound giant1;
    public PawnSound bossSpider;
    public PawnSound harpieBoss;
    public PawnSound cerberus;
    public PawnSound kniteBig;
    public PawnSound robotBig;
    
    public PawnSound bat;

    [Header("Shark")] 
    public SoundData sharksAppear;

    /// <summary>
    /// Returns the underwater variant only for the Underwater setting. Every other setting gets the
    /// regular swim sound.
    /// </summary>
    public SoundData Swim(AudioStateControl.Setting setting)
    {
        if (setting == AudioStateControl.Setting.Underwater)
            return swimUnderwater;
        else return swim;
    }
}
