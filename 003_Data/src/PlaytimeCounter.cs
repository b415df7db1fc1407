/*
 * Keeps a saved total play time in seconds as a scene singleton. Initialize loads the saved total
 * and subscribes Unpause to the start-game event. Update then adds unscaled frame time while
 * unpaused and the game has started, saving after every change. A value of -1 means play has not
 * started; Unpause turns it into 0 and Clear sets it back to -1 and pauses.
 */
using System;
using UnityEngine;

public class PlaytimeCounter : MonoBehaviour
{
    #region Variables & Fields
    public static PlaytimeCounter I;
	/// <summary>
	/// Acts as a sentinel: HasStartedPlaying stays false until Unpause sets the total to 0.
	/// </summary>
	[SerializeField] private float _totalPlaytime = -1;
    private bool _paused = true;
    #endregion

    #region Properties
    public float TotalPlaytime => _totalPlaytime;
    public bool HasStartedPlaying => _totalPlaytime >= 0;
    #endregion

    #region Unity Methods
    /// <summary>
    /// Keeps the first instance; any later one destroys its whole GameObject.
    /// </summary>
    private void Awake()
	{
		if (I)
		{
			Destroy(gameObject);
			return;
		}

		I = this;
    }

	private void OnDestroy()
	{
		EventManager.Events.StartGameSequenceFinished.RemoveListener(Unpause);

		if (I == this)
		{
			I = null;
		}
    }
	#endregion

	#region Essentials
	public void Initialize()
	{
        EventManager.Events.StartGameSequenceFinished.AddListener(Unpause);
        _totalPlaytime = SaveManager.I.Time.TotalPlaytime;
    }

	public void Pause() => _paused = true;
	public void Unpause()
	{
        if (_totalPlaytime < 0)
        {
            Set(0);
        }

        _paused = false;
    }

	public void Clear()
	{
        Set(-1);
        Pause();
    }

    /// <summary>
    /// Examples: 7 s gives "7S", 45 s gives "45S", 3725 s gives "1H:02M:05S". Hours come from
    /// TotalHours, so full days roll into the hour count.
    /// </summary>
    public string GetText()
    {
        var t = TimeSpan.FromSeconds(TotalPlaytime);
        int seconds = t.Seconds;
        int minutes = t.Minutes;
        int hours = (int)t.TotalHours;

        if (t.TotalSeconds < 10) return $"{seconds:D1}S";
        if (t.TotalSeconds < 60) return $"{seconds:D2}S";

        if (t.TotalMinutes < 10) return $"{minutes:D1}M:{seconds:D2}S";
        if (t.TotalMinutes < 60) return $"{minutes:D2}M:{seconds:D2}S";
            
        if (t.TotalHours   < 10) return $"{hours:D1}H:{minutes:D2}M:{seconds:D2}S";
        return $"{hours:D2}H:{minutes:D2}M:{seconds:D2}S";
    }

	private void Update()
	{
		if(_paused || !GameManager.I.GameStarted)
		{
			return;
		}

		// Uses unscaled time so changes to Time.timeScale don't slow the count; the save is
		// written on every counted frame.
		Add(Time.unscaledDeltaTime);
	}
	#endregion

	#region Helpers
	private void Set(float amount)
	{
		_totalPlaytime = amount;
		Save();
	}

	private void Add(float amount)
	{
		_totalPlaytime += amount;
		Save();
	}

	private void Save()
	{
		SaveManager.I.Time.TotalPlaytime = _totalPlaytime;
		SaveManager.I.Time.Save();
	}
    #endregion
}
