/*
 * Holds resource types with amounts and applies them to the saved resources: AddValues adds each
 * amount, while ResetToValues clears each listed type and then adds the amounts.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "DebugResourceSetter", menuName = "Data/DebugResourceSetter", order = 10001)]
public class DebugResourceSetter : ScriptableObject
{
    [Serializable]
    private class DebugResource
    {
        public ResourceType type;
        public int          amount;
    }

    [SerializeField] private DebugResource[] resources;

    public void AddValues()
    {
        if (resources.IsNullOrEmpty())
            return;
        
        foreach (var r in resources)
        {
            SaveManager.I.Resources.AddResource(r.type, r.amount, true, true, true);
        }
    }

    public void ResetToValues()
    {
        if (resources.IsNullOrEmpty())
            return;

        foreach (var r in resources)
        {
            // Only listed types are cleared, and a type listed twice is cleared twice, then both
            // its amounts are added, for example 5 and 3 give 8.
            SaveManager.I.Resources.ClearResource(r.type);
        }
        AddValues();
    }
}
