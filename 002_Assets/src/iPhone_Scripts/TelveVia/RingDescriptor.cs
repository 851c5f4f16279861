/*
 * Describes a planetary ring by texture, width, radius and prefab, and builds it under a parent
 * transform. Apply first destroys any child named by sRootName. Only when a SunLight exists and
 * both texture and prefab are set does it instantiate the prefab, give it its own material copy
 * and pass the shader sun-based shadow colours plus a matrix made from the static Translation,
 * Rotation and Scaling helpers.
 */
using UnityEngine;

namespace TelveVia {
	[System.Serializable()]
	public class RingDescriptor {
		public Texture2D texture;
		public float width;
		public float radius;
		public GameObject prefab;

		static public string sRootName = "rings";

		public void Clear()
		{
			texture = null;
		}

#region transforms
		public static Matrix4x4 Rotation(Quaternion q)
		{
			Matrix4x4 m = Matrix4x4.TRS(Vector3.zero, q, Vector3.one);
			return m;
		}

		public static Matrix4x4 Translation(Vector3 xyz)
		{
			// The offset goes into the fourth column of an identity matrix, so multiplying a point
			// by the result adds xyz to it.
			Matrix4x4 m = Matrix4x4.identity;
			m.m03 = xyz.x;
			m.m13 = xyz.y;
			m.m23 = xyz.z;
			return m;
		}

		public static Matrix4x4 Scaling(float xyz)
		{
			Matrix4x4 m = Matrix4x4.identity;
			m.m00 = xyz;
			m.m11 = xyz;
			m.m22 = xyz;
			return m;
		}

		public static Matrix4x4 Scaling(Vector3 xyz)
		{
			Matrix4x4 m = Matrix4x4.identity;
			m.m00 = xyz.x;
			m.m11 = xyz.y;
			m.m22 = xyz.z;
			return m;
		}
#endregion

		/// <summary>
		/// apply a ring, replacing any existing one.
		/// </summary>
		/// <param name="parent">parent to rings to where you want them</param>
		public void Apply(Transform parent)
		{
			// Find and destroy an old ring
			Transform rings = parent.FindChild(sRootName);
			if (rings != null) {
				Object.DestroyImmediate(rings.gameObject);
			}

			// Require sun & ring texture
			if (!SunLight.exists || texture == null || prefab == null) {
				return;
			}

			var ringGo = (GameObject)GameObject.Instantiate(prefab);
			var filter = ringGo.GetComponent<MeshFilter>();
			var bounds = filter.sharedMesh.bounds;
			// Mesh bounds narrower than 10 on x are multiplied by 10 on every axis: a size of (2,
			// 0.1, 2) becomes (20, 1, 20). The change is written to the shared mesh, so every
			// object using that mesh sees the larger bounds.
			if (bounds.size.x < 10.0f) {
				var size = bounds.size;
				size.x *= 10.0f;
				size.y *= 10.0f;
				size.z *= 10.0f;
				bounds.size = size;
				filter.sharedMesh.bounds = bounds;
			}

			// Put this ring where we want it
			ringGo.name = sRootName;
			rings = ringGo.transform;
			rings.parent = parent;
			rings.Reset();
			rings.localRotation  = Quaternion.Euler(-90, 0, 0);
			var renderer = rings.GetComponent<Renderer>();

			// Set material properties
			var mat = new Material(renderer.sharedMaterial);
			renderer.sharedMaterial = mat;
			mat.SetColor("shadowUmbraColor", SunLight.instance.ambientColor);
			mat.SetColor("shadowPenumbraColor", Color.Lerp(SunLight.instance.ambientColor, SunLight.instance.mLight.color, 0.35f));
			mat.SetFloat("ringRadius", radius);
			mat.SetFloat("ringWidth", width);
			mat.SetTexture("ringTexture", texture);

			// Set actual ring shadow coordinates
			Vector3 whVector = rings.position;
			Vector3 sunVector = SunLight.instance.transform.position;
			var starDirVector = (sunVector - whVector).normalized;
			// The surface radius is 0.03 of the parent's x scale. With a parent scale of 2 it is
			// 0.06, so the scale below is 1/0.06, about 16.7.
			float whSurfRad = 0.03f * parent.lossyScale.x;
			mat.SetFloat("shadowRatio", 40.0f);
			mat.SetFloat("shadowScale", 0.08f);
			var direction = (whVector - sunVector).normalized;
			var rotation = Quaternion.FromToRotation(direction, Vector3.forward);
			float scale = 1.0f / whSurfRad;
			var scaleXYZ = new Vector3(scale, scale, scale);

			var T = Translation(-whVector);
			var R = Rotation(rotation);
			var S = Scaling(scaleXYZ);
			// Applied right to left: translate the ring's position to the origin, rotate the
			// sun-to-ring direction onto +Z, then scale by 1/whSurfRad.
			var M = S * R * T;

			mat.SetMatrix("shadowMatrix", M);
			mat.SetVector("starDirection", starDirVector);
		}
	}
}
