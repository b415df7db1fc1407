using Cinemachine;
using UnityEngine;

/// <summary>
/// One of a player's virtual cameras, tagged with the camera type it serves. Only the enabled one
/// can go live in the player's brain.
/// </summary>
public class PlayerVirtualCamera : MonoBehaviour
{
    [SerializeField] private PlayerCameraType type;
    [SerializeField] private CinemachineVirtualCameraBase virtualCamera;

    public PlayerCameraType Type => type;
    public CinemachineVirtualCameraBase Camera => virtualCamera;

    public void Toggle(bool enable)
    {
        virtualCamera.enabled = enable;
    }
}
