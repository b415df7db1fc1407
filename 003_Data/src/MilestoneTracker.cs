/*
 * Counts milestone events in the game save and fills in default milestone texts. TrackMilestone
 * raises the save's milestone index and saves, once per instance when trackOnlyOnce is set.
 * UpdateMilestone, which also runs from the editor's Reset, builds the name from the type, the
 * parent Level object's name and this object's name. It builds the description from the type and
 * this object's name. Either text is left alone when its Optional is enabled.
 */
using UnityEngine;

public class MilestoneTracker : MonoBehaviour
{
    #region Enums
    public enum MilestoneType
    {
        Unlocked,
        Reached,
        Killed,
        Picked,
    }
    #endregion

    #region Variables
    [Space]
    [SerializeField] private MilestoneType type;
    [SerializeField] private bool trackOnlyOnce;
    /// <summary>
    /// Not serialized, so it starts false for each loaded instance and only blocks repeats within
    /// one session.
    /// </summary>
    private bool tracked;

    [Space]
    [SerializeField] private Optional<string> milestoneName = new Optional<string>("Milestone", false);
    [SerializeField] private Optional<string> milestoneDescription = new Optional<string>("Description...", false);
    #endregion


    #region Methods
    public void TrackMilestone()
    {
        if (trackOnlyOnce && tracked)
        {
            return;
        }
        tracked = true;

        UpdateMilestone();
        SaveManager.I.Game.MilestoneIndex++;
        SaveManager.I.Game.Save();
    }
    #endregion


    #region Unity Editor Methods & Functions
    private void UpdateMilestone()
    {
        if (!milestoneName.Enabled)
        {
            Level parentLevel = GetComponentInParent<Level>();
            // Takes the text before the first space of the parent Level's object name, e.g. "3
            // Forest" gives "3"; with no Level parent it is empty.
            string levelIndex = parentLevel ? parentLevel.gameObject.name.Split(' ')[0] : string.Empty;

            // For example, level "3", type Killed and object "Big Shark" give "M3KilledBig Shark",
            // which becomes "M3KilledBigShark" once spaces are removed.
            string name = "M" + levelIndex + type.ToString() + gameObject.name;
            milestoneName = new Optional<string>(name.Replace(" ", string.Empty), false);
        }

        if (!milestoneDescription.Enabled)
        {
            milestoneDescription = new Optional<string>(type.ToString() + " " + gameObject.name, false);
        }
    }

    /// <summary>
    /// Unity calls Reset in the editor when the component is added or reset, so the default texts
    /// show up at once.
    /// </summary>
    private void Reset()
    {
        UpdateMilestone();
    }
    #endregion
}
