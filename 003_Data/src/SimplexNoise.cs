using UnityEngine;

/// <summary>
/// Seeded 3D simplex noise. The same seed always gives the same field; Evaluate returns a value in
/// -1..1 that changes smoothly with the point, with features about one unit apart.
/// </summary>
public class SimplexNoise
{
    private static readonly int[,] Gradients =
    {
        { 1, 1, 0 }, { -1, 1, 0 }, { 1, -1, 0 }, { -1, -1, 0 },
        { 1, 0, 1 }, { -1, 0, 1 }, { 1, 0, -1 }, { -1, 0, -1 },
        { 0, 1, 1 }, { 0, -1, 1 }, { 0, 1, -1 }, { 0, -1, -1 },
    };

    private const float Skew = 1f / 3f;
    private const float Unskew = 1f / 6f;

    /// <summary>
    /// A shuffled 0..255 table, written twice so that indices up to 511 need no wrapping.
    /// </summary>
    private readonly int[] permutation = new int[512];

    public SimplexNoise(int seed)
    {
        int[] table = new int[256];
        for (int i = 0; i < table.Length; i++)
        {
            table[i] = i;
        }

        // Fisher-Yates shuffle driven by the seed.
        System.Random random = new System.Random(seed);
        for (int i = table.Length - 1; i > 0; i--)
        {
            int j = random.Next(i + 1);
            int swap = table[i];
            table[i] = table[j];
            table[j] = swap;
        }

        for (int i = 0; i < permutation.Length; i++)
        {
            permutation[i] = table[i & 255];
        }
    }

    public float Evaluate(Vector3 point)
    {
        float x = point.x;
        float y = point.y;
        float z = point.z;

        // Skew the input space to find the simplex cell that holds the point.
        float s = (x + y + z) * Skew;
        int i = Mathf.FloorToInt(x + s);
        int j = Mathf.FloorToInt(y + s);
        int k = Mathf.FloorToInt(z + s);

        float t = (i + j + k) * Unskew;
        float x0 = x - (i - t);
        float y0 = y - (j - t);
        float z0 = z - (k - t);

        // Which of the six tetrahedra of the cube the point lies in decides the order of the
        // second and third corners.
        int i1, j1, k1, i2, j2, k2;
        if (x0 >= y0)
        {
            if (y0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
            else if (x0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 0; k2 = 1; }
            else { i1 = 0; j1 = 0; k1 = 1; i2 = 1; j2 = 0; k2 = 1; }
        }
        else
        {
            if (y0 < z0) { i1 = 0; j1 = 0; k1 = 1; i2 = 0; j2 = 1; k2 = 1; }
            else if (x0 < z0) { i1 = 0; j1 = 1; k1 = 0; i2 = 0; j2 = 1; k2 = 1; }
            else { i1 = 0; j1 = 1; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
        }

        float x1 = x0 - i1 + Unskew;
        float y1 = y0 - j1 + Unskew;
        float z1 = z0 - k1 + Unskew;
        float x2 = x0 - i2 + 2f * Unskew;
        float y2 = y0 - j2 + 2f * Unskew;
        float z2 = z0 - k2 + 2f * Unskew;
        float x3 = x0 - 1f + 3f * Unskew;
        float y3 = y0 - 1f + 3f * Unskew;
        float z3 = z0 - 1f + 3f * Unskew;

        int ii = i & 255;
        int jj = j & 255;
        int kk = k & 255;

        float n0 = Corner(GradientIndex(ii, jj, kk), x0, y0, z0);
        float n1 = Corner(GradientIndex(ii + i1, jj + j1, kk + k1), x1, y1, z1);
        float n2 = Corner(GradientIndex(ii + i2, jj + j2, kk + k2), x2, y2, z2);
        float n3 = Corner(GradientIndex(ii + 1, jj + 1, kk + 1), x3, y3, z3);

        // The corner sum peaks near 1/32, so it is scaled to -1..1 and clamped for safety.
        return Mathf.Clamp(32f * (n0 + n1 + n2 + n3), -1f, 1f);
    }

    private int GradientIndex(int i, int j, int k)
    {
        return permutation[i + permutation[j + permutation[k]]] % 12;
    }

    /// <summary>
    /// The contribution of one corner: its gradient dotted with the offset, faded out by distance.
    /// </summary>
    private static float Corner(int gradient, float x, float y, float z)
    {
        float falloff = 0.6f - x * x - y * y - z * z;
        if (falloff < 0f)
        {
            return 0f;
        }

        falloff *= falloff;
        return falloff * falloff * (Gradients[gradient, 0] * x + Gradients[gradient, 1] * y + Gradients[gradient, 2] * z);
    }
}
