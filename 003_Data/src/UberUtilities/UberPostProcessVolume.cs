using UberCameraEnums;
using UnityEngine;

namespace UberUtilities
{
    /// <summary>
    /// Hands a Post Process Profile to the cameras whose source is Volumes. A Global volume applies
    /// while it is enabled. A Box volume applies while a camera is inside its trigger collider. The
    /// volume that applied last wins (see UberCamera.GetLastVolumeProfile).
    /// </summary>
    [ExecuteInEditMode]
    public class UberPostProcessVolume : MonoBehaviour
    {
        [SerializeField] private PostProcessVolumeType _volumeType = PostProcessVolumeType.Global;
        [SerializeField] private UberPostProcessProfile _postProcessProfile = null;

        /// <summary>
        /// Box volumes count the cameras inside them, so the volume stays registered until the last
        /// one leaves.
        /// </summary>
        private int camerasInside = 0;

        public UberPostProcessProfile PostProcessProfile
        {
            get
            {
                return _postProcessProfile;
            }
        }

        private void OnEnable()
        {
            if (_volumeType == PostProcessVolumeType.Global)
            {
                Register();
            }
        }

        private void OnDisable()
        {
            camerasInside = 0;
            Unregister();
        }

        private void OnTriggerEnter(Collider other)
        {
            if (_volumeType != PostProcessVolumeType.Box || other.GetComponentInParent<UberCamera>() == null)
            {
                return;
            }

            camerasInside++;
            Register();
        }

        private void OnTriggerExit(Collider other)
        {
            if (_volumeType != PostProcessVolumeType.Box || other.GetComponentInParent<UberCamera>() == null)
            {
                return;
            }

            camerasInside = Mathf.Max(0, camerasInside - 1);
            if (camerasInside == 0)
            {
                Unregister();
            }
        }

        /// <summary>
        /// An inspector edit may swap the profile or the type, so cameras look up their profile again.
        /// </summary>
        private void OnValidate()
        {
            UberCameraEventHandler.RaiseProfilesChanged();
        }

        private void Register()
        {
            if (GraphicsModule<UberObjectManager>.Instance == null)
            {
                return;
            }

            GraphicsModule<UberObjectManager>.Instance.RegisterPostProcessVolume(this);
            UberCameraEventHandler.RaiseProfilesChanged();
        }

        private void Unregister()
        {
            if (GraphicsModule<UberObjectManager>.Instance == null)
            {
                return;
            }

            GraphicsModule<UberObjectManager>.Instance.UnregisterPostProcessVolume(this);
            UberCameraEventHandler.RaiseProfilesChanged();
        }
    }
}
