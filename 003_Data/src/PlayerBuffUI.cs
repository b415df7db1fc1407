/*
 * Shows a player's effects in a fixed pool of BuffUI slots, but only for effect ids listed in the
 * effects array. Initialize hides every slot, fills free slots for listed effects the player
 * already has, then subscribes to OnEffectAdded so later listed effects take the next free slot.
 * An effect that finds no free slot is not shown.
 */
using System.Linq;
using UnityEngine;
using Data.Repositories.EffectRepository;

public class PlayerBuffUI : MonoBehaviour
{
    [SerializeField] private BuffUI[] buffs;
    [SerializeField] private Data.Repositories.EffectRepository.Effects.Records.EffectRecord[] effects;

    private Player _player;

    public void Initialize(Player player)
    {
        _player = player;

        foreach (var buff in buffs)
        {
            buff.Initialize(_player);
            buff.SetActive(false);
        }

        foreach (var effect in effects)
        {
            // Effects are matched by Id only; each listed record takes the first slot whose
            // EffectSet is false.
            var effectFound = _player.Effects.Values.FirstOrDefault(effectFound => effectFound.Id == effect.Id);
            if (effectFound != null)
            {
                foreach (var buffUI in buffs)
                {
                    if (!buffUI.EffectSet)
                    {
                        buffUI.SetActive(true);
                        buffUI.SetEffect(effectFound);
                        buffUI.Show();
                        break;
                    }
                }
            }
        }


        _player.Effects.OnEffectAdded += BuffAdded;
    }

    private void BuffAdded(Data.Repositories.EffectRepository.Effects.Entities.EffectEntity addedBuff, EffectApplicationContext applicationContext)
    {
        // Check if the added buff exists in the effect records
        if (!effects.Any(effect => effect.Id == addedBuff.Id))
            return;

        // Check if another BuffUI already has the same ID
        if (buffs.Any(buffUI => buffUI.EffectSet && buffUI.ID == addedBuff.Id))
            return;

        // Proceed to assign the buff to an available BuffUI
        foreach (var buffUI in buffs)
        {
            if (!buffUI.EffectSet)
            {
                buffUI.SetActive(true);
                buffUI.SetEffect(addedBuff);
                buffUI.Show();
                return;
            }
        }
    }

    public BuffUI GetParticleTarget(string id)
    {
        //First check if already have a buffUI with same id
        foreach (var buffUI in buffs)
            if (buffUI.EffectSet && buffUI.ID == id)
                return buffUI;

        // If no slot already holds this id, it falls back to the first empty slot, or null when
        // every slot holds an effect.
        return buffs.FirstOrDefault(buffUI => !buffUI.EffectSet);
    }
}
