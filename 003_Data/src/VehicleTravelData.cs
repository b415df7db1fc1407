/*
 * Asset holding a single ResourceInfo travel cost, set in the inspector.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "VehicleTravelData", menuName = "Data/Vehicle Traversal", order = 105)]
public class VehicleTravelData : ScriptableObject
{
    [SerializeField] public ResourceInfo travelCost;

    public ResourceInfo TravelCost => travelCost;
}
