/*
 * Detects a gamepad combo in one of two modes chosen by gamepadButtonPressSequence and raises
 * OnComboPerformed when it completes. In press mode the actions in gamepadSequence must be
 * performed in order within a realtime window. In hold mode every action in gamepadHoldSequence
 * must be held at the same time. Initialize subscribes OnActionTriggered to the player's controls
 * for the active mode's list, and OnActionTriggered routes each input phase to the press, hold or
 * release handler. Those handlers share the sequence index and the held-button list. Destroy stops
 * the window timer and removes the input and combo listeners, so Initialize must run first.
 */
using System;
using System.Collections.Generic;
using Rennotra.ProcessManagement;
using UnityEngine;
using UnityEngine.InputSystem;
using Gamepad = UnityEngine.InputSystem.Gamepad;

[System.Serializable]
public class InputComboHandler
{
	[SerializeField]
	protected float            gamepadSequencePeriod = 10f;
	[SerializeField] 
	protected List<string>     gamepadSequence       = new List<string>();
	[SerializeField]
	protected bool             gamepadButtonPressSequence;
	[SerializeField]
	protected List<string>     gamepadHoldSequence  = new List<string>();
	[SerializeField]
	protected List<string>     gamepadInputIgnore  = new List<string>();
	[SerializeField]
	protected string           processName = "InputComboHandler/GamepadPeriodProcess";
    
	public event Action OnComboPerformed;

	protected Player _player;
	/// <summary>
	/// Position in gamepadSequence of the next expected press.
	/// </summary>
	protected int  _gamepadSequenceIndex;

    
	protected ProcessManager _processManager;
	protected ProcessHandle  _gamepadPeriodProcess;
	/// <summary>
	/// Actions currently held in hold mode, with each action stored once.
	/// </summary>
	protected readonly List<string> _gamepadCurrentHoldButtons = new List<string>();
    
	public void Initialize(Player player, Action onComboPerformed)
	{
		_player         = player;
		_processManager = AssetManager.I.ProcessManager;

		// The handle is created here because Destroy and the press handler pass it to the process
		// manager.
		_gamepadPeriodProcess = new ProcessHandle(processName);
        
		AddInputListeners();
        
		OnComboPerformed += onComboPerformed;
	}

	public void Destroy()
	{
		_processManager.Kill(_gamepadPeriodProcess);
		RemoveInputListeners();
		RemoveComboPerformedListeners();
	}

	protected void RemoveComboPerformedListeners()
	{
		foreach (Delegate d in OnComboPerformed.GetInvocationList())
			OnComboPerformed -= (Action)d;
	}
    
	public void AddInputListeners()
	{
		// RemoveInputListeners picks its list the same way, so the flag must not change between
		// adding and removing for the same listeners to be removed.
		List<string> sequence = gamepadButtonPressSequence ? gamepadSequence : gamepadHoldSequence;
		foreach (string inputActionString in sequence)
		{
			_player.Controls.AddListener(inputActionString, OnActionTriggered);
		}
	}
    
	public void RemoveInputListeners()
	{
		List<string> sequence = gamepadButtonPressSequence ? gamepadSequence : gamepadHoldSequence;
		foreach (string inputActionString in sequence)
		{
			_player.Controls.RemoveListener(inputActionString, OnActionTriggered);
		}
	}

	protected void OnActionTriggered(InputAction.CallbackContext context)
	{
		// Started counts as a hold, Performed as a press and Canceled as a release; any other
		// phase is ignored.
		switch (context.phase)
		{
			case InputActionPhase.Performed:
				OnButtonPressed(context.action.name);
				break;
			case InputActionPhase.Started:
				OnButtonHold(context.action.name);
				break;
			case InputActionPhase.Canceled:
				OnButtonUp(context.action.name);
				break;
		}
	}

	public void OnButtonPressed(string inputActionString)
	{
		if (!gamepadButtonPressSequence)
			return;

		if (gamepadSequence.IsNullOrEmpty())
			return;

		if (gamepadInputIgnore.Contains(inputActionString))
			return;

		// With sequence A,B,C: A moves the index to 1 and starts the timer, B moves it to 2, and C
		// moves it to 3, which fires the combo. A wrong press resets the index to 0 and stops the
		// timer, and that press does not count as a new first step.
		if (_gamepadSequenceIndex < gamepadSequence.Count)
		{
			if (gamepadSequence[_gamepadSequenceIndex] == inputActionString)
			{
				_gamepadSequenceIndex++;

				if (!_processManager.Running(_gamepadPeriodProcess))
				{
					_processManager.Run(_gamepadPeriodProcess, WaitRoutine());
				}
			}
			else
			{
				_gamepadSequenceIndex = 0;

				_processManager.Kill(_gamepadPeriodProcess);
			}
		}

		// Reaching the end stops the timer before resetting, so WaitRoutine cannot reset a later
		// attempt.
		if (_gamepadSequenceIndex >= gamepadSequence.Count)
		{
			_processManager.Kill(_gamepadPeriodProcess);
			_gamepadSequenceIndex = 0;
			OnComboPerformed?.Invoke();
		}
	}

	public void OnButtonHold(string inputActionString)
	{
		if (gamepadButtonPressSequence)
			return;

		if (gamepadHoldSequence.IsNullOrEmpty())
			return;

		if (gamepadInputIgnore.Contains(inputActionString))
			return;

		if (!_gamepadCurrentHoldButtons.Contains(inputActionString))
			_gamepadCurrentHoldButtons.Add(inputActionString);

		if (_gamepadCurrentHoldButtons.IsNullOrEmpty())
			return;

		// Counts held actions that belong to the hold set. With the set L,R, starting L gives 1
		// and stops here; starting R gives 2 and fires.
		var sum = 0;
		for (var i = 0; i < _gamepadCurrentHoldButtons.Count; i++)
			if (gamepadHoldSequence.Contains(_gamepadCurrentHoldButtons[i]))
				sum++;

		if (sum < gamepadHoldSequence.Count)
			return;

		// Clearing means the combo fires again only after the buttons produce new Started phases.
		_gamepadCurrentHoldButtons.Clear();
		OnComboPerformed?.Invoke();
	}

	public void OnButtonUp(string inputActionString)
	{
		if (gamepadButtonPressSequence)
			return;
        
		if (gamepadInputIgnore.Contains(inputActionString))
			return;
        
		_gamepadCurrentHoldButtons.Remove(inputActionString);
	}
    
	private System.Collections.IEnumerator WaitRoutine()
	{
		// Realtime wait, so time scale changes such as pausing do not stretch the window.
		yield return new WaitForSecondsRealtime(gamepadSequencePeriod);
		_gamepadSequenceIndex = 0;
	}
}
