using UnityEngine;

namespace Pawns.Player
{
    /// <summary>
    /// The point a pet follows. It rides on the player's skin while alive and on the player's root
    /// while dead or between skins, keeping the same offset from whichever it is attached to.
    /// </summary>
    public class PlayerPetFollowPoint : MonoBehaviour
    {
        private Vector3 _localPosition;
        private Quaternion _localRotation;
        private bool _offsetCaptured;

        private void Awake()
        {
            CaptureOffset();
        }

        /// <summary>
        /// Re-parents the point and puts it back at its offset, e.g. an offset of (0, 1, -1) sits one
        /// unit above and behind the new parent.
        /// </summary>
        public void SetParent(Transform parent)
        {
            CaptureOffset();

            transform.SetParent(parent, false);
            transform.localPosition = _localPosition;
            transform.localRotation = _localRotation;
        }

        private void CaptureOffset()
        {
            if (_offsetCaptured)
            {
                return;
            }

            _offsetCaptured = true;
            _localPosition = transform.localPosition;
            _localRotation = transform.localRotation;
        }
    }
}
