/*
 * When bindingPlayer is set, Start binds the current level's main player's animator to the
 * timeline track named trackName on the assigned director.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;


public class BindAnimator : MonoBehaviour
{
    [SerializeField] private bool bindingPlayer = false;
    [SerializeField] private PlayableDirector playableDirector;

    [SerializeField] private string trackName;

    Animator animator;
    Animator playerAnimator;

    TimelineAsset timeline;
    TrackAsset outputTrack;

    private int tracksLength;

    public void Start()
    {
        playerAnimator = LevelManager.I.CurrentLevel.MainPlayer.Skin.Animator;

        if (bindingPlayer)
            animator = playerAnimator;



        Bind(playableDirector, trackName, animator);
    }

    /// <summary>
    /// Walks the output tracks in index order and binds the animator only to the first track whose
    /// name matches; if none match, nothing is bound. The director's asset must be a TimelineAsset,
    /// or timeline is null.
    /// </summary>
    public void Bind(PlayableDirector playableDirector, string trackName, Animator animator)
    {
        timeline = playableDirector.playableAsset as TimelineAsset;
        tracksLength = timeline.outputTrackCount;

        for (int i = 0; i < tracksLength; i++)
        {
            outputTrack = timeline.GetOutputTrack(i);

            if (outputTrack.name == trackName)
            {
                playableDirector.SetGenericBinding(outputTrack, animator);
                return;
            }
        }
    }

   
}
