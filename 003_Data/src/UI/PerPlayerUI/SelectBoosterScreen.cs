/*
 * Per-player screen that offers booster cards and applies the one the player picks. Open fills the
 * cards from the player's upgrade boosters, binds the confirm and cancel inputs and picks a
 * default card; SetCardSelected, called from a card, stores that card and fills the description
 * text with its values. Confirming adds the stored booster and closes; cancelling clears the
 * stored card first, so the close animation receives -1 instead of a card index. Close unbinds the
 * same three listeners, deselects, runs its own close sequence and switches the input user back to
 * the "Player" action map.
 */
using System.Collections.Generic;
using Data.Repositories.BoosterRepository.Boosters;
using DG.Tweening;
using I2.Loc;
using Managers;
using UnityEngine;
using UnityEngine.InputSystem;

namespace UI.PerPlayerUI
{
    public class SelectBoosterScreen : PlayerScreen
    {
        [SerializeField] private Localize description;
        [SerializeField] private LocalizationParamsManager descriptionParam;

        [SerializeField] private Localize moveControlText;
        [SerializeField] private Localize selectControlText;
        [SerializeField] private Localize closeControlText;
        
        /// <summary>
        /// Each card receives its array position as its index at Initialize; that index later
        /// drives the close animation.
        /// </summary>
        [SerializeField] private SelectableBoosterCard[] boosterCards;
        
        /// <summary>
        /// Null until a card reports selection, and reset by CloseWithoutSelecting; SelectCard
        /// needs it set.
        /// </summary>
        private SelectableBoosterCard _selectedBoosterCard;
        
        public override void Initialize(Player player)
        {
            base.Initialize(player);

            // Initialize cards
            for (int i = 0; i < boosterCards.Length; i++)
                boosterCards[i].Initialize(this, i);
        }
        
        public override void Open(bool animate = true)
        {
            Player.PlayerCanvas.ToggleLevelUpText(false);
            SetupControlTexts();
            base.Open(animate);
            
            SoundManager.I.BoosterCardPop();
            
            List<BoosterRecord> animationBoosters = Player.Boosters.GetUpgradeBoosters();
            // Cards beyond the booster list are set up with null, e.g. two boosters and three
            // cards leave the third card empty.
            for (int i = 0; i < boosterCards.Length; i++)
            {
                if (i < animationBoosters.Count)
                {
                    boosterCards[i].Setup(animationBoosters[i]);
                    continue;
                }
                boosterCards[i].Setup(null);
            }

            Player.Controls.AddListener("UIButtonRight", OnRightButton);
            Player.Controls.AddListener("UIButtonDown", OnDownButton);
            // Both the down button and the UIBoosterCards action close the screen without
            // selecting.
            Player.Controls.AddListener("UIBoosterCards", OnDownButton);
            // The second card is preferred as default selection, then the first; if both hold no
            // booster no default is set.
            if (boosterCards[1].BoosterRecord != null)
                Player.Controls.SelectionController.SetDefaultSelectable(boosterCards[1]);
            else if (boosterCards[0].BoosterRecord != null)
                Player.Controls.SelectionController.SetDefaultSelectable(boosterCards[0]);
        }

        private void SetupControlTexts()
        {
            // If the input user is no longer available, the hint texts keep whatever they showed
            // before.
            if (!Player.User.TryGetTarget(out InputManagement.InputUser inputUser))
                return;

            // Each hint is prefixed with the input sprite string for its action and a space, then
            // given its localized term.
            moveControlText.TermPrefix = $"{InputSpriteHandler.GetSpriteString(inputUser, "UIMove")} ";
            moveControlText.SetTerm("navigate");
            selectControlText.TermPrefix = $"{InputSpriteHandler.GetSpriteString(inputUser, "UIButtonRight")} ";
            selectControlText.SetTerm("select");
            closeControlText.TermPrefix = $"{InputSpriteHandler.GetSpriteString(inputUser, "UIButtonDown")} ";
            closeControlText.SetTerm("close");
        }

