using UnityEngine;

/// <summary>
/// Settings for the shared number formatting in <see cref="MathExt"/>. AssetManager calls
/// Initialize at start-up, which hands these settings to MathExt; until then MathExt uses the same
/// defaults.
/// </summary>
[CreateAssetMenu(fileName = "MathData", menuName = "Data/MathData", order = 103)]
public class MathData : ScriptableObject
{
    [Tooltip("Suffix for each power of 1000, starting at 1000^0: \"\", \"K\", \"M\", \"B\", \"T\".")]
    [SerializeField] private string[] numberSuffixes = MathExt.DefaultNumberSuffixes;

    public void Initialize()
    {
        MathExt.SetNumberSuffixes(numberSuffixes);
    }
}
