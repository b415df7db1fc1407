/*
 * Wraps a timeline cutscene: Play starts the PlayableDirector and, when it stops, asks the
 * CutsceneHandler to finish. It also exposes optional player-holder and camera transforms, and
 * stores four skybox overlay colors.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;

public class Cutscene : LevelElement
{
    [Space]
    [SerializeField] private PlayableDirector playableDirector;
    
    [Space]
    [SerializeField] private Optional<Transform> playerHolder;
    [SerializeField] private Optional<Transform> finishGameCameraPoint;

    [Space]
    [FormerlySerializedAs("skyboxOverlayStart")] [SerializeField] private Color skyboxOverlayColor1;
    [FormerlySerializedAs("skyboxOverlayEnd")] [SerializeField] private Color skyboxOverlayColor2;
    [SerializeField] private Color skyboxOverlayColor3;
    [SerializeField] private Color skyboxOverlayColor4;
    
    public Optional<Transform> PlayerHolder => playerHolder;
    public Optional<Transform> FinishGameCameraPoint => finishGameCameraPoint;

    public void Play(CutsceneHandler cutsceneHandler)
    {
    		playableDirector.Play();
        // Finish is skipped if the handler's object has been deactivated by the time the timeline
        // stops.
        playableDirector.stopped += director =>
        {
            if (cutsceneHandler.gameObject.activeInHierarchy)  
                cutsceneHandler.Finish();
        };
    }

    public void OnUpdate()
    {
    }
}
