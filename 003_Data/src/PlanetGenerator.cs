using System;
using UnityEngine;

[RequireComponent(typeof(Hexsphere))]
public class PlanetGenerator : MonoBehaviour
{
	[SerializeField]
	private int debugSeed = 95;

	[Space]
	[SerializeField]
	private Hexsphere hexsphere;

	[SerializeField]
	private int tileScale = 24;

	[SerializeField]
	private int tileDetailLevel = 3;

	[Header("Tiles")]
	[SerializeField]
	private Transform tileHolder;

	[Header("Noise")]
	[SerializeField]
	private float noiseScale = 0.04f;

	[SerializeField]
	private Vector3 noiseOffset;

	[Header("Extrusion")]
	[SerializeField]
	private RangeF extrusion = new RangeF(3f, 8f);

	[SerializeField]
	private AnimationCurve extrusionCurve;

	[SerializeField]
	private float extrusionStep;

	[Header("Water")]
	[SerializeField]
	private float waterLevel = 0.1f;

	[SerializeField]
	[Range(0f, 1f)]
	private float waterFill;

	public void GeneratePlanet()
	{
		GeneratePlanet(debugSeed);
	}

	public void GeneratePlanet(int seed)
	{
		// Walked backwards because each destroy shortens the child list. DestroyImmediate also
		// works in edit mode.
		for (int i = tileHolder.childCount - 1; i >= 0; i--)
		{
			UnityEngine.Object.DestroyImmediate(tileHolder.GetChild(i).gameObject);
		}
		// Loading is asynchronous, so the tiles are built later in the callback. The holder stays
		// empty until then.
		AssetManager.LoadAsset<BiomeData>("Biomes/BiomeDataDefault.asset", delegate(BiomeData biomeData)
		{
			hexsphere.tileScale = tileScale;
			hexsphere.detailLevel = tileDetailLevel;
			Hexsphere hexsphere2 = hexsphere;
			Hexsphere hexsphere3 = hexsphere;
			Material[] array = new Material[1] { biomeData.SurfacePrimaryMaterial };
			Material[] array3 = (hexsphere3.GroupMaterials_HexExtruded = array);
			hexsphere2.GroupMaterials_Hex = array3;
			Hexsphere hexsphere4 = hexsphere;
			Hexsphere hexsphere5 = hexsphere;
			array = new Material[1] { biomeData.SurfacePrimaryMaterial };
			array3 = (hexsphere5.GroupMaterials_PentExtruded = array);
			hexsphere4.GroupMaterials_Pent = array3;
			hexsphere.BuildPlanet(tileHolder);
			UpdatePlanet(seed);
		});
	}

	public void ForceUpdatePlanet()
	{
		UpdatePlanet(debugSeed);
	}

	public void UpdatePlanet(int seed)
	{
		SimplexNoise simplexNoise = new SimplexNoise(seed);
		MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
		// Noise is mapped to 0..1, and values above this become water. With waterLevel 0.1, the
		// top 10% of noise is water.
		float num = 1f - waterLevel;
		// waterFill 0 puts water at extrusion.min, and 1 puts it at the curve height of the shore.
		float height = Mathf.Lerp(extrusion.min, Mathf.Lerp(extrusion.max, extrusion.min, extrusionCurve.Evaluate(num)), waterFill);
		bool flag = false;
		if (extrusionStep > 0f)
		{
			flag = true;
			// With step 0.5, a height of 3.7 snaps to 3.5.
			height = Mathf.Round(height / extrusionStep) * extrusionStep;
		}
		for (int num2 = hexsphere.tiles.Count - 1; num2 >= 0; num2--)
		{
			Tile tile = hexsphere.tiles[num2];
			Renderer tileRenderer = tile.tileRenderer;
			float num3 = (simplexNoise.Evaluate(tile.transform.position * noiseScale + noiseOffset) + 1f) * 0.5f;
			if (num3 > num)
			{
				tileRenderer.GetPropertyBlock(materialPropertyBlock);
				materialPropertyBlock.SetColor(ShaderHash.COLOR, Color.cyan);
				tileRenderer.SetPropertyBlock(materialPropertyBlock);
				tile.SetExtrusionHeight(height);
				continue;
			}
			tileRenderer.GetPropertyBlock(materialPropertyBlock);
			materialPropertyBlock.SetColor(ShaderHash.COLOR, new Color(num3, num3, num3));
			tileRenderer.SetPropertyBlock(materialPropertyBlock);
			float time = extrusionCurve.Evaluate(num3);
			if (flag)
			{
				// This rounds the curve value, which feeds the lerp, not the final height. So the
				// step is in 0..1 units here.
				time = Mathf.Round(time / extrusionStep) * extrusionStep;
			}
			tile.SetExtrusionHeight(Mathf.Lerp(extrusion.max, extrusion.min, time));
		}
	}
}
