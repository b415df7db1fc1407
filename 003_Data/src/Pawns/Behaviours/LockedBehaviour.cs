/*
 * Removes the NPC from the level's active pawns while this behaviour is current, re-adds it in
 * OnDestroy, and ignores all damage.
 */
namespace Pawns.Behaviours
{
    public class LockedBehaviour : NPCBehaviour
    {
        public override void Initialize(NPC npc)
        {
            base.Initialize(npc);
            npc.Level.RemoveActivePawn(npc);
        }

        public override void OnDestroy()
        {
            Npc.Level.AddActivePawn(Npc);
        }

        public override void OnDamaged(Pawn attacker) { }
    }
}
