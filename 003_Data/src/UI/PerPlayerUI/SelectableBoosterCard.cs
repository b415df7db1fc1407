/*
 * Button showing one booster offer on the select-booster screen. Initialize links it to the owning
 * screen and its slot index, Setup fills or hides it from a booster record, and gaining selection
 * reports the card back to the screen.
 */
using Data.Repositories.BoosterRepository.Boosters;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.PerPlayerUI
{
    public class SelectableBoosterCard : CustomButton
    {
        [Header("SelectableBoosterCard")]
        [SerializeField] private Image rarity;
        [SerializeField] private Localize title;
        [SerializeField] private Image icon;

        private SelectBoosterScreen _selectBoosterScreen;
        public BoosterRecord BoosterRecord { get; private set; }
        public int Index { get; private set; }

        public void Initialize(SelectBoosterScreen selectBoosterScreen, int index)
        {
            // Base button setup runs before the screen and index are stored.
            Initialize();
            _selectBoosterScreen = selectBoosterScreen;
            Index = index;
        }

        public void Setup(BoosterRecord boosterRecord)
        {
            BoosterRecord = boosterRecord;

            // A null record hides the card and leaves BoosterRecord null, so the slot has no
            // offer.
            if (BoosterRecord == null)
            {
                gameObject.SetActive(false);
                return;
            }
            
            gameObject.SetActive(true);
            
            rarity.color = boosterRecord.Rarity.Color;
            
            title.SetTerm($"BoosterCards/{boosterRecord.Title}");
            
            // The icon loads asynchronously, so the previous sprite can show briefly after a new
            // record is set.
            AssetManager.LoadAsset<Sprite>(BoosterRecord.Sprite, sprite => icon.sprite = sprite);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            // Base selection handling runs first, and only then is the owning screen told which
            // card is now selected.
            base.OnSelect(eventData);
            _selectBoosterScreen.SetCardSelected(this);
        }
    }
}
