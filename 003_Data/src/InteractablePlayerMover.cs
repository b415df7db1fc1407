/*
 * Carries the player along a chain of waypoints on arcs around the current level's centre. The
 * player's controls are disabled and a flailing animation plays for the whole trip. Entering the
 * interaction records the player and either starts the move at once, when autoMove is set, or
 * shows a billboard so the player can select it. Optional start and completion events fire after
 * their own delays.
 */
using Cinemachine;
using System.Collections;
using UnityEngine;
using Interfaces;

public class InteractablePlayerMover : MonoBehaviour, IInteractable, ISelectable
{
    [Space]
    [SerializeField] bool autoMove = false;

    [Space]
    [SerializeField] Transform[] wayPoints;
    [Space]
    [SerializeField] float moveSpeed = 5f;
    [SerializeField] Optional<UnityEventDelayed> onMovementStarted;
    [SerializeField] Optional<UnityEventDelayed> onMovementCompleted;

    [SerializeField] Optional<Transform> billboard;
    [SerializeField] Optional<UnityEngine.AddressableAssets.AssetReference> genericUIOverride;

    GenericBillboardController _genericBillboardController;
    Coroutine _moveCoroutine;

    Player _player;

    private void Awake()
    {
        if (!billboard.Enabled) return;
        _genericBillboardController = Instantiate(AssetManager.I.Assets.GenericBillboardController, (billboard.Value != null)? billboard.Value : transform);
        _genericBillboardController.Initialize(null, genericUIOverride.Enabled ? genericUIOverride.Value : null);
    }

    public void OnInteractionEnter(Pawn pawn)
    {
        // Only a Player is handled, and nothing happens while a move is already running.
        if (_moveCoroutine != null || pawn is not Player player) return;

        _player = player;

        if (!autoMove)
        {
            if (_genericBillboardController != null)
                _genericBillboardController.GetEntity(player);
            return;
        }
        // With autoMove set, entering the interaction starts the move straight away, without any
        // selection step.
        Select(pawn);
    }

    public void OnInteractionStay(Pawn pawn)
    {
    }

    public void OnInteractionExit(Pawn pawn)
    {
        if (_genericBillboardController == null) return;
        if (pawn is not Player player) return;
        _genericBillboardController.ReleaseBillboardEntity(player);
    }

    private IEnumerator MoveSequence(Transform[] points)
    {
        // Each segment is interpolated relative to the level centre, so the player follows a
        // spherical arc rather than a straight line.
        Vector3 center = LevelManager.I.CurrentLevel.transform.position;
        AnimationCurve curve = Curves.linear;

        if (onMovementStarted.Enabled)
        {
            // The delayed event coroutines run on this component, while MoveSequence runs on
            // LevelManager.
            StartCoroutine(DelayMovementStarted());
        }

        for (int i = 1; i < points.Length; i++)
        {
            Vector3 aRelToC = points[i - 1].position - center;
            Vector3 bRelToC = points[i].position - center;

            Vector3 lastPosition = aRelToC;
            float length = 0;
            // The arc length is estimated by adding up the chords of nine Slerp steps, from the
            // start to 90% of the way along the arc.
            for (int j = 1; j < 10; j++)
            {
                Vector3 pos = Vector3.Slerp(aRelToC, bRelToC, (float)j / 10);
                length += Vector3.Distance(pos, lastPosition);
                lastPosition = pos;
            }

            // For example, an estimated length of 10 at moveSpeed 5 gives a segment that takes 2
            // seconds.
            float moveTime = length / moveSpeed;
            float t = 0f;

            // The first segment eases in, the last eases out and middle ones are linear; with only
            // two waypoints the single segment uses the ease-in curve.
            if (i == 1) curve = Curves.easeIn;
            else if (i == points.Length - 1) curve = Curves.easeOut;
            else curve = Curves.linear;

            while (t < 1f)
            {
                t += Time.deltaTime / moveTime;

                Vector3 offset = Vector3.Slerp(aRelToC, bRelToC, curve.Evaluate(t));

                _player.transform.position = offset;
                _player.transform.position += center;

                yield return null;
            }

            // Fires only after the last segment.
            if (onMovementCompleted.Enabled && i == points.Length - 1)
            {
                StartCoroutine(DelayMovementCompleted());
            }
        }

        // The flailing animation is only cleared for a player who is still alive, but controls are
        // re-enabled and InteractiveMotion is cleared in every case.
        if(_player.State.Alive)
            _player.Skin.Animator.SetBool(AnimHash.Flailing, false);
        SoundManager.I.PlayerThrower(true);
        _player.Controls.Enable();
        _moveCoroutine = null;
        _player.State.InteractiveMotion = false;
    }

    public void Select(Pawn pawn)
    {
        // Requires a player recorded by OnInteractionEnter, and does nothing while a move is
        // running.
        if (_moveCoroutine != null || _player == null) return;

        SoundManager.I.PlayerThrower(false);
        _player.State.InteractiveMotion = true;
        _player.Actions.FinishCurrentAction();
        _player.Actions.UsingTool = false;

        _player.Controls.Disable();
        _player.Skin.Animator.SetBool(AnimHash.Flailing, true);

        _player.Drop(true);
        // The move runs on LevelManager, so disabling this object does not stop it.
        _moveCoroutine = LevelManager.I.StartCoroutine(MoveSequence(wayPoints));

    }

    public void Deselect()
    {
    }

    IEnumerator DelayMovementStarted()
    {
        yield return new WaitForSeconds(onMovementStarted.Value.eventDelay);
        onMovementStarted.Value.action.Invoke();
    }

    IEnumerator DelayMovementCompleted()
    {
        yield return new WaitForSeconds(onMovementCompleted.Value.eventDelay);
        onMovementCompleted.Value.action.Invoke();
    }
}
