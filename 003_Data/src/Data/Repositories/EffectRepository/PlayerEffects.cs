/*
 * Extends pawn effects for a player by keeping some effects in the player's save data. Effects
 * applied with the FishingShop save context are saved when added, restored with their stored
 * lifetime on initialization, and stay active when the pawn is cleared on death, despawn or
 * return. Removals delete save entries, except when a timed non-debuff effect still has lifetime
 * left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.Repositories.EffectRepository.Effects.Entities;

namespace Data.Repositories.EffectRepository
{
    public sealed class PlayerEffects : PawnEffects
    {
        private Player _player;
        
        public override void Initialize(Pawn pawn)
        {
            base.Initialize(pawn);
                
            _player = pawn as Player;
            // Handlers are attached before loading, so restored effects also pass through
            // EffectAdded.
            OnEffectRemoved += EffectRemoved;
            OnEffectAdded += EffectAdded;
            
            LoadSaveEffects();
        }

        /// <summary>
        /// FishingShop contexts are left out, so ClearEffects keeps those effects active.
        /// </summary>
        protected override Dictionary<EffectApplicationContext, List<EffectEntity>> GetClearableEffects() => 
            base.GetClearableEffects().Where(contextEffects => contextEffects.Key.saveContext != EffectSaveContext.FishingShop)
                .ToDictionary(pair => pair.Key, pair => pair.Value);
        
        private void EffectRemoved(EffectEntity removedEffect, EffectApplicationContext applicationContext)
        {
            // Effects cleared as the scene unloads keep their save entries; the save may be gone.
            if (GameManager.Restarting || GameManager.QuittingApplication)
                return;

            // A timed non-debuff effect removed with lifetime remaining keeps its save entry,
            // while expired, untimed or debuff effects have their entry deleted.
            if (applicationContext.saveContext != EffectSaveContext.Debuff && removedEffect.IsTimed && removedEffect.CurentLifeTime > 0)
                return;
            
            AssetManager.I.Assets.EffectRepository.Delete(_player.Index, removedEffect);
        }
        
        private void EffectAdded(EffectEntity addedEffect, EffectApplicationContext applicationContext)
        {
            if (applicationContext.saveContext != EffectSaveContext.FishingShop)
                return;
            
            AssetManager.I.Assets.EffectRepository.Save(_player.Index, addedEffect);
        }
        
        private void LoadSaveEffects()
        {
            // Nothing is restored when no save slot exists for this index; for example, index 2
            // with two saved players.
            if (SaveManager.I.Player.Players.Count <= _player.Index)
                return;
            
            var playerEffectsSaveData = SaveManager.I.Player.Players[_player.Index].Effects;

            foreach (var effectSaveData in playerEffectsSaveData)
            {
                var currentLifetime = effectSaveData.Time;
                var applicationContext = new EffectApplicationContext
                {
                    source = _player,
                    saveContext = EffectSaveContext.FishingShop
                };
                
                AssetManager.I.Assets.EffectRepository.Get(effectSaveData.Id, effectEntity =>
                {
                    Add(effectEntity, applicationContext);
                    // The lifetime is restored after Add, which has already started the effect.
                    effectEntity.SetCurrentLifeTime(currentLifetime);
                });
            }
        }
    }
}
