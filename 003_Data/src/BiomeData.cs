/*
 * Per-biome settings asset that other code reads: camera offset speed, fog distance multiplier,
 * movement type, surface layer and material, and optional camera orientations for up and down.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Biome", menuName = "Data/Biome", order = 102)]
public class BiomeData : ScriptableObject
{
	[SerializeField] private float cameraOffsetSpeed = 2f;
	[SerializeField] private float fogDistanceMultiplier = 1f;
	[Space]	
	[SerializeField] private MovementType movementType;
	[SerializeField] private LayerMask surfaceLayer;
	[SerializeField] private Material surfacePrimaryMaterial;

	[Header("Camera")]
	[SerializeField] private bool overrideCameraProperties;
	[SerializeField] private Orientation cameraOrientationUp;
	[SerializeField] private Orientation cameraOrientationDown;
	
	public MovementType MovementType => movementType;
	public LayerMask SurfaceLayer => surfaceLayer;
	public Material SurfacePrimaryMaterial => surfacePrimaryMaterial;
	public bool OverrideCameraProperties => overrideCameraProperties;
	public float CameraOffsetSpeed => cameraOffsetSpeed;
	public float FogDistanceMultiplier => fogDistanceMultiplier;
	public Orientation CameraOrientationUp => cameraOrientationUp;
	public Orientation CameraOrientationDown => cameraOrientationDown;

	/// <summary>
	/// Sets only the surface layer and material. The other fields keep their declared defaults,
	/// such as offset speed 2 and fog multiplier 1.
	/// </summary>
	public BiomeData(LayerMask surfaceLayer, Material surfacePrimaryMaterial)
	{
		this.surfaceLayer = surfaceLayer;
		this.surfacePrimaryMaterial = surfacePrimaryMaterial;
	}
}
