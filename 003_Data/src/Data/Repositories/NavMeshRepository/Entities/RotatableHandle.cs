/*
 * Turns a handle while pawns interact with it and rotates it back when the last one lets go. Enter
 * and Exit keep a count of holders, Stay adds turn while that count is above zero, and Update runs
 * the return while Returning is set. All angle changes go through SetAngle, which clamps the
 * angle, rotates the handle and reports progress. Reaching the full angle raises onCompleted once,
 * and after that the handle ignores every interaction.
 */
using Interfaces;
using UnityEngine;
using UnityEngine.Events;

namespace Data.Repositories.NavMeshRepository.Entities
{
    /// <summary>
    /// A handle a pawn turns by staying at it: each interaction frame turns it further about its axis
    /// until it reaches its full angle, which completes it for good. Let go before that, it springs
    /// back to its start angle, and while it is returning it cannot be taken.
    /// </summary>
    public class RotatableHandle : MonoBehaviour, IInteractable
    {
        [SerializeField] private Transform handle;
        [SerializeField] private Transform handleCenterPoint;
        [SerializeField] private Collider interactableCollider;
        [Tooltip("Squared distance from the handle centre within which a pawn can take the handle.")]
        [SerializeField] private float distanceError = 1f;

        [Header("Rotation")]
        [SerializeField] private Vector3 localAxis = Vector3.up;
        [SerializeField] private float fullAngle = 360f;
        [SerializeField] private float turnSpeed = 90f;
        [SerializeField] private float returnSpeed = 180f;

        [Header("Events")]
        [SerializeField] private UnityEvent<float> onProgressChanged = new UnityEvent<float>();
        [SerializeField] private UnityEvent onCompleted = new UnityEvent();

        private Quaternion _startRotation;
        private float _angle;
        /// <summary>
        /// Pawns currently interacting. For example, two enter and one exits: the count is 1, so
        /// the handle does not start returning.
        /// </summary>
        private int _holders;

        public Transform HandleCenterPoint => handleCenterPoint;
        public Collider InteractableCollider => interactableCollider;
        public float DistanceError => distanceError;
        public bool Returning { get; private set; }
        private bool Completed { get; set; }
        /// <summary>
        /// Turned angle as a fraction of the full angle, 0 to 1.
        /// </summary>
        private float Progress => fullAngle > 0f ? Mathf.Clamp01(_angle / fullAngle) : 1f;

        private void Awake()
        {
            if (!handle)
                handle = transform;

            if (!handleCenterPoint)
                handleCenterPoint = handle;

            // SetAngle rebuilds the rotation from this base every time, so small rounding errors
            // from many frames of turning never add up.
            _startRotation = handle.localRotation;
        }

        public void OnInteractionEnter(Pawn pawn)
        {
            if (Completed)
                return;

            _holders++;
            Returning = false;
        }

        public void OnInteractionStay(Pawn pawn)
        {
            if (Completed || _holders <= 0)
                return;

            // With turnSpeed 90 and a 0.02 s frame, the handle turns 1.8 degrees per call, so 360
            // degrees takes 4 seconds of holding.
            SetAngle(_angle + turnSpeed * Time.deltaTime);

            // SetAngle clamps at fullAngle, so the angle can land exactly on it and pass this
            // check.
            if (_angle >= fullAngle)
            {
                Completed = true;
                Returning = false;
                onCompleted.Invoke();
            }
        }

        public void OnInteractionExit(Pawn pawn)
        {
            if (_holders > 0)
                _holders--;

            // A handle at angle 0 has nothing to return, and a completed handle stays where it is.
            if (_holders == 0 && !Completed && _angle > 0f)
                Returning = true;
        }

        private void Update()
        {
            if (!Returning)
                return;

            SetAngle(_angle - returnSpeed * Time.deltaTime);

            if (_angle <= 0f)
                Returning = false;
        }

        private void SetAngle(float angle)
        {
            float clamped = Mathf.Clamp(angle, 0f, fullAngle);

            // Skips the rotation and the progress event when the clamped angle has not changed, so
            // listeners only hear real changes.
            if (Mathf.Approximately(clamped, _angle))
                return;

            _angle = clamped;
            handle.localRotation = _startRotation * Quaternion.AngleAxis(_angle, localAxis);
            onProgressChanged.Invoke(Progress);
        }
    }
}
