/*
 * Holds one player's level-map camera state. A pivot transform is rotated by movement input, and
 * zoom input drives three values together: the virtual camera's orthographic size, the
 * transposer's follow offset Z and the far clip plane. CacheCamera must run after MapPlayer is
 * set, and Setup resets input, rotation and lens each time the map is opened. While viewers exist,
 * LevelMap calls UpdateZoom and UpdateRotation every LateUpdate, and the input properties are
 * written from outside and read here each frame.
 */
using Cinemachine;
using UnityEngine;

namespace World.LevelMap
{
    public class LevelMapCameraTarget
    {
        public Transform Transform { get; set; }
        public Vector2 MovementInput { get; set; }
        public float ZoomInput { get; set; }
        public float ZoomSpeed { get; set; }
        public LevelMap LevelMap { get; set; }
        public MapPlayer MapPlayer { get; set; }

        public LevelMapCameraSettingsRecord.Profile Profile { get; set; }

        private CinemachineVirtualCamera _virtualCamera;
        private CinemachineTransposer _transposer;

        private float _targetOrthoSize;
        private float _targetFollowOffsetZ;
        private float _targetFarClipPlane;
        private bool _zoomTargetsSet;

        public void CacheCamera()
        {
            // Requires MapPlayer to be set first, because the camera is looked up through its
            // player.
            _virtualCamera = MapPlayer.Player.CameraController.GetCamera(PlayerCameraType.LevelMap).Camera as CinemachineVirtualCamera;
            _transposer = _virtualCamera.GetCinemachineComponent<CinemachineTransposer>();
        }
        
        public void Setup()
        {
            ResetInputs();
            Recenter();
            ResetZoom();
        }

        private void ResetInputs()
        {
            MovementInput = Vector2.zero;
            ZoomInput = 0;
            ZoomSpeed = 0;
        }

        private void Recenter()
        {
            Player player = MapPlayer.Player;
            Transform playerTransform = player.transform;
            // LookRotation points the pivot's forward along the player's up and its up along the
            // player's forward. Multiplying by the roll on the right then turns it about that new
            // local Z axis by FreeLookValueX degrees.
            Quaternion quaternion = Quaternion.AngleAxis(player.CameraController.FreeLookValueX, Vector3.forward);
            Quaternion lookRotation = Quaternion.LookRotation(playerTransform.up, playerTransform.forward);
            Transform.rotation = lookRotation * quaternion;
        }

        /// <summary>
        /// The lens and offset are reset; the _target fields are only seeded on first open, so
        /// UpdateZoom can ease back toward the old targets after the map reopens.
        /// </summary>
        private void ResetZoom()
        {
            if (!_zoomTargetsSet)
            {
                _targetOrthoSize = Profile.OrthoSizeDefault;
                _targetFollowOffsetZ = Profile.FollowOffsetZDefault;
                _targetFarClipPlane = Profile.FarClipPlaneDefault;
                _zoomTargetsSet = true;
            }
            SetOrthoSize(Profile.OrthoSizeDefault);
            SetFollowOffsetZ(Profile.FollowOffsetZDefault);
            SetFarClipPlane(Profile.FarClipPlaneDefault);
            SetNearClipPlane(Profile.NearClipPlane);
        }
        
