/*
 * Plays the tutorial's closing cutscene when Enter is called. Pawns are paused and every player is
 * locked in place; each player's skin then walks along the waypoints into the rocket and shrinks,
 * the rocket closes, and the portal teleports. The sequence runs as a process under a fixed handle
 * so it can be killed. If a player disconnects midway, the process and scale tweens are killed and
 * the portal teleports at once. The static EnterSequenceInProgress flag is raised on Enter and
 * only lowered in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Rennotra.ProcessManagement;
using Sirenix.OdinInspector;
using UnityEngine;
using Pawns.Player;

namespace World.Tutorial
{
    public class TutorialRocket : LevelElement
    {
        [SerializeField] private Transform playerHolder;
        [SerializeField] private Transform cameraTarget;
        [SerializeField] private Transform[] wayPoints;
        [SerializeField] private Portal portal;
        [SerializeField] private Animator animator;

        [Space, SerializeField] private float delayBeforePlayerScaleDown = 3f;
        [SerializeField] private float playerScaleDownDuration = 0.5f;
        [SerializeField] private Ease playerScaleDownEase = Ease.InSine;

        [Space, SerializeField] private float delayBeforeRocketClose = 2.5f;

        /// <summary>
        /// A fixed handle, so KillEnterSequence can find and stop this sequence.
        /// </summary>
        private readonly ProcessHandle _enterProcess = new ProcessHandle($"{nameof(TutorialRocket)}/Enter");

        private ProcessManager _processManager;
        /// <summary>
        /// Every scale tween started in Enter(Player) is kept so an aborted sequence can kill it.
        /// </summary>
        private List<Tween> _playerScaleTweens = new List<Tween>();

        public static bool EnterSequenceInProgress { get; private set; }

        public override void Initialize(Level level, System.Action onInitialized = null)
        {
            _processManager = AssetManager.I.ProcessManager;

            base.Initialize(level, onInitialized);
        }

        [CalledByEvent]
        public void Enter()
        {
            EnterSequenceInProgress = true;
            // Listening before the sequence starts lets a disconnect at any point abort it.
            EventManager.Events.OnPlayerDisconnected.AddListener(OnPlayerDisconnected);
            _processManager.Run(_enterProcess, Sequence());

            IEnumerator Sequence()
            {
                Level.TogglePawnPause(true);
                GameUI.I.CloseCurrentScreen(false);
                GameUI.I.ResourcePanel.Hide(true);
                animator.SetTrigger(AnimHash.Open);

                // All players are locked before any of them moves, so later players stay frozen
                // while earlier ones walk in.
                foreach (var player in Level.Players)
                    Prepare(player);

                // Each player's entry coroutine is yielded in turn.
                foreach (var player in Level.Players)
                    yield return Enter(player);

                yield return new WaitForSeconds(delayBeforeRocketClose);

                animator.SetTrigger(AnimHash.Close);
                // Unsubscribed before teleporting, so a disconnect from here on no longer triggers
                // the abort path.
                UnsubscribeFromOnPlayerDisconnected();
                portal.Teleport();
            }
        }

        private IEnumerator Enter(Player player)
        {
            if (!player)
                yield break;

            SetupCamera(player);

            //Move player
            var playerSkinTransform = player.Skin.transform;
            // SetParent keeps the world pose here; the local values are eased to zero after the
            // walk.
            playerSkinTransform.SetParent(playerHolder);

            Vector3 startPosition;
            Quaternion startRotation;

            for (int i = 0; i < wayPoints.Length; i++)
            {
                var wayPoint = wayPoints[i];

                // Each leg starts from where the previous one ended.
                startPosition = playerSkinTransform.position;
                startRotation = playerSkinTransform.rotation;

                var targetPosition = wayPoint.position;
                var direction = targetPosition - startPosition;
                var distance = direction.magnitude;

                var targetRotation = Quaternion.LookRotation(direction, playerSkinTransform.up);

                for (float tRotation = 0f, tPosition = 0f; ;)
                {
                    bool @continue = false;

                    if (tPosition < 1f)
                    {
                        @continue = true;

                        // The skin advances at 2.7 units per second whatever the distance, so a
                        // 5.4 unit leg takes 2 seconds.
                        tPosition += Time.deltaTime / distance * 2.7f;
                        playerSkinTransform.position = Vector3.Lerp(startPosition, targetPosition, tPosition);
                    }

                    if (tRotation < 1f)
                    {
                        @continue = true;

                        // The turn toward the waypoint always takes 0.2 seconds.
                        tRotation += Time.deltaTime / 0.2f;
                        playerSkinTransform.rotation = Quaternion.Slerp(startRotation, targetRotation, tRotation);
                    }

                    // A leg ends only when both position and rotation have reached 1.
                    if (!@continue)
                        break;

                    yield return null;
                }

                // Snaps to exact values, because t usually passes 1 on the last frame.
                playerSkinTransform.position = targetPosition;
                playerSkinTransform.rotation = targetRotation;
            }

            //Disable player
            player.Skin.Animator.SetInteger(AnimHash.CutsceneType, 1);

            //Scale player
            Tween playerScaleTween = null;
            playerScaleTween = player.Skin.BaseBone.DOScale(0f, playerScaleDownDuration)
                .SetDelay(delayBeforePlayerScaleDown).SetEase(playerScaleDownEase)
                .OnKill(() => { playerScaleTween = null; });
            // Stored so KillEnterSequence can stop it if the sequence is aborted.
            _playerScaleTweens.Add(playerScaleTween);

            //Adjust player animator
            startPosition = playerSkinTransform.localPosition;
            // The start values are reused as the local pose so the skin can settle onto the
            // holder's origin.
            startRotation = playerSkinTransform.localRotation;

            const float duration = 0.1f;

            for (var t = 0f; t < 1f;)
            {
                t += Time.deltaTime / duration;

                float u = Curves.smooth.Evaluate(t);
                // Multiplying by 1 - u eases the local position to zero, the holder's origin, when
                // u reaches 1; the whole settle lasts 0.1 seconds.
                playerSkinTransform.localPosition = startPosition * (1f - u);
                playerSkinTransform.localRotation = Quaternion.Lerp(startRotation, Quaternion.identity, u);

                yield return null;
            }

            playerSkinTransform.localPosition = Vector3.zero;
            playerSkinTransform.localRotation = Quaternion.identity;
        }

        private void Prepare(Player player)
        {
            if (!player)
                return;

            // Disables controls and physics, switches the skin to manual movement and stops it
            // being attackable during the cutscene.
            player.Controls.Disable();
            player.TogglePhysics(false);

            var playerSkin = player.Skin;
            playerSkin.ToggleManualMovement(true);
            playerSkin.ToggleAttackableColliders(false);
        }

        private void SetupCamera(Player player)
        {
            const PlayerCameraType cameraType = PlayerCameraType.TutorialRocket;

            // Points the TutorialRocket camera at the rocket's camera target, then switches to it
            // and sets that target as the brain's up override.
            var cameraBase = player.CameraController.GetCamera(cameraType).Camera;
            cameraBase.Follow = cameraTarget;
            cameraBase.LookAt = cameraTarget;

            player.CameraController.SetCamera(cameraType);
            player.CameraController.SetBrainUpOverride(cameraTarget);
        }

        private void OnPlayerDisconnected(Player disconnectedPlayer)
        {
            UnsubscribeFromOnPlayerDisconnected();
            KillEnterSequence();

            // A zero delay makes the abort teleport immediate, and the close animation is skipped.
            portal.TeleportDelay = 0f;
            portal.Teleport();
        }

        private void UnsubscribeFromOnPlayerDisconnected() => EventManager.Events.OnPlayerDisconnected.RemoveListener(OnPlayerDisconnected);

        private void KillEnterSequence()
        {
            _processManager.Kill(_enterProcess);

            foreach (var playerScaleTween in _playerScaleTweens)
                playerScaleTween?.Kill();
        }

        private void OnDestroy()
        {
            UnsubscribeFromOnPlayerDisconnected();
            KillEnterSequence();
            EnterSequenceInProgress = false;
        }
    }
}
