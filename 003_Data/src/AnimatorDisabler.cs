/*
 * During gameplay, each frame turns each listed animator on only while at least one player in the
 * current level is in range of the transform at the same index, and off otherwise. The two lists
 * are paired by index, so transforms needs at least as many entries as animators.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimatorDisabler : MonoBehaviour
{
    [SerializeField] private float                      toggleDistance = 200f;
    [SerializeField] private List<Animator>             animators;
    [HideInInspector, SerializeField] private List<Transform>              transforms;

    private int _animatorCount;

    private void Awake()
    {
        // The count is read once here, so animators added to the list later are never toggled.
        _animatorCount = animators.Count;
    }

    private void Update()
    {
        if (GameManager.I.currentGameState != GameState.Gameplay) return;

        for (int i = 0; i < _animatorCount; i++)
        {
            // A null transform leaves this false, so its animator is switched off.
            bool enabled = false;
            foreach (var player in LevelManager.I.CurrentLevel.Players)
            {
                if (transforms[i] != null)
                {
                    // Squared distance is compared with toggleDistance as it stands, so the
                    // default 200 acts as a radius of about 14.1 units.
                    if ((player.Transform.position - transforms[i].position).sqrMagnitude <= toggleDistance)
                    {
                        enabled = true;
                        break;
                    }
                }
            }

            if (animators[i] != null)
                animators[i].enabled = enabled;
        }
    }
}
