// Stand-in for the Hexsphere asset (global namespace): builds one tile object per cell of a geodesic sphere (12 pentagons, the rest hexagons); no meshes are made.
using System.Collections.Generic;
using UnityEngine;

public class Hexsphere : MonoBehaviour
{
    /// <summary>The sphere's radius: tile centres lie this far from the tile holder's origin.</summary>
    public float tileScale = 1f;
    /// <summary>How often the icosahedron's faces are split in four: 10 * 4^detailLevel + 2 tiles.</summary>
    public int detailLevel;
    public Material[] GroupMaterials_Hex = new Material[0];
    public Material[] GroupMaterials_HexExtruded = new Material[0];
    public Material[] GroupMaterials_Pent = new Material[0];
    public Material[] GroupMaterials_PentExtruded = new Material[0];
    public List<Tile> tiles = new List<Tile>();

    /// <summary>Destroys the previous tiles and creates the new ones as children of tileHolder, each facing outward.</summary>
    public void BuildPlanet(Transform tileHolder)
    {
        foreach (var old in tiles)
            if (old != null) DestroyImmediate(old.gameObject);
        tiles.Clear();
        var centres = GeodesicPoints(Mathf.Max(0, detailLevel));
        for (var i = 0; i < centres.Count; i++)
        {
            var go = new GameObject("Tile " + i, typeof(MeshRenderer), typeof(Tile));
            go.transform.SetParent(tileHolder, false);
            go.transform.localPosition = centres[i] * tileScale;
            go.transform.localRotation = Quaternion.FromToRotation(Vector3.up, centres[i]);
            var tile = go.GetComponent<Tile>();
            tile.hexsphere = this;
            tile.isPentagon = i < 12;
            tile.tileRenderer = go.GetComponent<MeshRenderer>();
            tile.SetExtrusionHeight(0f);
            tiles.Add(tile);
        }
    }

    /// <summary>Unit vectors of an icosahedron's corners (the 12 pentagons, first) and of the midpoints added by each split.</summary>
    static List<Vector3> GeodesicPoints(int splits)
    {
        var t = (1f + Mathf.Sqrt(5f)) / 2f;
        var points = new List<Vector3>
        {
            new Vector3(-1, t, 0), new Vector3(1, t, 0), new Vector3(-1, -t, 0), new Vector3(1, -t, 0),
            new Vector3(0, -1, t), new Vector3(0, 1, t), new Vector3(0, -1, -t), new Vector3(0, 1, -t),
            new Vector3(t, 0, -1), new Vector3(t, 0, 1), new Vector3(-t, 0, -1), new Vector3(-t, 0, 1)
        };
        for (var i = 0; i < points.Count; i++) points[i] = points[i].normalized;
        var faces = new List<int[]>
        {
            new[] { 0, 11, 5 }, new[] { 0, 5, 1 }, new[] { 0, 1, 7 }, new[] { 0, 7, 10 }, new[] { 0, 10, 11 },
            new[] { 1, 5, 9 }, new[] { 5, 11, 4 }, new[] { 11, 10, 2 }, new[] { 10, 7, 6 }, new[] { 7, 1, 8 },
            new[] { 3, 9, 4 }, new[] { 3, 4, 2 }, new[] { 3, 2, 6 }, new[] { 3, 6, 8 }, new[] { 3, 8, 9 },
            new[] { 4, 9, 5 }, new[] { 2, 4, 11 }, new[] { 6, 2, 10 }, new[] { 8, 6, 7 }, new[] { 9, 8, 1 }
        };
        for (var s = 0; s < splits; s++)
        {
            var midpoints = new Dictionary<long, int>();
            int Mid(int a, int b)
            {
                var key = a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
                if (midpoints.TryGetValue(key, out var index)) return index;
                points.Add(((points[a] + points[b]) * 0.5f).normalized);
                return midpoints[key] = points.Count - 1;
            }
            var next = new List<int[]>(faces.Count * 4);
            foreach (var f in faces)
            {
                int ab = Mid(f[0], f[1]), bc = Mid(f[1], f[2]), ca = Mid(f[2], f[0]);
                next.Add(new[] { f[0], ab, ca });
                next.Add(new[] { f[1], bc, ab });
                next.Add(new[] { f[2], ca, bc });
                next.Add(new[] { ab, bc, ca });
            }
            faces = next;
        }
        return points;
    }
}

/// <summary>One cell of a Hexsphere: its renderer, and its extrusion height (which picks the flat or extruded material group).</summary>
public class Tile : MonoBehaviour
{
    public Hexsphere hexsphere;
    public bool isPentagon;
    public Renderer tileRenderer;
    public float extrusionHeight;

    public void SetExtrusionHeight(float height)
    {
        extrusionHeight = height;
        if (hexsphere == null || tileRenderer == null) return;
        var group = isPentagon
            ? (height > 0f ? hexsphere.GroupMaterials_PentExtruded : hexsphere.GroupMaterials_Pent)
            : (height > 0f ? hexsphere.GroupMaterials_HexExtruded : hexsphere.GroupMaterials_Hex);
        if (group != null && group.Length > 0) tileRenderer.sharedMaterial = group[0];
    }
}
