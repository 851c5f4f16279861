/*
 * Describes an asteroid ring and builds it under a parent. Apply swaps any earlier ring for a new
 * prefab instance and copies its material. It feeds the descriptor's fields and the sun's colours
 * and position into the copy. It also sets a shadow matrix built from the static matrix helpers.
 */
namespace TelveVia
{
	using System;
	using UnityEngine;

	[Serializable]
	public class AsteroidDescriptor
	{
		public Texture2D diffuse = null;
		public Texture2D height = null;
		public GameObject prefab = null;

		[Range(0, 1)]
		public float frequency = 1f;

		public Vector2 widthRadius = Vector2.zero;
		public Vector4 scaleHeightRateSpeed = Vector4.one;

		/// <summary>
		/// Apply uses this name both to find an earlier ring and to name the new one, so a repeat
		/// Apply replaces the ring rather than adding a second.
		/// </summary>
		public static string sRootName = "asteroids";

		/// <summary>
		/// Clears only the textures; the prefab and numeric settings stay. Apply called afterwards
		/// just removes an existing ring, because diffuse is null.
		/// </summary>
		public void Clear()
		{
			diffuse = null;
			height = null;
		}

		public static Matrix4x4 Rotation(Quaternion q)
		{
			Matrix4x4 m = Matrix4x4.TRS(Vector3.zero, q, Vector3.one);
			return m;
		}

		/// <summary>
		/// This is the identity matrix with the offset in the fourth column, so it moves a point by
		/// xyz when multiplied on its left.
		/// </summary>
		public static Matrix4x4 Translation(Vector3 xyz)
		{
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

		public void Apply(Transform parent)
		{
			Transform old = parent.FindChild(AsteroidDescriptor.sRootName);
			if(old != null)
			{
				// The old ring is destroyed before the early return. A call without a sun, diffuse
				// or prefab therefore still clears the ring.
				GameObject.DestroyImmediate(old.gameObject);
			}
			if(!SunLight.exists || diffuse == null || prefab == null)
				return;

			GameObject aRoot = GameObject.Instantiate(prefab) as GameObject;
			MeshFilter meshFilter = aRoot.GetComponent<MeshFilter>();
			Bounds originalBounds = meshFilter.sharedMesh.bounds;
			// make sure the bounds is big enough..
			if(originalBounds.size.x < 10)
			{
				// All three axes grow tenfold when x is under 10, so a size of 4 becomes 40. This
				// writes to the shared mesh, so every user of that mesh gets the larger bounds.
				Vector3 size = originalBounds.size;
				size.x *= 10;
				size.y *= 10;
				size.z *= 10;
				originalBounds.size = size;
				meshFilter.sharedMesh.bounds = originalBounds;
			}
			old = aRoot.transform;
			aRoot.name = AsteroidDescriptor.sRootName;
			old.parent = parent;
			old.localRotation = Quaternion.identity;
			old.localPosition = Vector3.zero;
			old.localScale = (0.01f).asVector3();
			Renderer r = aRoot.GetComponent<Renderer>();
			// The material is copied so the per-ring values set below do not change the prefab's
			// shared material.
			Material m = new Material(r.sharedMaterial);
			r.sharedMaterial = m;
			m.SetColor("shadowUmbraColor", SunLight.instance.ambientColor);
			// The penumbra colour sits 35% of the way from the ambient colour to the sun light
			// colour.
			m.SetColor("shadowPenumbraColor", Color.Lerp(SunLight.instance.ambientColor, SunLight.instance.mLight.color, 0.35f));
			m.SetTexture("difTex", diffuse);
			m.SetTexture("heightTex", height);
			m.SetFloat("_width", widthRadius.x);
			m.SetFloat("_radius", widthRadius.y);
			m.SetFloat("_size", scaleHeightRateSpeed.x);
			m.SetFloat("ringHeight", scaleHeightRateSpeed.y);
			m.SetFloat("spinRateMax", scaleHeightRateSpeed.z);
			m.SetFloat("_speed", scaleHeightRateSpeed.w);
			m.SetFloat("_density", frequency);

			// Calculate matrix for the mesh creation.
			Vector3 center = old.position;
			Vector3 sunPos = SunLight.instance.transform.position;
			m.SetVector("starPositionRaw", sunPos);
			m.SetVector("centerPosition", center);

			const float shadowScale = 0.03f;
			// For example, a parent x scale of 100 gives an atmoSize of 3, so fS below is about
			// 0.333.
			float atmoSize = shadowScale * parent.lossyScale.x;
			m.SetFloat("shadowRatio", 40f);
			m.SetFloat("shadowScale", 0.08f);

			Vector3 sunVec = (center - sunPos).normalized;

			// Calculate the rotation quaternion
			Quaternion q = Quaternion.FromToRotation(sunVec, Vector3.forward);

			float fS = 1.0f / atmoSize;
			Vector3 vScale = new Vector3(fS, fS, fS);

			// calculate matrix.
			Matrix4x4 matTranslation = Translation(-center);
			Matrix4x4 matRot = Rotation(q);
			Matrix4x4 matScale = Scaling(vScale);

			// multiply.
			Matrix4x4 matResult = matScale * matRot * matTranslation;
			// Applied right to left, this moves the ring centre to the origin. It then turns the
			// centre-from-sun direction onto +Z and scales by fS.
			m.SetMatrix("shadowMatrix", matResult);
		}
	}
}
