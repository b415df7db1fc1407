// Stand-in for UnityEngine.Timeline's TimelineAsset and TrackAsset (Unity's Timeline package): a timeline holds its tracks and its length.
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public abstract class TrackAsset : PlayableAsset
    {
    }

    public class TimelineAsset : PlayableAsset
    {
        [SerializeField] List<TrackAsset> m_Tracks = new List<TrackAsset>();
        [SerializeField] double m_FixedDuration;

        /// <summary>The length the timeline was given.</summary>
        public override double duration => m_FixedDuration;

        public int outputTrackCount => m_Tracks.Count;

        public TrackAsset GetOutputTrack(int index) => m_Tracks[index];
    }
}
