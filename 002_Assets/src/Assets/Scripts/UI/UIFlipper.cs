/*
 * Mirrors a UI graphic's texture coordinates horizontally, vertically or both, around the centre
 * of their bounding box, as a mesh modifier.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFlipper : MonoBehaviour, IMeshModifier
{
	public bool flipX;
	public bool flipY;

	public void ModifyMesh(Mesh m)
	{
	}

	public void ModifyMesh(VertexHelper vh)
	{
		float maxX = 9999999f, maxY = 9999999f, minX = -999999f, minY = -999999f;

		UIVertex vert = new UIVertex();
		for (int i = 0; i < vh.currentVertCount; i++)
		{
			vh.PopulateUIVertex(ref vert, i);
			// After this loop, maxX and maxY hold the smallest u and v, and minX and minY hold the
			// largest.
			maxX = Mathf.Min(maxX, vert.uv0.x);
			maxY = Mathf.Min(maxY, vert.uv0.y);
			minX = Mathf.Max(minX, vert.uv0.x);
			minY = Mathf.Max(minY, vert.uv0.y);
		}

		float cX = (maxX + minX) * 0.5f;
		float cY = (maxY + minY) * 0.5f;

		for (int i = 0; i < vh.currentVertCount; i++)
		{
			vh.PopulateUIVertex(ref vert, i);

			if (flipX)
				vert.uv0.x = cX + ((vert.uv0.x - cX) * -1);
			if (flipY)
				vert.uv0.y = cY + ((vert.uv0.y - cY) * -1);

			vh.SetUIVertex(vert, i);
		}
	}
}