        public void UpdateZoom(float deltaTime)
        {
            _ = MapPlayer.Player.Level.PlayerCount;

            float orthoSizeMin = Profile.OrthoSizeMin;
            float orthoSizeMax = Profile.OrthoSizeMax;

            // Positive ZoomInput shrinks the target size. ZoomSpeed caps how far the actual lens
            // moves toward the clamped target per second.
            float targetOrthoSizeDelta = ZoomInput * deltaTime;
            float movementSpeed = ZoomSpeed * deltaTime;

            _targetOrthoSize -= targetOrthoSizeDelta;
            _targetOrthoSize = Mathf.Clamp(_targetOrthoSize, orthoSizeMin, orthoSizeMax);

            // MoveTowards never overshoots, so the lens settles exactly on the target once it is
            // within one step.
            float orthoSize = Mathf.MoveTowards(_virtualCamera.m_Lens.OrthographicSize, _targetOrthoSize, movementSpeed);
            SetOrthoSize(orthoSize);

            
            //  FOLLOW OFFSET Z
            float followOffsetZMin = Profile.FollowOffsetZMin;
            float followOffsetZMax = Profile.FollowOffsetZMax;
            
            // Ranges are taken as Max minus Min, so they stay positive whichever way round the
            // profile stores its bounds. orthoSizeRange is the divisor in Remap, so OrthoSizeMin
            // and OrthoSizeMax must differ.
            float orthoSizeRange = Mathf.Max(orthoSizeMin, orthoSizeMax) - Mathf.Min(orthoSizeMin, orthoSizeMax);
            float followOffsetZRange = Mathf.Max(followOffsetZMin, followOffsetZMax) - Mathf.Min(followOffsetZMin, followOffsetZMax);
            
            // With A and C at zero, Remap is a plain scale: x times followOffsetZRange over
            // orthoSizeRange. For example, ortho bounds 10 and 30 with offset bounds -100 and -50
            // give ranges of 20 and 50, so an ortho target step of 2 moves the offset target by 5.
            float followOffsetZDelta = Remap(targetOrthoSizeDelta, 0, orthoSizeRange, 0, followOffsetZRange);
            float followOffsetZMovementSpeed = Remap(movementSpeed, 0, orthoSizeRange, 0, followOffsetZRange);

            _targetFollowOffsetZ -= followOffsetZDelta;
            _targetFollowOffsetZ = Mathf.Clamp(_targetFollowOffsetZ, followOffsetZMin, followOffsetZMax);

            float followOffsetZ = Mathf.MoveTowards(_transposer.m_FollowOffset.z, _targetFollowOffsetZ, followOffsetZMovementSpeed);
            SetFollowOffsetZ(followOffsetZ);

            
            //  FAR CLIP PLANE
            float farClipPlaneMin = Profile.FarClipPlaneMin;
            float farClipPlaneMax = Profile.FarClipPlaneMax;
            
            float farClipPlaneRange = Mathf.Max(farClipPlaneMin, farClipPlaneMax) - Mathf.Min(farClipPlaneMin, farClipPlaneMax);
            
            // The far clip target follows the same proportional rule, so zooming in also lowers
            // the far plane target.
            float farClipPlaneDelta = Remap(targetOrthoSizeDelta, 0, orthoSizeRange, 0, farClipPlaneRange);
            float farClipPlaneMovementSpeed = Remap(movementSpeed, 0, orthoSizeRange, 0, farClipPlaneRange);

            _targetFarClipPlane -= farClipPlaneDelta;
            _targetFarClipPlane = Mathf.Clamp(_targetFarClipPlane, farClipPlaneMin, farClipPlaneMax);

            float farClipPlane = Mathf.MoveTowards(_virtualCamera.m_Lens.FarClipPlane, _targetFarClipPlane, farClipPlaneMovementSpeed);
            SetFarClipPlane(farClipPlane);
        }
        
        private float Remap(float x, float A, float B, float C, float D)
        {
            return (C + (x - A) / (B - A) * (D - C));
        }

        private void SetFollowOffsetZ(float followOffsetZ)
        {
            Vector3 followOffset = _transposer.m_FollowOffset.SetZ(followOffsetZ);
            _transposer.m_FollowOffset = followOffset;
        }

        private void SetOrthoSize(float orthoSize)
        {
            _virtualCamera.m_Lens.OrthographicSize = orthoSize;
        }
        
        private void SetFarClipPlane(float farClipPlane)
        {
            _virtualCamera.m_Lens.FarClipPlane = farClipPlane;
        }
        
        private void SetNearClipPlane(float nearClipPlane)
        {
            _virtualCamera.m_Lens.NearClipPlane = nearClipPlane;
        }
        
        public void UpdateRotation(float deltaTime)
        {
            // Rotation speed scales with zoom. At size 5 against a default of 10 the ratio is 0.5,
            // so the same input turns half as fast when zoomed in.
            float lensRatio = _virtualCamera.m_Lens.OrthographicSize / Profile.OrthoSizeDefault;
            float movementSpeed = deltaTime * lensRatio;
            // In local space and degrees, Y input rotates about the pivot's X axis and X input
            // about its Y axis.
            Transform.Rotate(MovementInput.y * movementSpeed, MovementInput.x * movementSpeed, 0);
        }
    }
}
