/*
 * Tracks a hold on a button through one named process. A Performed callback starts a realtime wait
 * of HoldDuration under the process handle. Any other phase, or OnDestroy, kills it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using Process = Rennotra.ProcessManagement.Process;
using ProcessHandle = Rennotra.ProcessManagement.ProcessHandle;

namespace UI.PerPlayerUI
{
  public class BoosterScreenListener
  {
    /// <summary>
    /// Seconds of real time; WaitForSecondsRealtime ignores Time.timeScale, so a paused game does
    /// not stretch the hold.
    /// </summary>
    private const float HoldDuration = 0.35f;

    private readonly Player _player;
    private readonly PlayerCanvas _playerCanvas;

    private readonly Rennotra.ProcessManagement.ProcessManager _processManager;
    /// <summary>
    /// One handle is shared, so Run and Kill always address the same process.
    /// </summary>
    private readonly ProcessHandle _openBoosterScreenProcess = new ProcessHandle("BoosterScreenListener/Open");

    public BoosterScreenListener(Player player, PlayerCanvas playerCanvas)
    {
      _player = player;
      _playerCanvas = playerCanvas;

      _processManager = AssetManager.I.ProcessManager;

      AddListener();
    }

    /// <summary>
    /// This is not a MonoBehaviour, so the owner has to call this to stop a pending wait.
    /// </summary>
    public void OnDestroy()
    {
      _processManager.Kill(_openBoosterScreenProcess);
    }

    private void AddListener()
    {
    }

    private void OnButtonRight(InputAction.CallbackContext context)
    {
      if (context.phase == InputActionPhase.Performed)
      {
        _processManager.Run(_openBoosterScreenProcess, OpenBoosterScreenProcess());
      }
      else
      {
        // Releasing early reports a phase other than Performed, which kills the wait before
        // HoldDuration passes.
        _processManager.Kill(_openBoosterScreenProcess);
      }
    }

    private IEnumerator OpenBoosterScreenProcess()
    {
      yield return new WaitForSecondsRealtime(HoldDuration);
    }
  }
}
