using System.Collections.Generic;
using Data.Repositories.BoosterRepository.Boosters;
using I2.Loc;
using UnityEngine;
using UnityEngine.InputSystem;

namespace UI.PerPlayerUI.BoosterCardScreen
{
    /// <summary>
    /// Per-player screen listing the boosters the player holds, one per card; slots past the
    /// player's boosters show empty cards. A card is discarded in two presses: the first marks it,
    /// the second removes the booster and plays the card's discard animation, after which the cards
    /// are laid out again.
    /// </summary>
    public class BoosterCardScreen : PlayerScreen
    {
        private const string DiscardAction = "UIButtonLeft";

        [SerializeField] private BoosterCard[] boosterCards;

        [Space]
        [SerializeField] private Localize description;
        [SerializeField] private LocalizationParamsManager descriptionParam;

        [Space]
        [SerializeField] private Localize moveControlText;
        [SerializeField] private Localize discardControlText;
        [SerializeField] private Localize closeControlText;

        private BoosterCard _selectedCard;
        private BoosterCard _markedCard;
        private bool _discardListenerAdded;

        public override void Initialize(Player player)
        {
            base.Initialize(player);

            foreach (BoosterCard boosterCard in boosterCards)
                boosterCard.Initialize(this);
        }

        public override void Open(bool animate = true)
        {
            if (Opened)
                return;

            SetupControlTexts();
            base.Open(animate);

            SoundManager.I.BoosterCardScreen(0);

            SetupCards();

            // Removed in Close with the same names and handlers.
            Player.Controls.AddListener("UIButtonDown", OnBackButton);
            Player.Controls.AddListener("UIBoosterCards", OnBackButton);
            AddDiscardListener();
        }

        /// <summary>
        /// A screen that is not open only runs the base close, so its selection and map stay.
        /// </summary>
        public override void Close(bool animate = true)
        {
            if (!Opened)
            {
                base.Close(animate);
                return;
            }

            Player.Controls.RemoveListener("UIButtonDown", OnBackButton);
            Player.Controls.RemoveListener("UIBoosterCards", OnBackButton);
            RemoveDiscardListener();

            UnmarkCard();
            _selectedCard = null;
            Player.Controls.SelectionController.Deselect();

            base.Close(animate);

            SoundManager.I.BoosterCardScreen(1);

            if (Player.User.TryGetTarget(out InputManagement.InputUser inputUser))
                inputUser.SetActionMap("Player");
        }

        /// <summary>
        /// Lays the player's boosters out on the cards in order and selects the first one.
        /// </summary>
        public void SetupCards()
        {
            List<BoosterRecord> boosters = Player.Boosters.Values;

            for (int i = 0; i < boosterCards.Length; i++)
                boosterCards[i].Setup(i < boosters.Count ? boosters[i] : null);

            UnmarkCard();

            if (!Opened)
                return;

            if (boosterCards.Length > 0 && boosterCards[0].Record != null)
            {
                Player.Controls.SelectionController.SetDefaultSelectable(boosterCards[0]);
            }
            else
            {
                Player.Controls.SelectionController.Deselect();
                _selectedCard = null;
                ShowDescription(null);
            }
        }

        /// <summary>
        /// Called by a card when it gets selected; another card's discard mark is dropped.
        /// </summary>
        public void SelectCard(BoosterCard boosterCard)
        {
            _selectedCard = boosterCard;

            if (_markedCard != boosterCard)
                UnmarkCard();

            // Moving the card last draws it above its neighbours.
            boosterCard.transform.SetAsLastSibling();
            ShowDescription(boosterCard);
        }

        /// <summary>
        /// Called once a card's discard animation has ended, so the next discard can start.
        /// </summary>
        public void ReturnDiscardListener()
        {
            if (Opened)
                AddDiscardListener();
        }

        private void ShowDescription(BoosterCard boosterCard)
        {
            if (boosterCard == null || boosterCard.Record == null)
            {
                description.SetTerm("");
                return;
            }

            description.SetTerm($"BoosterCards/{boosterCard.Description}");

            // Values fill Param1, Param2, ... in order, as in the booster selection screen.
            int index = 1;
            foreach (int value in boosterCard.Values)
            {
                descriptionParam.SetParameterValue($"Param{index}", $"{value}");
                index++;
            }
        }

        private void SetupControlTexts()
        {
            if (!Player.User.TryGetTarget(out InputManagement.InputUser inputUser))
                return;

            moveControlText.TermPrefix = $"{InputSpriteHandler.GetSpriteString(inputUser, "UIMove")} ";
            moveControlText.SetTerm("navigate");
            discardControlText.TermPrefix = $"{InputSpriteHandler.GetSpriteString(inputUser, DiscardAction)} ";
            discardControlText.SetTerm("discard");
            closeControlText.TermPrefix = $"{InputSpriteHandler.GetSpriteString(inputUser, "UIButtonDown")} ";
            closeControlText.SetTerm("close");
        }

        private void Discard(BoosterCard boosterCard)
        {
            // No second discard until the card's animation hands the listener back.
            RemoveDiscardListener();
            _markedCard = null;

            Player.Boosters.Remove(boosterCard.Record);
            boosterCard.Discard();
        }

        private void UnmarkCard()
        {
            if (_markedCard)
                _markedCard.ToggleDiscard(false);

            _markedCard = null;
        }

        private void AddDiscardListener()
        {
            if (_discardListenerAdded)
                return;

            _discardListenerAdded = true;
            Player.Controls.AddListener(DiscardAction, OnDiscardButton);
        }

        private void RemoveDiscardListener()
        {
            if (!_discardListenerAdded)
                return;

            _discardListenerAdded = false;
            Player.Controls.RemoveListener(DiscardAction, OnDiscardButton);
        }

        #region Inputs

        private void OnBackButton(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Performed)
                return;

            Close();
        }

        private void OnDiscardButton(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Performed)
                return;

            if (_selectedCard == null || _selectedCard.Record == null)
                return;

            if (_markedCard != _selectedCard)
            {
                UnmarkCard();
                _markedCard = _selectedCard;
                _markedCard.ToggleDiscard(true);
                return;
            }

            Discard(_selectedCard);
        }

        #endregion
    }
}
