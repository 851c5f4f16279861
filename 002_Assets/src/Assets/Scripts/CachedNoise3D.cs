/*
 * Stores a precomputed 3D grid of simplex noise as an asset in a flat array. GenerateNoise must
 * fill data before any read. Each cell is the product of two noise samples, one at frequency and
 * one at frequency × secondScale.
 */
using UnityEngine;
using SimplexNoise;

public class CachedNoise3D : ScriptableObject
{
	public float[] data;
	public int cellCountX = 20;
	public int cellCountY = 20;
	public int cellCountZ = 20;
	public float frequency = 0.05f;
	public float secondScale = 2.72f;

	public float GetData(int x, int y, int z)
	{
		// x varies fastest, so (1, 2, 3) in a 20³ grid maps to 1 + 40 + 1200 = 1241. Out-of-range
		// indices throw.
		return data[x + y * cellCountX + z * cellCountX * cellCountY];
	}

	public void SetData(int x, int y, int z, float d)
	{
		data[x + y * cellCountX + z * cellCountX * cellCountY] = d;
	}

	public float GetWrappedData(int x, int y, int z)
	{
		// Mathf.Repeat wraps negatives too, so x = -1 with 20 cells reads cell 19.
		int xx = (int)Mathf.Repeat(x, cellCountX);
		int yy = (int)Mathf.Repeat(y, cellCountY);
		int zz = (int)Mathf.Repeat(z, cellCountZ);
		return GetData(xx, yy, zz);
	}

	public void GenerateNoise()
	{
		data = new float[cellCountX * cellCountY * cellCountZ];
		for(int x = 0; x <  cellCountX; ++x)
		{
			float xScaled1 = x * frequency;
			float xScaled2 = xScaled1 * secondScale;
			for(int y = 0; y < cellCountY; ++y)
			{
				float yScaled1 = y * frequency;
				float yScaled2 = yScaled1 * secondScale;
				for(int z = 0; z < cellCountZ; ++z)
				{
					float zScaled1 = z * frequency;
					float zScaled2 = zScaled1 * secondScale;

					data[x + y * cellCountX + z * cellCountX * cellCountY] = Noise.Generate(xScaled1, yScaled1, zScaled1) * Noise.Generate(xScaled2, yScaled2, zScaled2);
				}
			}
		}
	}
}
