/*
 * A selectable booster card button that shows one BoosterRecord and reports selection and discard
 * back to its BoosterCardScreen. Initialize must run first, because it stores the screen that
 * OnSelect and CardDiscarded call and hooks the animator's CardDiscarded event. Setup fills in the
 * visuals, or shows only the empty background when the record is null. Discard plays the hide
 * animation, and when the animator then raises CardDiscarded, the screen rebuilds its cards and
 * restores its discard listener.
 */
using System.Collections.Generic;
using Data.Repositories.BoosterRepository.Boosters;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using I2.Loc;

namespace UI.PerPlayerUI.BoosterCardScreen
{
    public class BoosterCard : CustomButton
    {
        [Header("BoosterCard")] 
        [SerializeField] private Image rarity;
        [SerializeField] private Localize title;
        [SerializeField] private Image icon;
        [SerializeField] private Image emptyBackground;
        [SerializeField] private CanvasGroup selectionOutline;
        [SerializeField] private Animator discardAnimator;
        [SerializeField] private AnimatorEventHandler animatorEventHandler;

        private BoosterCardScreen _boosterCardScreen;

        /// <summary>
        /// Description and Values fall back to an empty string and a new empty list when no record
        /// is set, so callers can read them for an empty slot.
        /// </summary>
        public string Description => Record == null ? "" : Record.Description;

        public List<int> Values => Record == null ? new List<int>() : Record.Values;

        public BoosterRecord Record { get; private set; }

        public void Initialize(BoosterCardScreen boosterCardScreen)
        {
            _boosterCardScreen = boosterCardScreen;
            Initialize();
            animatorEventHandler.AddCustomEvent("CardDiscarded", CardDiscarded);
        }

        public void Setup(BoosterRecord boosterRecord)
        {
            Record = boosterRecord;
            
            // A null record marks an empty slot. Only the empty background is enabled, and rarity,
            // title and icon keep whatever the previous record set.
            if (Record == null)
            {
                emptyBackground.enabled = true;
                return;
            }
            
            emptyBackground.enabled = false;
            rarity.color = boosterRecord.Rarity.Color;
            // The localization term is built as "BoosterCards/" plus the record's Title, so each
            // title needs a matching term.
            title.SetTerm($"BoosterCards/{boosterRecord.Title}");
            // The icon is assigned in the load callback, so it changes only once the asset manager
            // delivers the sprite.
            AssetManager.LoadAsset<Sprite>(Record.Sprite, sprite =>
            {
                icon.sprite = sprite;
            });
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            _boosterCardScreen.SelectCard(this);
        
            selectionOutline.alpha = 1;
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            selectionOutline.alpha = 0;
            // Deselecting also turns the discard animator's Idle flag off, so a card leaves its
            // discard-ready state when focus moves away.
            ToggleDiscard(false);
        }

        public void ToggleDiscard(bool enable)
        {
            discardAnimator.SetBool(AnimHash.Idle, enable);
        }

        public void Discard()
        {
            discardAnimator.SetTrigger(AnimHash.Hide);
            SoundManager.I.BoosterCardRemove();
        }

        private void CardDiscarded()
        {
            // Reached from the animator event after the hide animation; the screen rebuilds its
            // cards before it restores its discard listener.
            _boosterCardScreen.SetupCards();
            _boosterCardScreen.ReturnDiscardListener();
        }
    }
}
