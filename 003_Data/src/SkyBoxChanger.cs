/*
 * SetSkyBox animates to skyboxData with speed and curve during gameplay; otherwise it sets the
 * skybox on the current level directly.
 */
using UnityEngine;


public class SkyBoxChanger : MonoBehaviour
{
    [SerializeField] private SkyboxData skyboxData;
    [SerializeField] private float speed = 1;
    [SerializeField] private AnimationCurve curve = Curves.linear;

    public void SetSkyBox()
    {
        if (GameManager.I.currentGameState == GameState.Gameplay)
            StartCoroutine(skyboxData.ApplyTransition(speed, curve));
        else
            LevelManager.I.CurrentLevel.OverrideSkyBox(skyboxData);
    }
}
