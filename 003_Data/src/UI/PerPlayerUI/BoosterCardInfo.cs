/*
 * Shows a player's level, experience progress and whether booster upgrades are waiting. Initialize
 * stores the player and, outside tutorial levels, sets the control hint and subscribes the redraw
 * methods to level, experience, upgrade and removal events. Setup redraws everything through
 * ResetInfo. OnDestroy removes the same four handlers; removing a delegate that was never added
 * does nothing, so a card disabled in the tutorial still unsubscribes cleanly.
 */
using Data.Repositories.BoosterRepository.Boosters;
using InputManagement;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.PerPlayerUI
{
  public class BoosterCardInfo : MonoBehaviour
  {
    [SerializeField] private GameObject standaloneControls;
    [SerializeField] private GameObject defaultControls;
    [SerializeField] private TextMeshProUGUI standaloneControlsText;
    [SerializeField] private TextMeshProUGUI defaultControlsText;
    [SerializeField] private TextMeshProUGUI levelText;
    [SerializeField] private Image progressBar;
    [SerializeField] private GameObject levelUpContent;
    [Space] [SerializeField] private Animator animator;

    /// <summary>
    /// Set by Initialize and read by every other method, so Initialize must run before Setup or any
    /// event.
    /// </summary>
    private Player _player;

    public void Initialize(Player player)
    {
      _player = player;

      // If TutorialLevel, disable
      if (_player.Level is global::World.Tutorial.TutorialLevel)
      {
        // Returning here skips the control text and all event subscriptions.
        gameObject.SetActive(false);
        return;
      }

      HandleControlText();

      _player.Attributes.OnLevelChanged += SetLevel;
      _player.Attributes.OnExperienceChanged += SetProgress;
      _player.Boosters.OnBoosterUpgradesGenerated += SetLevelUpAvailable;
      // OnDestroy removes this handler along with the others.
      _player.Boosters.OnBoosterRemoved += PlayRemoveCardAnimation;
    }

    /// <summary>
    /// The argument is not used; the player stored by Initialize is redrawn.
    /// </summary>
    public void Setup(Player player)
    {
      ResetInfo();
    }

    /// <summary>
    /// The canvas-wide level-up text and this card's own content both follow HasUpgradeBoosters, so
    /// they are always shown or hidden together.
    /// </summary>
    public void SetLevelUpAvailable()
    {
      _player.PlayerCanvas.ToggleLevelUpText(_player.Boosters.HasUpgradeBoosters);
      levelUpContent.SetActive(_player.Boosters.HasUpgradeBoosters);
    }

    /// <summary>
    /// Does nothing in the tutorial, in the level with index -2001, when the user reference is
    /// gone, or when the user is not on keyboard and mouse.
    /// </summary>
    public void OpenBoosterScreenButton()
    {
      if (LevelManager.I.CurrentLevel is global::World.Tutorial.TutorialLevel ||
          LevelManager.I.CurrentLevel.Index == GameManager.MENU_LEVEL_INDEX) return;
      if (!_player.User.TryGetTarget(out var user)) return;
      if (user.PCDeviceType != PCDeviceType.Keyboard) return;

      // With upgrades pending the player goes straight to choosing one; otherwise the plain card
      // screen opens.
      _player.PlayerCanvas.Screens.Open(
        _player.Boosters.HasUpgradeBoosters ? PlayerScreenType.SelectBoosterScreen : PlayerScreenType.BoosterCardScreen,
        true);
    }

    private void OnDestroy()
    {
      _player.Attributes.OnLevelChanged -= SetLevel;
      _player.Attributes.OnExperienceChanged -= SetProgress;
      _player.Boosters.OnBoosterUpgradesGenerated -= SetLevelUpAvailable;
      _player.Boosters.OnBoosterRemoved -= PlayRemoveCardAnimation;
    }

    /// <summary>
    /// Called by Setup and after a booster is removed, so the card matches the player's current
    /// state.
    /// </summary>
    private void ResetInfo()
    {
      SetLevelUpAvailable();
      SetProgress();
      SetLevel();
    }

    private void SetProgress()
    {
      // Unity clamps Image.fillAmount to the 0–1 range.
      progressBar.fillAmount = _player.Attributes.GetCurrentLevelProgress();
    }

    private void SetLevel()
    {
      levelText.text = $"{_player.Attributes.Level}";
    }

    private void HandleControlText()
    {
      // The result is ignored, so user stays at its default when the target is gone.
      _player.User.TryGetTarget(out var user);

      // The standalone layout is always used here; the default layout is always hidden.
      standaloneControls.SetActive(true);
      defaultControls.SetActive(false);

      // The ?? keeps the label an empty string when no sprite string is found.
      standaloneControlsText.text = InputSpriteHandler.GetSpriteString(user, "BoosterCards") ?? "";
    }

    /// <summary>
    /// The removed record is not read; the whole card is redrawn and the Show trigger played.
    /// </summary>
    private void PlayRemoveCardAnimation(BoosterRecord boosterRecord)
    {
      ResetInfo();
      animator.SetTrigger(AnimHash.Show);
    }
  }
}
