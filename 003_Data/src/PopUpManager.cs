/*
 * Queues, opens and stacks pop-ups. PopUps caches one instance per type, loaded by type name
 * through AssetManager on first use. A single sequence coroutine on GameUI opens the head of
 * _currentPopUpSequence, waits while Paused, then waits until that pop-up closes or sets Skip, and
 * removes the entry before moving on. PopUpOpened and PopUpClose keep _activePopUps as a stack
 * whose newest entry sorts one order above the previous top.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PopUpManager : MonoBehaviour
{
  public Dictionary<PopUpType, PopUp> PopUps { get; private set; } = new();

  private readonly List<PopUpSequenceData> _currentPopUpSequence = new();
  private readonly List<PopUp> _activePopUps = new();
  public bool Paused { get; private set; }
  private Coroutine _popupSequenceCoroutine;

  /// <summary>
  /// Dictionary.Add throws if this type is already cached.
  /// </summary>
  public PopUp AddPopUpInstance(PopUpType type, PopUp instance)
  {
    PopUps.Add(type, instance);
    return instance;
  }

  public void Pause(bool value = true)
  {
    if (Paused == value)
      return;

    // A change in either direction closes the opened head pop-up; while Paused, the sequence also
    // holds before opening the next one.
    Paused = value;
    CloseActivePopUp();
  }

  //Add a pop up to the sequence
  public void AddPopUpToSequence(PopUpType popUpType, float delay = 0.1f, Action<PopUp> onLoaded = null, int orderInLayer = 0)
  {
    // While a sequence runs, new entries join its queue and queued types are not repeated, except
    // PrestigeCollectPopUp; otherwise a new sequence starts after delay.
    if (_popupSequenceCoroutine != null)
    {
      if (popUpType != PopUpType.PrestigeCollectPopUp &&
        _currentPopUpSequence.Any(x => x.PopUpType == popUpType))
        return;

      _currentPopUpSequence.Add(new PopUpSequenceData(popUpType, onLoaded, orderInLayer));
    }
    else
    {
      var popUps = new List<PopUpSequenceData>
      {
        new(popUpType, onLoaded, orderInLayer)
      };

      PopUpSequence(popUps, delay);
    }

    // This is switched on for every call, including dropped duplicates; the sequence switches it
    // off after each pop-up finishes.
    SoundManager.I.Music.PopUpAudioSwitch(true);
  }

  public void RemovePopUpFromSequence(PopUpType popUpType)
  {
    for (int i = 0; i < _currentPopUpSequence.Count; i++)
    {
      if (popUpType == _currentPopUpSequence[i].PopUpType)
      {
        _currentPopUpSequence.RemoveAt(i);
      }
    }
  }

  private void PopUpSequence(List<PopUpSequenceData> popUps, float delayBeforeStart = 0)
  {
    if (popUps.Count < 1)
      return;

    _currentPopUpSequence.AddRange(popUps);
    // The coroutine runs on GameUI rather than on this component, so it is started and stopped
    // through GameUI.I.
    _popupSequenceCoroutine = GameUI.I.StartCoroutine(PopUpSequenceCoroutine());

    IEnumerator PopUpSequenceCoroutine()
    {
      yield return new WaitForSecondsRealtime(delayBeforeStart);

      var waitForSeconds = new WaitForSecondsRealtime(0.5f);

      while (_currentPopUpSequence.Count > 0)
      {
        yield return new WaitWhile(() => Paused);

        var pop = _currentPopUpSequence[0].PopUpType;
        // The head entry is kept so the removal at the end only drops it if it is still at the
        // head, not when CloseActivePopUp or RemovePopUpFromSequence already changed the queue.
        var current = _currentPopUpSequence[0];

        bool waitForLoad = true;

        OpenPopUp(pop, () =>
        {
          waitForLoad = false;
        }, _currentPopUpSequence[0].OnLoaded, false, _currentPopUpSequence[0].OrderInLayer);

        // An uncached type loads asynchronously, so the loop waits for the onOpen callback from
        // OpenPopUp or LoadPopUp.
        yield return new WaitWhile(() => waitForLoad);

        var popUp = PopUps[pop];

        yield return new WaitWhile(() => WaitForNext(popUp));

        SoundManager.I.Music.PopUpAudioSwitch(false);

        var next = PopUpType.None;

        // next stays None for the last entry, so the 0.5 second gap also runs after the final
        // pop-up unless it is RewardReceived.
        if (_currentPopUpSequence.Count > 1)
          next = _currentPopUpSequence[1].PopUpType;

        //To cover the case in which we have different popups of the same type in a sequence, we add a delay
        //of 0.5 seconds, we don't do that if the VipDaily is next popUp in sequence or the popUp sent is a RewardReceived popUp
        if (next != pop && next != PopUpType.VIPDaily && pop != PopUpType.RewardReceived)
          yield return waitForSeconds;

        if (_currentPopUpSequence.Count > 0 && _currentPopUpSequence[0] == current)
          _currentPopUpSequence.RemoveAt(0);
      }

      // This is cleared so the next AddPopUpToSequence starts a new sequence.
      _popupSequenceCoroutine = null;
    }
  }

  /// <summary>
  /// The sequence keeps waiting only while the pop-up is open and Skip is not set; CollectPopUp
  /// sets Skip to hand over to a following pop-up of its type.
  /// </summary>
  private bool WaitForNext(PopUp popUp)
  {
    if (!popUp.Opened)
      return false;

    if (popUp.Skip)
      return false;

    return true;
  }

  public void OpenPopUp(PopUpType popUpType, Action onOpen = null, Action<PopUp> onLoaded = null, bool onTop = false, int orderInLayer = 0)
  {
    if (PopUps.ContainsKey(popUpType))
    {
      var popUp = PopUps[popUpType];
      // A pop-up already on the active stack is not reopened; onOpen is still called.
      if (_activePopUps.Contains(popUp))
      {
        onOpen?.Invoke();
        return;
      }

      // onLoaded runs before Open so callers can configure the instance first.
      onLoaded?.Invoke(popUp);

      popUp.Open(onTop, orderInLayer);
      onOpen?.Invoke();
    }
    else
    {
      LoadPopUp(popUpType, onTop, onOpen, onLoaded, orderInLayer);
    }
  }

  private void OpenPopUpOnTop(PopUpType popUpType)
  {
    OpenPopUp(popUpType);
  }

  public void LoadPopUp(PopUpType popUpType, bool onTop = false, Action onOpen = null, Action<PopUp> onLoaded = null, int orderInLayer = 0)
  {
    AssetManager.LoadAsset<PopUp>(popUpType.ToString(), (popUpAsset) =>
    {
      // The new instance is parented under this manager and initialized before it is cached and
      // opened.
      var popUp = Instantiate(popUpAsset, transform);
      popUp.Initialize(this);

      PopUps.Add(popUpType, popUp);

      onLoaded?.Invoke(popUp);

      popUp.Open(onTop, orderInLayer);
      onOpen?.Invoke();
    });
  }

  public void PopUpOpened(PopUp popUp)
  {
    //Override the highest activePopUps popup
    var order = _activePopUps.Count > 0 ? _activePopUps[0].Canvas.sortingOrder : 0;
    // Index 0 is the top: with the top at sortingOrder 3 the new pop-up gets 4, and with none
    // active it gets 1.
    popUp.Canvas.overrideSorting = true;
    popUp.Canvas.sortingOrder = order + 1;
    _activePopUps.Insert(0, popUp);
  }

  public void PopUpClose(PopUp popUp)
  {
    if (!_activePopUps.Contains(popUp))
      return;

    _activePopUps.Remove(popUp);
    // The order is reset so a later reopen stacks again from the current top.
    popUp.Canvas.sortingOrder = 0;
    popUp.Canvas.overrideSorting = false;
  }

  public PopUpSequenceData NextPopUpInSequence()
  {
    if (_currentPopUpSequence.Count > 1)
    {
      return _currentPopUpSequence[1];
    }

    return null;
  }

  private void CloseActivePopUp()
  {
    if (_currentPopUpSequence.Count < 1)
      return;

    var type = _currentPopUpSequence[0].PopUpType;
    // Returns early if the head entry's pop-up has not finished loading.
    if (!PopUps.TryGetValue(type, out var popUp))
      return;

    // A loaded but closed head entry is left in the queue.
    if (!popUp.Opened)
      return;

    popUp.Close();
    // Removing the entry here makes the coroutine's own head check skip a second removal.
    _currentPopUpSequence.RemoveAt(0);

    if (_currentPopUpSequence.Count < 1)
    {
      // The coroutine is stopped only when the queue is empty; otherwise the running loop goes on
      // to the new head once any pause ends.
      if (_popupSequenceCoroutine != null)
        GameUI.I.StopCoroutine(_popupSequenceCoroutine);
      _popupSequenceCoroutine = null;
    }
  }

  /// <summary>
  /// Each queue entry holds the type, the callback run on the instance before it opens, and the
  /// sorting order passed to Open.
  /// </summary>
  public class PopUpSequenceData
  {
    public readonly PopUpType PopUpType;
    public readonly Action<PopUp> OnLoaded;
    public readonly int OrderInLayer;

    public PopUpSequenceData(PopUpType popUpType, Action<PopUp> onLoaded, int orderInLayer = 0)
    {
      PopUpType = popUpType;
      OnLoaded = onLoaded;
      OrderInLayer = orderInLayer;
    }
  }
}