        public override void Close(bool animate = true)
        {
            Player.Controls.RemoveListener("UIButtonRight", OnRightButton);
            Player.Controls.RemoveListener("UIButtonDown", OnDownButton);
            Player.Controls.RemoveListener("UIBoosterCards", OnDownButton);
            Player.Controls.SelectionController.Deselect();
            // Uses its own close routine instead of base.Close so the animator can receive the
            // chosen card index.
            BaseCloseOverride(animate);
            // The action map switches to "Player" as soon as closing starts, while any close
            // animation may still be running.
            if (Player.User.TryGetTarget(out InputManagement.InputUser inputUser))
                inputUser.SetActionMap("Player");
        }

        public void SetCardSelected(SelectableBoosterCard selectableBoosterCard)
        {
            _selectedBoosterCard = selectableBoosterCard;
            // Moving the card last among its siblings draws it above the other cards.
            _selectedBoosterCard.transform.SetAsLastSibling();
            
            description.SetTerm($"BoosterCards/{selectableBoosterCard.BoosterRecord.Description}");
            int index = 1;
            // Values are numbered from 1: values {10, 25} set Param1 to "10" and Param2 to "25"
            // for the localized description.
            foreach (int value in selectableBoosterCard.BoosterRecord.Values)
            {
                descriptionParam.SetParameterValue($"Param{index}", $"{value}"); 
                index++;
            }
        }

        public void SelectCard()
        {
            Player.Boosters.AddUpgradeBooster(_selectedBoosterCard.BoosterRecord);
            Player.PlayerCanvas.BoosterCardInfo.SetLevelUpAvailable();
            SoundManager.I.BoosterCardPop(1);
            Close();
        }

        public void CloseWithoutSelecting()
        {
            _selectedBoosterCard = null;
            Close();
        }

        private void BaseCloseOverride(bool animate = true)
        {
            // Drops the death listener and marks the screen closed before any animation runs.
            Player.OnDeathEvent.RemoveListener(CloseOnDeath);
            Opened = false;
            
            // Closing is instant when animate is false or the toggle sequence lacks the Close
            // flag.
            bool skip = !animate || !toggleSequence.HasFlag(ToggleSequenceType.Close);
            if (skip)
            {
                gameObject.SetActive(false);
                Closed();
                return;
            }
            
            if (useAnimator)
            {
                Toggling = true;
                // -1 tells the animator no card was chosen; otherwise it gets the chosen card's
                // index.
                animator.SetInteger(AnimHash.Card, _selectedBoosterCard == null ? -1 : _selectedBoosterCard.Index);
                animator.SetBool(AnimHash.Open, false);
                // Force close if time scale is 0
                animator.Update(0f);
                // Clears earlier animator events so only this Close callback is registered.
                animatorEventHandler.ResetEvents();
                // The Close state callback is registered only while the object is active in the
                // hierarchy.
                if (gameObject.activeInHierarchy)
                    animatorEventHandler.AddStateEvent("Close", () =>
                    {
                        Toggling = false;
                        gameObject.SetActive(false);
                        Closed();
                    });
                return;
            }

            Toggling = true;
            // Without an animator, the canvas group fades to zero over FadeDuration before the
            // object is deactivated.
            canvasGroup.DOFade(0f, FadeDuration).OnComplete(() =>
            {
                Toggling = false;
                gameObject.SetActive(false);
                Closed();
            });
        }
        
        #region Inputs

        private void OnRightButton(InputAction.CallbackContext context)
        {
            // Only the Performed phase acts, so the started and canceled callbacks of the same
            // press do nothing.
            if (context.phase != InputActionPhase.Performed)
                return;
            SelectCard();
        }

        private void OnDownButton(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Performed)
                return;
            CloseWithoutSelecting();
        }

        #endregion
    }
}
