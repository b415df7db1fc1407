/*
 * Plays the sounds for player ability casts, tool swings and sword combos, and owns a list of
 * AbilitySoundController instances. Each controller registers through AddCastControl, which hands
 * it one abilityStart clip chosen round-robin. Start and cancel calls are forwarded to the
 * player's own controller. Execute and ready calls play one-shot sounds at the caster. Focus
 * changes are fanned out to every registered controller.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Pool;

public class AbilitySoundCaster : AudioComponent
{
    /// <summary>
    /// Index of the abilityStart clip the next controller receives; it always stays below
    /// abilityStart.Clips.Count.
    /// </summary>
    private int _nextCasterIndex;
    public List<AbilitySoundController> CastControllers { get; set; } = new(1);

    [SerializeField] private SoundData abilityStart;
    [SerializeField] private SoundData abilityPickaxe;
    [SerializeField] private SoundData abilityAxe;
    [SerializeField] private SoundData abilitySword;
    [SerializeField] SoundData abilityReady;

    [Header("Tools, Weapons & Motion")]
    public SoundData tool;
    public SoundData weapon;

    public override void OnFocusChanged(bool focus)
    {
        // Mute(focus) sets mute to !focus, so losing focus silences every registered controller.
        foreach (AbilitySoundController controller in CastControllers)
        {
            controller.Mute(focus);
        }
    }

    public void AddCastControl(AbilitySoundController controller)
    {
        CastControllers.Add(controller);
        // Setup stores this caster as the controller's sound source for animation events, which is
        // why registration must come before AddListeners.
        controller.Setup(abilityStart, _nextCasterIndex, this);
        // With three start clips, successive controllers get 0, 1, 2, 0.
        AdvanceCasterIndex();
    }

    public void RemoveCasterControl(AbilitySoundController controller)
    {
        CastControllers.Remove(controller);
        // Removal does not rewind _nextCasterIndex, so the rotation simply continues.
        CastControllers.TrimExcess();
    }

    public void StartAbilityCast(Pawn caster)
    {
        if (caster is Player player)
        {
            player.AbilitySound.Engage();
        }
    }

    public void ExecuteAbility(Pawn caster)
    {
        if (caster is not Player player)
        {
            return;
        }

        // Tool types other than axe, pickaxe and sword play nothing.
        switch(caster.Inventory.Tool.ToolData.Type)
        {
            case ToolType.Axe:
                Sound.PlaySound(abilityAxe, caster.gameObject);
                break;
            case ToolType.Pickaxe:
                Sound.PlaySound(abilityPickaxe, caster.gameObject);
                break;
            case ToolType.Sword:
                Sound.PlaySound(abilitySword, caster.gameObject);
                break;
        }
    }

    public void AbilityReady(Pawn caster)
    {
        if (caster is Player player)
        {
            // Passes the CastIndex that this player's controller was given in Setup.
            Sound.PlaySound(abilityReady, caster.gameObject, player.AbilitySound.CastIndex);
        }
    }

    public void CancelAbilityCast(Pawn caster)
    {
        if (caster is Player player)
        {
            player.AbilitySound.Disengage();
        }
    }

    public void Sword(int comboIndex)
    {
        // comboIndex is 0, 1 or 2 when it comes from the controller's slash events.
        Sound.PlaySound(SoundManager.I.Outputs.ClientSide, weapon, comboIndex);
    }

    public void Tool()
    {
        Sound.PlaySound(SoundManager.I.Outputs.ClientSide, tool);
    }

    private void AdvanceCasterIndex()
    {
        _nextCasterIndex = (_nextCasterIndex + 1) % abilityStart.Clips.Count;
    }
}
