/*
 * A selectable UI entry that shows one save slot's summary: planet icon and name, save date,
 * playtime and completion. SaveSlotScreen first calls Initialize with the slot index and then
 * Setup with the loaded saves. Whether the stats object is active also serves as the empty flag
 * that IsEmpty reads, so Setup and DeleteData both change it. Selecting the element reports it to
 * the screen. Pressing it while it is already the screen's selection asks the screen to use the
 * slot. DeleteData restores the sprite captured in Initialize and marks the slot as deleted.
 */
using I2.Loc;
using VALLALIO;
using TMPro;
using UI.Elements.Selectable;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SaveSlotElement : CustomSelectable
{
    [Space]
    [Header("SaveSlotElement")]
    [SerializeField] private Image planetIcon;
    [SerializeField] private Localize planetNameText;
    [SerializeField] private TextMeshProUGUI dateText;
    [SerializeField] private TextMeshProUGUI playtimeText;
    [SerializeField] private TextMeshProUGUI completionText;
    [SerializeField] private GameObject stats;
    
    /// <summary>
    /// The icon's sprite as it was when Initialize ran, put back by DeleteData.
    /// </summary>
    private Sprite _defaultSprite;
    
    private SaveSlotScreen _saveSlotScreen;

    public int Index { get; private set; }
    public bool DataDeleted { get; private set; }
    public bool IsEmpty => !stats.activeSelf;
    

    public void Initialize(SaveSlotScreen saveSlotScreen, int index)
    {
        // Captured before any Setup call replaces the sprite; if taken later, the "default" would
        // be a planet sprite.
        _defaultSprite = planetIcon.sprite;
        _saveSlotScreen = saveSlotScreen;
        Index = index;
    }

    public void Setup(GameSave gameSave, TimeSave timeSave)
    {
        // A negative playtime counts as a missing save. Only the stats are hidden, and the icon
        // and name are left as they were.
        if (gameSave == null || timeSave == null || timeSave.TotalPlaytime < 0)
        {
            stats.SetActive(false);
            return;
        }
        
        stats.SetActive(true);
            
        // Title and sprite are applied from callbacks, so they may be set at a different time from
        // the text fields below.
        AssetManager.I.Assets.GetPlanetTitle(gameSave.CurrentLevel, title =>
        {
            planetNameText.SetTerm($"Locations/{title}");
        });
        AssetManager.I.Assets.GetPlanetSprite(gameSave.CurrentLevel, sprite =>
        {
            planetIcon.sprite = sprite;
        });
        playtimeText.text = GetPlaytimeText(timeSave);
        dateText.text = timeSave.Date;
        
        // Progress is looked up by slot Index, so Initialize must have run first.
        var percentage = Managers.ProgressTracker.I.GetAllPlanetTotalProgressPercentage(Index);
        completionText.text = Managers.ProgressTracker.FormatPercentageFloat(percentage);
    }

    public void DeleteData()
    {
        stats.SetActive(false);
        planetIcon.sprite = _defaultSprite;
        planetNameText.SetTerm("empty");
        // Read by SaveSlotScreen.UseSaveSlot, so choosing the active slot after deletion restarts
        // the scene instead of continuing.
        DataDeleted = true;
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);

        SoundManager.I.ButtonClick(SoundManager.ButtonType.Select);
        _saveSlotScreen.SetSelectedSaveSlot(this);
    }

    /// <summary>
    /// Picks the shortest format for the duration. For example, 754 seconds gives "12M:34S" and
    /// 3725 seconds gives "1H:02M:05S". Hours come from TotalHours, so 30 hours stays "30H" rather
    /// than wrapping into days.
    /// </summary>
    private string GetPlaytimeText(TimeSave timeSave)
    {
        var time = System.TimeSpan.FromSeconds(timeSave.TotalPlaytime);

        var seconds = time.Seconds;
        var minutes = time.Minutes;
        var hours = (int)time.TotalHours;

        if (time.TotalSeconds < 10)
        {
            return $"{seconds:D1}S";
        }
        if (time.TotalSeconds < 60)
        {
            return $"{seconds:D2}S";
        }
        if (time.TotalMinutes < 10)
        {
            return $"{minutes:D1}M:{seconds:D2}S";
        }
        if (time.TotalMinutes < 60)
        {
            return $"{minutes:D2}M:{seconds:D2}S";
        }
        if (time.TotalHours < 10)
        {
            return $"{hours:D1}H:{minutes:D2}M:{seconds:D2}S";
        }
        return $"{hours:D2}H:{minutes:D2}M:{seconds:D2}S";
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        // A second press on the slot that is already selected commits it; the first press only
        // selects it.
        if (_saveSlotScreen.SelectedSaveSlotElement == this)
        {
            _saveSlotScreen.UseSaveSlot(this);
            return;
        }

        base.OnPointerDown(eventData);
        _saveSlotScreen.MainPlayer.Controls.SelectionController.SetSelectedObject(this);
    }
}
