/*
 * Serialized lists of pawn data, skins and gladiator objects, with private helpers that prune or
 * empty them.
 */
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class SoundDesignTool: MonoBehaviour
{
    [SerializeField] private List<PawnData> _pawnDatas;

    [SerializeField] private List<PawnSkin> _pawns;
    [SerializeField] private List<GameObject> _gladiators;

    private void SortExisting()
    {
        // The loop iterates a ToList copy so that _gladiators can be modified inside it. Each
        // gladiator whose child AnimatorEventHandler object also has a GladiatorAudio is removed.
        foreach (var gladiator in _gladiators.ToList())
        {
            if (gladiator.GetComponentInChildren<AnimatorEventHandler>().TryGetComponent(out GladiatorAudio g))
            {
                _gladiators.Remove(gladiator);
                Debug.Log($"{gladiator} removed");
            }
        }
    }

    private void SortGladiators()
    {
    }

    private void NukeList<T>(List<T> getList) where T : Object
    {
        // Returns early on null or empty; TrimExcess then releases the capacity of the cleared
        // list.
        if (getList.IsNullOrEmpty()) return;
        getList.Clear();
        getList.TrimExcess();
    }
}
