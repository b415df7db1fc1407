/*
 * Inspector container of game-wide sound assets, grouped under headers for the co-op screen, UI,
 * slave variants, pop-ups, quests, the daily reward sequence, inventories, pick-ups, tools, ocean
 * travel, misc and the special offer. Every member is a public field with no logic, so callers
 * read the field they need and decide elsewhere how it plays.
 */
using System;
using UnityEngine;

[Serializable]
public class GameSounds
{
    /// <summary>
    /// Unity stores each assigned sound by field name, so renaming any field here loses its
    /// assignment unless FormerlySerializedAs is added.
    /// </summary>
    [Header("Coop Screen")]
    public SoundData playerJoin;

    public SoundData playerLeave;

    public SoundData playerConfirm;

    public SoundData playerSkinSelect;

    [Header("UI")] 
    public SoundData mainMenuOpen;
    public SoundData buttons;
    public SoundData resourceCount;

    public SoundData construction;
    public SoundData throwGibs;
    public SoundData throwGibsMax;
    public SoundData challengeStar;
    public SoundData shutter;

    [Header("Slave Variants")] 
    public SoundData resourceCountSlave;
    public SoundData constructionSlave;
    
    [Header("Pop Ups")] 
    public SoundData useTicket;
    public SoundData dailyPop;
    public SoundData adPop;
    public SoundData goldenTools;
    public SoundData popDefault;
    public SoundData hide;
    public SoundData eventPassScreen;

    [Header("Quests")] 
    public SoundData objectiveComplete;
    public SoundData questCard;
    public SoundData questAccept;
    public SoundData questComplete;
    public SoundData claimQuest;

    [Header("Daily Reward sequence")] 
    public SoundData flipCard;
    public SoundData refineryPop;

    [Header("Inventories")] 
    public SoundData panelExpand;

    public SoundData panelCollapse;
    public SoundData inventoryOpen;
    public SoundData inventoryClose;
    public SoundData inventoryPage;

    [Header("Pick Ups")]
    public SoundData collectGib;
    public SoundData collectGibStack;
    public SoundData stackGib;
    public SoundData stackGibSingle;

    [Header("Tools")]
    [Range(0, 0.6f)]
    public float pitchRange;
    public SoundData swingTool;
    public SoundData bossSwingTool;
    public SoundData goldenToolsActivate;

    public SoundData spiderBite;

    [Space]
    public SoundData quickTech;

    [Header("Ocean")]
    public SoundData zeppelinDepart;
    public SoundData shipDepart;
    public SoundData shipTurn;
    public SoundData boatRide;
    public SoundData waterSplash;

    public SoundData raftGo;
    public SoundData raftStop;
    
    [Header("Misc")] 
    public SoundData cageDoor;
    public SoundData LightningStrike;
    
    [Header("Special Offer")]
    public SoundData throwTicket;
    public SoundData offerScreen;

    public SoundData chestsOpen;
}
