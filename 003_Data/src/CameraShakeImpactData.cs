/*
 * Bundles the feedback for one impact into a single asset: camera shake data, a controller rumble
 * record and a haptic type, each exposed read-only.
 */
using Elmero;
using UnityEngine;

[CreateAssetMenu(fileName = "BigAssImpact", menuName = "Data/Camera/Shake", order = 1)]
public class CameraShakeImpactData : ScriptableObject
{
	[Space]
	[SerializeField] private CameraShaker.ShakeData shakeData;
	[Space]
	[SerializeField] private RumbleRecord rumble;
	[SerializeField] private HapticTypes haptic;
	
	public CameraShaker.ShakeData ShakeData => shakeData;
	public RumbleRecord Rumble => rumble;
	public HapticTypes Haptic => haptic;

	private void Test()
	{
		
	}
}
