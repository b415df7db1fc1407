/*
 * Teleports a player to the exit point of a paired teleport when it is selected. Both ends then go
 * on a cooldown that blocks use for 1.5 seconds, and an optional event fires after its own delay.
 * Entering the interaction only shows a billboard prompt, and leaving it releases the prompt.
 */
using UnityEngine;
using Interfaces;
using Rennotra.ProcessManagement;

public class InteractableTeleport : MonoBehaviour, IInteractable, ISelectable
{
    [SerializeField] InteractableTeleport destinationTeleport;
    [SerializeField] Transform exitPoint;

    [SerializeField] TriggerSoundHolder sound;

    [SerializeField] Optional<UnityEventDelayed> onInteraction;

    [SerializeField] Optional<Transform> billboard;
    [SerializeField] Optional<UnityEngine.AddressableAssets.AssetReference> genericUIOverride;

    GenericBillboardController _genericBillboardController;

    readonly ProcessHandle _cooldownProcess = new ProcessHandle("InteractableTeleport/Cooldown");
    readonly ProcessHandle _executionProcess = new ProcessHandle("InteractableTeleport/Execution");

    /// <summary>
    /// One cached wait instance, reused by every cooldown.
    /// </summary>
    readonly WaitForSeconds delay = new WaitForSeconds(1.5f);
    bool _onCooldown;

    private void Awake()
    {
        if (!billboard.Enabled) return;
        _genericBillboardController = Instantiate(AssetManager.I.Assets.GenericBillboardController, (billboard.Value != null) ? billboard.Value : transform);
        _genericBillboardController.Initialize(null, genericUIOverride.Enabled ? genericUIOverride.Value : null);
    }

    public void OnInteractionEnter(Pawn pawn)
    {
        if (pawn is not Player player || _onCooldown) return;

        // The prompt is only shown when the destination and its exit point are assigned.
        if (!destinationTeleport || !destinationTeleport.exitPoint) return;

        if (_genericBillboardController == null) return;

        _genericBillboardController.GetEntity(player);
    }

    public void OnInteractionStay(Pawn pawn)
    {
    }

    public void OnInteractionExit(Pawn pawn)
    {
        if (_genericBillboardController == null) return;
        if (pawn is not Player player) return;
        _genericBillboardController.ReleaseBillboardEntity(player);
    }

    private void SetOnCooldown()
    {
        // An inactive teleport gets no cooldown at all.
        if (!gameObject.activeInHierarchy) return;
        _onCooldown = true;
        AssetManager.I.ProcessManager.Run(_cooldownProcess, DelayCooldown());
    }

    /// <summary>
    /// Disables <see cref="_onCooldown"/> after <see cref="delay"/> 
    /// </summary>
    /// <returns></returns>
    System.Collections.IEnumerator DelayCooldown()
    {
        yield return delay;
        _onCooldown = false;
    }

    public void Select(Pawn pawn)
    {
        if (pawn is not Player player || _onCooldown) return;

        // If the teleport or its exit point are null or not assigned yet, skip.
        if (!destinationTeleport || !destinationTeleport.exitPoint) return;

        if (sound)
            sound.AnimationEventSound();

        player.Teleport(destinationTeleport.exitPoint);

        // Both ends go on cooldown, so a player who arrives at the destination cannot use it again
        // for 1.5 seconds.
        this.SetOnCooldown();
        destinationTeleport.SetOnCooldown();

        // The interaction event runs after its configured delay under its own process handle.
        AssetManager.I.ProcessManager.Run(_executionProcess, DelayExecution());
    }

    System.Collections.IEnumerator DelayExecution()
    {
        yield return new WaitForSeconds(onInteraction.Value.eventDelay);
        onInteraction.Value.action.Invoke();
    }

    public void Deselect()
    {
    }
}
