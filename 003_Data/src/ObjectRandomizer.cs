/*
 * Turns on a random subset of up to activeObjectCount objects from the list and turns off the
 * rest. This happens once, at Awake or Start as randomizationType picks, or on a manual call;
 * later calls do nothing unless forced. With useSystemRandom, Unity's global random generator is
 * seeded from the time and its earlier state restored afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ObjectRandomizer : MonoBehaviour
{
    [SerializeField] private int                activeObjectCount = 1;
    [SerializeField] private bool               useSystemRandom;
    [SerializeField] private List<GameObject>   objects = new List<GameObject>();

    [SerializeField] private RandomizeOn        randomizationType;

    public List<GameObject>                     Objects { get { return objects; } }

    private List<int>                           previousIndexes = new List<int>();
    /// <summary>
    /// Once set, unforced calls return at once.
    /// </summary>
    private bool                                randomized;

    private void Awake()
    {
        Randomize(RandomizeOn.Awake);
    }

    private void Start()
    {
        Randomize(RandomizeOn.Start);
    }

    public void Randomize(RandomizeOn type)
    {
        // Calling with Manually while randomizationType is Manually runs an unforced pass, so it
        // still does nothing after the first pass.
        if (type == randomizationType)
            Randomize();
    }

    public void Randomize(bool forced = false, bool dontRepeat = false)
    {
        if (randomized && !forced)
            return;

        randomized = true;

        Random.State state = useSystemRandom ? Random.state : new Random.State();

        if (useSystemRandom)
            Random.InitState(Mathf.RoundToInt(Time.time * 10));

        
        // A null result disables every object and clears the record used by dontRepeat.
        previousIndexes = GetRandomIndexes(dontRepeat);
        EnableObjectsByIndexes(previousIndexes);
        
        if (useSystemRandom)
            Random.state = state;
        
    }

    private List<int> GetRandomIndexes(bool dontRepeat = false)
    {
        // With no objects or a count of zero, null is returned and every object ends up inactive.
        if (objects.Count == 0 || activeObjectCount == 0) return null;
        
        var availableIndexList = new List<int>(objects.Count);

        for (int i = 0; i < objects.Count; i++)
        {
            availableIndexList.Add(i);
        }
        
        // Last picks are removed only when more indexes than that exist. With 5 objects and
        // previous {1,3}, {0,2,4} remain.
        if (dontRepeat && previousIndexes != null && availableIndexList.Count > previousIndexes.Count)
        {
            availableIndexList.RemoveAll(x => previousIndexes.Contains(x));
        }

        // Random entries are dropped until at most activeObjectCount remain, so ascending order is
        // kept. A negative count empties the list.
        while (availableIndexList.Count > 0 && availableIndexList.Count > activeObjectCount)
        {
            availableIndexList.RemoveAt(Random.Range(0, availableIndexList.Count));
        }
        return availableIndexList;
    }

    public void EnableObjectsByIndexes(List<int> objectIndexes)
    {
        // Disable all first
        for (var i = objects.Count - 1; i >= 0; i--)
        {
            var obj = objects[i];

            if (obj != null)
            {
                obj.SetActive(false);
            }
        }

        if (objectIndexes != null)
        {
            for (var i = objectIndexes.Count - 1; i >= 0; i--)
            {
                var randomIndex = objectIndexes[i];
                // Out-of-range indexes yield null and are skipped.
                var toEnable = objects.ElementAtOrDefault(randomIndex);

                if (toEnable != null)
                {
                    toEnable.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Same as EnableObjectsByIndexes with one index: all off, then the one at index on if it
    /// exists.
    /// </summary>
    public void EnableObjectByIndex(int index)
    {
        for (var i = objects.Count - 1; i >= 0; i--)
        {
            var obj = objects[i];

            if (obj != null)
            {
                obj.SetActive(false);
            }
        }

        var toEnable = objects.ElementAtOrDefault(index);

        if (toEnable != null)
        {
            toEnable.SetActive(true);
        }
    }

    public enum RandomizeOn
    {
        Manually,
        Awake,
        Start,
    }
}
