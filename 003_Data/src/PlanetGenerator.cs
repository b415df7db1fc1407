/*
 * Builds a tiled sphere and shapes it with simplex noise. GeneratePlanet clears the tile holder
 * and loads the default biome asset, and its callback applies the tile settings and the biome's
 * surface material, builds the Hexsphere and calls UpdatePlanet. UpdatePlanet can also run alone
 * to recolor and re-extrude the existing tiles for a given seed. Tiles whose noise exceeds the
 * water threshold are tinted cyan and share one water height, while the others get a grey shade
 * and a height from the extrusion curve.
 */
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
		// Children are destroyed back to front so that each removal does not shift the indices
		// still to visit.
		for (int i = tileHolder.childCount - 1; i >= 0; i--)
		{
			UnityEngine.Object.DestroyImmediate(tileHolder.GetChild(i).gameObject);
		}
		AssetManager.LoadAsset<BiomeData>("Biomes/BiomeDataDefault.asset", delegate(BiomeData biomeData)
		{
			hexsphere.tileScale = tileScale;
			hexsphere.detailLevel = tileDetailLevel;
			hexsphere.GroupMaterials_Hex = hexsphere.GroupMaterials_HexExtruded = new Material[1] { biomeData.SurfacePrimaryMaterial };
			hexsphere.GroupMaterials_Pent = hexsphere.GroupMaterials_PentExtruded = new Material[1] { biomeData.SurfacePrimaryMaterial };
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
		// With waterLevel 0.1 the threshold is 0.9, so only tiles whose noise is above 0.9 become
		// water.
		float waterThreshold = 1f - waterLevel;
		// Water height blends from extrusion.min toward the height a land tile would have at the
		// threshold, so waterFill 0 gives min and waterFill 1 gives that land height.
		float height = Mathf.Lerp(extrusion.min, Mathf.Lerp(extrusion.max, extrusion.min, extrusionCurve.Evaluate(waterThreshold)), waterFill);
		bool snapToStep = false;
		if (extrusionStep > 0f)
		{
			snapToStep = true;
			height = Mathf.Round(height / extrusionStep) * extrusionStep;
		}
		for (int i = hexsphere.tiles.Count - 1; i >= 0; i--)
		{
			Tile tile = hexsphere.tiles[i];
			Renderer tileRenderer = tile.tileRenderer;
			// The noise value is shifted by one and halved, so a sample of -0.2 becomes 0.4.
			float noise = (simplexNoise.Evaluate(tile.transform.position * noiseScale + noiseOffset) + 1f) * 0.5f;
			if (noise > waterThreshold)
			{
				tileRenderer.GetPropertyBlock(materialPropertyBlock);
				materialPropertyBlock.SetColor(ShaderHash.COLOR, Color.cyan);
				tileRenderer.SetPropertyBlock(materialPropertyBlock);
				tile.SetExtrusionHeight(height);
				continue;
			}
			tileRenderer.GetPropertyBlock(materialPropertyBlock);
			materialPropertyBlock.SetColor(ShaderHash.COLOR, new Color(noise, noise, noise));
			tileRenderer.SetPropertyBlock(materialPropertyBlock);
			float heightFactor = extrusionCurve.Evaluate(noise);
			if (snapToStep)
			{
				// The factor is snapped to multiples of extrusionStep, so a step of 0.25 turns 0.6
				// into 0.5 and produces terraced heights.
				heightFactor = Mathf.Round(heightFactor / extrusionStep) * extrusionStep;
			}
			tile.SetExtrusionHeight(Mathf.Lerp(extrusion.max, extrusion.min, heightFactor));
		}
	}
}
