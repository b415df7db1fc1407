/*
 * Kills a pawn that enters or stays inside this trigger, then fires a configured event. Both
 * physics callbacks skip colliders on the billboard layer, find the Pawn on the collider or its
 * parents, and pass it to Execute. Execute checks the pawn's type, whether it is alive and god
 * mode before killing it and invoking the event, either at once or after a delay.
 */
using System.Collections;
using UnityEngine;

public class DeathTrigger : MonoBehaviour
{
    [Space]
    [SerializeField] private PawnType compatiblePawns = PawnType.Player;
    [SerializeField] private UnityEventDelayed onPawnDeath;

    public void OnTriggerEnter(Collider other)
    {
        if (AssetManager.I.Assets.Layers.billboard.LayerMaskContainsLayer(other.gameObject.layer))
        {
            return;
        }

        Execute(other.GetComponentInParent<Pawn>());
    }

    public void OnTriggerStay(Collider other)
    {
        if (AssetManager.I.Assets.Layers.billboard.LayerMaskContainsLayer(other.gameObject.layer))
        {
            return;
        }

        Execute(other.GetComponentInParent<Pawn>());
    }

    private void Execute(Pawn pawn)
    {
        if (!pawn || !compatiblePawns.HasFlag(pawn.Data.Type) || !pawn.State.Alive)
        {
            return;
        }

        if (pawn is Player && DebugPanel.godModeEnabled)
            return;

        pawn.Kill(AttackType.None);

        if (onPawnDeath.eventDelay <= 0f)
        {
            onPawnDeath.action.Invoke();
        }
        else
        {
            // The delayed event runs as a coroutine on this component, so disabling or destroying
            // its GameObject before the wait ends means the event never fires.
            StartCoroutine(RoutineExecutionDelayed());
        }

        IEnumerator RoutineExecutionDelayed()
        {
            yield return new WaitForSeconds(onPawnDeath.eventDelay);
            onPawnDeath.action.Invoke();
        }
    }
}
