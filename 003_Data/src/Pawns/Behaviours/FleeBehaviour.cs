/*
 * Picks a flee destination within a single late update and hands over at once to
 * ApproachPositionBehaviour. It casts DirectionCount rays around the skin center's up axis,
 * starting from the direction pointing away from the threat, and shifts each ray by a random
 * angle. The first ray that hits nothing is used at its full length; if every ray hits, the hit
 * point farthest from the threat wins.
 */
using UnityEngine;

namespace Pawns.Behaviours
{
    public class FleeBehaviour : NPCBehaviour
    {
        private readonly Vector3 _fleePoint;
        private const int DirectionCount = 7;
        private Vector3 _fleeDestination;

        public FleeBehaviour(Pawn pawn)
        {
            // The threat point is the pawn's skin center when a skin is set, and its transform
            // position otherwise.
            _fleePoint = pawn.SkinSet ? pawn.Skin.CenterPoint.position : pawn.transform.position;
        }

        public override void OnLateUpdate(float deltaTime)
        {
            var directionWithBestDistanceIndex = 0;
            var longestFleePointDistance = 0f;
            var raycastHits = new RaycastHit[DirectionCount];
            // Ground and pawn layers are excluded, so only other geometry can block a flee ray.
            var collisionLayer = ~(AssetManager.I.Assets.Layers.ground | AssetManager.I.Assets.Layers.pawn | AssetManager.I.Assets.Layers.pawnSkin);
            var calculatedDistance = NpcBehaviourData.FleeDistanceRange.GetRandom();
            var centerTransform = Npc.Skin.CenterPoint;
            var centerPosition = centerTransform.position;
            var centerUp = centerTransform.up;
            var directionTowardsFleePoint = (centerPosition - _fleePoint).AlignWithNormal(centerUp);
            // 360 / 7 gives about 51.4 degrees between rays; ray 0 points straight away from the
            // threat before its random offset.
            var rotationAngle = 360f / DirectionCount;
            
            for (var i = 0; i < DirectionCount; i++)
            {
                var direction = Quaternion.AngleAxis((i * rotationAngle) + NpcBehaviourData.FleeAngleRange.GetRandom(), centerUp) * directionTowardsFleePoint;
                
                if (Physics.Raycast(centerPosition, direction, out raycastHits[i], calculatedDistance, collisionLayer, QueryTriggerInteraction.Ignore))
                {
                    var distanceToFleePointSqr =  (raycastHits[i].point - _fleePoint).sqrMagnitude;
                    // Distances are compared squared. The best distance starts at 0, so any hit
                    // farther than the threat itself replaces index 0.
                    if (distanceToFleePointSqr <= longestFleePointDistance)
                        continue;
                    
                    directionWithBestDistanceIndex = i;
                    longestFleePointDistance = distanceToFleePointSqr;
                    
                    continue;
                }

                _fleeDestination = centerPosition + direction * calculatedDistance;
                Npc.SetBehaviour(new ApproachPositionBehaviour(_fleeDestination));
                
                return;
            }

            // Reached only when all seven rays hit something. If no hit was farther than zero,
            // index 0 is used.
            _fleeDestination = raycastHits[directionWithBestDistanceIndex].point;
            Npc.SetBehaviour(new ApproachPositionBehaviour(_fleeDestination));
        }
    }
}
