/*
 * Controls a tutorial arrow in a level: Show and Hide drive the animator's Visible flag and raise
 * OnShow or OnHide only when visibility actually changes. Calling Show while the arrow is already
 * visible replays the Show trigger and can move it, or turn it either at once or over a short
 * coroutine. When billboarding is on, OnUpdate turns the arrow each frame to face the main
 * player's camera. Initialize must come first, since OnUpdate reads the camera controller it
 * stores.
 */
using DG.Tweening;
using Managers;
using Rennotra.ProcessManagement;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class TutorialArrow : LevelElement, IUpdate, IExecutableElement
{
    public UnityEvent OnShow { get; set; } = new UnityEvent();

    public UnityEvent OnHide { get; set; } = new UnityEvent();

    [Space]
    [SerializeField]
    private Animator animator;

    private bool visible;
    private bool billboard;
    /// <summary>
    /// Extra 90 degree yaw applied after the arrow is turned toward the camera.
    /// </summary>
    private Quaternion billboardRotationOffset = Quaternion.Euler(0, 90, 0);

    private Coroutine rotationCoroutine;

    private PlayerCameraController _playerCameraController;

    public void Initialize(Level level, bool billboard = true)
    {
        this.billboard = billboard;

        base.Initialize(level, null);

        // Cached once, so the arrow keeps following the main player the level had at this point.
        _playerCameraController = level.MainPlayer.CameraController;
    }
    public void Show(Vector3? position = null, Vector3? rotation = null, bool animate = true)
    {
        if (visible)
        {
            animator.SetTrigger(AnimHash.Show);

            // The supplied position is assigned to transform.up as well as to transform.position.
            if (position != null)
            {
                transform.position = transform.up = position.Value;
            }

            if (rotation != null)
            {
                Quaternion targetRotation = Quaternion.Euler(rotation.Value);

                if (animate)
                {
                    if (rotationCoroutine != null)
                    {
                        // Any rotation still in progress is stopped so that only one coroutine
                        // drives the rotation at a time.
                        StopCoroutine(rotationCoroutine);
                    }

                    rotationCoroutine = StartCoroutine(RotationCoroutine());
                    IEnumerator RotationCoroutine()
                    {
                        Quaternion startRotation = transform.rotation;

                        float t = 0;

                        while (t < 1)
                        {
                            // Dividing by 0.1 makes the turn take about a tenth of a second, eased
                            // by the smooth curve.
                            t += Time.deltaTime / 0.1f;
                            transform.rotation = Quaternion.Slerp(startRotation, targetRotation, Curves.smooth.Evaluate(t));

                            yield return null;
                        }
                    }
                }
                else
                {
                    transform.rotation = targetRotation;
                }
            }
        }
        else
        {
            visible = true;

            if (position != null)
            {
                transform.position = transform.up = position.Value;
            }

            if (rotation != null)
            {
                transform.rotation = Quaternion.Euler(rotation.Value);
            }

            animator.SetBool(AnimHash.Visible, true);

            OnShow.Invoke();
        }
    }

    public void Hide()
    {
        if (!visible)
        {
            return;
        }

        visible = false;

        animator.SetBool(AnimHash.Visible, false);

        OnHide.Invoke();
    }

    public void OnUpdate(float deltaTime, bool force)
    {
        if (!Initialized ||
            !billboard)
        {
            return;
        }

        // The camera direction is flattened onto the plane whose normal is the arrow's position
        // vector, and that vector is then used as the up direction. The arrow therefore stays
        // upright relative to the world origin while it turns toward the camera.
        Vector3 direction =
            Vector3.ProjectOnPlane(_playerCameraController.Position -
                                   transform.position,
                                   transform.position);

        transform.rotation =
            Quaternion.LookRotation(direction, transform.position) *
            billboardRotationOffset;
    }
}
