/*
 * Exercises the space scene's visual components directly on engine objects. These are camera shots
 * blended by weight with drift and shake, cached 3D noise, the space camera's warp mask, the map
 * camera's zoom and screen markers, time-budgeted asteroid flotsam, and the planet, nebula, ring
 * and belt descriptors that build materials and child objects. Static helpers create the smallest
 * objects each component reads. Tests advance the engine by single frames or timed runs so that
 * per-frame updates happen before each assertion.
 */
using System.Collections.Generic;
using DG.Tweening;
using TelveVia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class SpaceVisualsTests : EngineTest
	{
		/// <summary>
		/// Builds a camera shot placed at position with field of view fov; the manager blends shots
		/// by their weight.
		/// </summary>
		static LayeredCamShot Shot(string name, Vector3 position, float fov)
		{
			var shot = new GameObject(name).AddComponent<LayeredCamShot>();
			shot.transform.position = position;
			shot.cam.fieldOfView = fov;
			return shot;
		}

		[Fact]
		public void LayeredCameraCrossFadesShotsThenDriftsAndShakesAroundThem()
		{
			var camGo = new GameObject("SpaceCamera");
			// No Camera is added explicitly: the one read next comes with the manager component.
			camGo.tag = "MainCamera";
			camGo.AddComponent<LayeredCamMgr>();
			var cam = camGo.GetComponent<Camera>();
			var a = Shot("back", new Vector3(0f, 0f, -10f), 40f);
			var b = Shot("room", new Vector3(10f, 0f, -10f), 60f);
			a.weight = 1f;

			// With only shot a weighted, one frame puts the camera exactly at a's position and
			// field of view.
			EngineLoop.Frame();
			Assert.Equal(a.transform.position, camGo.transform.position);
			Assert.Equal(40f, cam.fieldOfView);

			// Linear one-second ramps move the weight from a to b. Halfway, x should be near 5
			// (between 0 and 10) and the field of view near 50 (between 40 and 60).
			a.RampWeight(1f, 0f, Ease.Linear);
			b.RampWeight(1f, 1f, Ease.Linear);
			EngineLoop.Run(0.5f);
			Assert.InRange(camGo.transform.position.x, 4f, 6f);
			Assert.InRange(cam.fieldOfView, 48f, 52f);
			// A further 0.6 seconds passes the end of the ramps, leaving b alone at full weight.
			EngineLoop.Run(0.6f);
			Assert.Equal(b.transform.position, camGo.transform.position);
			Assert.Equal(60f, cam.fieldOfView);

			// Drift moves the camera off the shot by a small nonzero amount, kept under 0.05
			// units.
			var drift = camGo.AddComponent<LayeredCamShot_Drift>();
			EngineLoop.Run(1f);
			float offset = Vector3.Distance(b.transform.position, camGo.transform.position);
			Assert.InRange(offset, 1e-5f, 0.05f);

			var shaker = new GameObject("shaker").AddComponent<CameraShaker>();
			// The shake feeds the drift's rotation amplitude. At intensity 0.5 the amplitude
			// becomes Lerp(0.02, 1, 0.5) = 0.51, and stopping the shake returns it to 0.02.
			shaker.camShakes = new[] { new CameraShaker.CameraShake { rotAmplitude = 1f, rotVelocity = new Vector3(5f, 5f, 5f) } };
			EngineLoop.Frame();
			shaker.intensity = 0.5f;
			shaker.DoShake(0);
			Assert.Equal(Mathf.Lerp(0.02f, 1f, 0.5f), drift.rotationAmplitude, 4);
			shaker.StopShake();
			Assert.Equal(0.02f, drift.rotationAmplitude, 4);

			// With drift disabled, the next frame returns the camera exactly to the shot, so drift
			// leaves no lasting offset.
			drift.enabled = false;
			EngineLoop.Frame();
			Assert.Equal(b.transform.position, camGo.transform.position);
		}

		[Fact]
		public void CachedNoiseIsRepeatableWithinRangeAndWrapsAtItsEdges()
		{
			// Two assets with the same cell counts and frequency must produce identical data of 8
			// × 6 × 4 = 192 values, all in [-1, 1] and not all equal.
			var first = ScriptableObject.CreateInstance<CachedNoise3D>();
			var second = ScriptableObject.CreateInstance<CachedNoise3D>();
			first.cellCountX = second.cellCountX = 8;
			first.cellCountY = second.cellCountY = 6;
			first.cellCountZ = second.cellCountZ = 4;
			first.frequency = second.frequency = 0.3f;
			first.GenerateNoise();
			second.GenerateNoise();

			Assert.Equal(8 * 6 * 4, first.data.Length);
			Assert.Equal(first.data, second.data);
			Assert.All(first.data, v => Assert.InRange(v, -1f, 1f));
			Assert.Contains(first.data, v => v != first.data[0]);
			// Wrapped lookups reduce each coordinate by its cell count. 11 in 8 gives 3, -4 in 6
			// gives 2, and 13 in 4 gives 1, which matches the plain lookup at (3, 2, 1).
			Assert.Equal(first.GetData(3, 2, 1), first.GetWrappedData(3 + 8, 2 - 6, 1 + 4 * 3));

			// Changing only the frequency changes the data, so frequency takes part in generation.
			second.frequency = 0.31f;
			second.GenerateNoise();
			Assert.NotEqual(first.data, second.data);
		}

		[Fact]
		public void SpaceCameraIsTheSingletonAndWarpShowsOnlyTheWarpLayer()
		{
			var space = new GameObject("SpaceCamera").AddComponent<SpaceCamera>();
			Assert.True(SpaceCamera.exists);
			Assert.Same(space, SpaceCamera.instance);
			space.cam.cullingMask = 0x0FFF;

			// Warp narrows the culling mask to bit 27 alone. Turning warp on twice and then off
			// still restores the earlier mask, so the second call leaves the saved mask as it was.
			space.SetWarp(true);
			Assert.Equal(1 << 27, space.cam.cullingMask);
			space.SetWarp(true);
			space.SetWarp(false);
			Assert.Equal(0x0FFF, space.cam.cullingMask);
		}

		[Fact]
		public void MapCameraZoomsWithinItsRangeAndMarkersFollowTheView()
		{
			var pivot = new GameObject("pivot").transform;
			var arm = new GameObject("arm").transform;
			arm.SetParent(pivot, false);
			var cam = new GameObject("mapcam").AddComponent<Camera>();
			cam.transform.SetParent(arm, false);
			cam.transform.localPosition = new Vector3(0f, 0.75f, -15f);
			// The controller works against the plane through the origin facing -z, with zoom
			// limited to the range 1.5 to 15.
			var input = new MapCameraInputController(cam, pivot, new Plane(new Vector3(0, 0, -1), 0), 1.5f, 15f);

			// Half zoomed out is 1.5 + 0.5 × (15 − 1.5) = 8.25, which is also half zoomed in. The
			// camera's local direction keeps y near 0.05, as 0.75 / 15.02 gives for the starting
			// offset.
			input.PercentZoomedOut = 0.5f;
			Assert.Equal(8.25f, input.CurrentZoom, 3);
			Assert.Equal(0.5f, input.PercentZoomedIn, 3);
			Assert.Equal(0.05f, cam.transform.localPosition.normalized.y, 2);
			// Zoom is clamped at both ends: 100 becomes 15, and a percentage of -1 maps to the
			// minimum, 1.5.
			input.SetZoom(100f);
			Assert.Equal(15f, input.CurrentZoom, 3);
			Assert.Equal(1.5f, input.PercentZoomedOutToZoomValue(-1f), 3);

			// An 800 by 600 canvas hosts the marker; the frames around the update let the marker's
			// own update run before its position is read.
			var canvas = new GameObject("canvas", typeof(RectTransform)).GetComponent<RectTransform>();
			canvas.sizeDelta = new Vector2(800f, 600f);
			var marker = new GameObject("marker", typeof(RectTransform)).AddComponent<SectorMapBillboard>();
			marker.transform.SetParent(canvas, false);
			EngineLoop.Frame();
			marker.UpdatePosition(new Vector2(0f, 0f), cam, input);
			EngineLoop.Frame();
			var centred = ((RectTransform)marker.transform).anchoredPosition;

			// Moving the view to x = -5 must move the marker for the world origin to the right on
			// the screen.
			input.SetPosition(-5f, 0f, 0f);
			EngineLoop.Frame();
			Assert.True(((RectTransform)marker.transform).anchoredPosition.x > centred.x);
		}

		static Gradient TwoColours(Color from, Color to)
		{
			var g = new Gradient();
			g.SetKeys(new[] { new GradientColorKey(from, 0f), new GradientColorKey(to, 1f) }, new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
			return g;
		}

		/// <summary>
		/// A two-vertex mesh and a material whose shader is looked up by the same name give the
		/// descriptors a renderer and a mesh to copy from.
		/// </summary>
		static GameObject MeshPrefab(string name)
		{
			var prefab = new GameObject(name);
			var mesh = new Mesh();
			mesh.vertices = new[] { Vector3.zero, Vector3.one };
			prefab.AddComponent<MeshFilter>().sharedMesh = mesh;
			prefab.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find(name));
			return prefab;
		}

		/// <summary>
		/// A nebula with a black-to-white main gradient and the given fog colour, which the planet
		/// test reads to tint its colours.
		/// </summary>
		static NebulaDescriptor Nebula(Color fog)
		{
			var nebula = new GameObject("nebula").AddComponent<NebulaDescriptor>();
			nebula.data.main = new TextureOrGrad { gradient = TwoColours(Color.black, Color.white) };
			nebula.data.fogColor = fog;
			return nebula;
		}

		static CachedNoise3D SmallNoise()
		{
			var noise = ScriptableObject.CreateInstance<CachedNoise3D>();
			noise.cellCountX = noise.cellCountY = noise.cellCountZ = 5;
			noise.frequency = 0.3f;
			noise.GenerateNoise();
			return noise;
		}

		/// <summary>
		/// Builds one flotsam descriptor from a config with two prefabs and the given noise, seed
		/// and time budget in milliseconds. With finish set, 2000 frames give the placement time to
		/// end. The first child is the holder of the placed objects.
		/// </summary>
		static Transform Flotsam(CachedNoise3D noise, int seed, float maxMs, bool finish)
		{
			var config = ScriptableObject.CreateInstance<FlotsamAsteroidConfigAsset>();
			config.noise = noise;
			config.prefabs = new[] { new GameObject("rock"), new GameObject("boulder") };
			config.densityThreshold = -0.2f;
			var flotsam = new GameObject("flotsam").AddComponent<FlotsamDescriptor>();
			EngineLoop.Frame();
			flotsam.datas = new[] { new FlotsamDescriptor.Data { config = config, randSeed = seed } };
			flotsam.Apply(maxMs);
			if (finish)
			{
				EngineLoop.Frames(2000);
			}
			return flotsam.transform.GetChild(0);
		}

		/// <summary>
		/// Records each placed child's name, local position, rotation and x scale as one string, so
		/// two runs can be compared in order.
		/// </summary>
		static List<string> Placements(Transform holder)
		{
			var placed = new List<string>();
			for (int i = 0; i < holder.childCount; i++)
			{
				var t = holder.GetChild(i);
				placed.Add(t.name + t.localPosition + t.rotation.eulerAngles + t.localScale.x);
			}
			return placed;
		}

		[Fact]
		public void FlotsamIsPlacedTheSameForTheSameSeedAndOtherwiseForAnother()
		{
			var noise = SmallNoise();
			var first = Placements(Flotsam(noise, 5, 8f, true));
			var again = Placements(Flotsam(noise, 5, 8f, true));
			var other = Placements(Flotsam(noise, 6, 8f, true));

			// The same seed and noise give the same placements in the same order, while seed 6
			// gives different ones.
			Assert.True(first.Count > 10);
			Assert.Equal(first, again);
			Assert.NotEqual(first, other);
		}

		[Fact]
		public void FlotsamCreationYieldsToTheFrameWhenOverItsTimeBudget()
		{
			var noise = SmallNoise();
			// A 1000 ms budget lets one Apply place everything, which gives the total count. A
			// budget of -1 places one object in Apply and one more each frame, on layer 19.
			int total = Flotsam(noise, 3, 1000f, false).childCount;

			var holder = Flotsam(noise, 3, -1f, false);
			Assert.Equal(1, holder.childCount);
			EngineLoop.Frame();
			Assert.Equal(2, holder.childCount);
			Assert.Equal(19, holder.GetChild(0).gameObject.layer);
			EngineLoop.Frames(total);
			Assert.Equal(total, holder.childCount);
		}

		[Fact]
		public void PlanetAppliesItsPaletteTintedByTheNebulaFog()
		{
			// The fog has hue 0.6. The far atmosphere colour (hue 0.1, saturation 0.5, brightness
			// 0.7) reaches the material with the fog's hue and its own saturation and brightness.
			var fog = new HSBColor(0.6f, 0.8f, 0.9f, 1f).ToColor();
			Nebula(fog);
			var planet = new GameObject("planet").AddComponent<PlanetDescriptor>();
			var lod = new GameObject("lod").AddComponent<LODGroup>();
			lod.transform.SetParent(planet.transform, false);
			var renderers = new List<Renderer>();
			foreach (var level in new[] { "high", "med", "low" })
			{
				var go = new GameObject(level);
				go.transform.SetParent(lod.transform, false);
				renderers.Add(go.AddComponent<MeshRenderer>());
			}
			planet.meshRoot = lod;
			var clouds = new GameObject("clouds").AddComponent<Clouds>();
			clouds.transform.SetParent(planet.transform, false);
			var atmosphere = new GameObject("atmosphere", typeof(MeshRenderer)).AddComponent<Atmosphere>();
			atmosphere.transform.SetParent(planet.transform, false);
			planet.data.SurfaceGradient = new TextureOrGrad { gradient = TwoColours(Color.red, Color.green) };
			planet.data.AtmosphereFar = new HSBColor(0.1f, 0.5f, 0.7f, 1f).ToColor();
			planet.data.AtmosphereHeight = 2f;
			planet.data.CloudDensity = 3f;
			planet.data.Lighting = planet.data.DensityColor = planet.data.TwilightColor = TwoColours(Color.white, Color.black);

			EngineLoop.Frame();

			// The LOD levels share one material, and the surface gradient is baked into a
			// 128-pixel strip from red at the first pixel to green at the last.
			var mat = renderers[0].sharedMaterial;
			Assert.Same(mat, renderers[2].sharedMaterial);
			var gradient = (Texture2D)mat.GetTexture("_gradient");
			Assert.Equal(128, gradient.width);
			Assert.Equal(Color.red, gradient.GetPixel(0, 0));
			Assert.Equal(Color.green, gradient.GetPixel(127, 0));
			var far = new HSBColor(mat.GetColor("_atmosphere_far"));
			Assert.Equal(0.6f, far.h, 2);
			Assert.Equal(0.5f, far.s, 2);
			Assert.Equal(0.7f, far.b, 2);
			Assert.Equal(1.1f, clouds.transform.localScale.x, 4);
			Assert.Equal(3f, clouds.myMat.GetFloat("cloudDensity"));
			Assert.Equal(1.2f, atmosphere.transform.localScale.x, 4);
			Assert.Equal(32, atmosphere.GetComponent<Renderer>().sharedMaterial.GetTexture("atmosphereTexture").width);

			// Once a baked texture is set, Apply puts it on the material as the diffuse texture
			// and sets the emissive multiplier to 0.
			planet.bakedTex = new Texture2D(4, 4, TextureFormat.RGB24, false);
			planet.Apply();
			Assert.Same(planet.bakedTex, renderers[1].sharedMaterial.GetTexture("_diffuse_tex"));
			Assert.Equal(0f, renderers[1].sharedMaterial.GetFloat("_emissive_mult"));
		}

		[Fact]
		public void NebulaBuildsItsLayersAndFogsTheSpaceCameraOnceItExists()
		{
			// Entry 0 uses its own texture as the secondary gradient as is, while entry 1's
			// gradient and the main gradient are baked into 128-wide textures. Each entry becomes
			// one child on layer 16 with the entry's rotation.
			var nebula = Nebula(new Color(0.2f, 0.3f, 0.9f, 1f));
			nebula.prefab = MeshPrefab("nebula-layer");
			var own = new Texture2D(8, 1);
			nebula.data.entries = new[]
			{
				new NebulaDescriptor.Entry { texture = new Texture2D(2, 2), secondaryGrad = new TextureOrGrad { texture = own }, rotation = new Vector3(0f, 30f, 0f) },
				new NebulaDescriptor.Entry { texture = new Texture2D(2, 2), secondaryGrad = new TextureOrGrad { gradient = TwoColours(Color.blue, Color.white) } }
			};
			nebula.data.fogAlpha = 0.5f;
			nebula.data.fogStartDistance = 120f;
			nebula.data.backgroundColor = Color.gray;

			EngineLoop.Frame();
			Assert.Equal(2, nebula.transform.childCount);
			var layer = nebula.transform.GetChild(0);
			var mat = layer.GetComponent<Renderer>().sharedMaterial;
			Assert.Equal(16, layer.gameObject.layer);
			Assert.Same(nebula.data.entries[0].texture, mat.GetTexture("_nebulatexture"));
			Assert.Same(own, mat.GetTexture("_gradientG"));
			Assert.Equal(128, mat.GetTexture("_gradientR").width);
			Assert.Equal(30f, layer.eulerAngles.y, 3);
			Assert.Equal(128, nebula.transform.GetChild(1).GetComponent<Renderer>().sharedMaterial.GetTexture("_gradientG").width);

			// The fog settings wait for a space camera. Once one exists, the next frame copies
			// start distance 120, density 0.0015, the fog colour and the background colour.
			var space = new GameObject("SpaceCamera").AddComponent<SpaceCamera>();
			var fog = space.gameObject.AddComponent<AlphaSortedGlobalFog>();
			EngineLoop.Frame();
			Assert.Equal(120f, fog.startDistance);
			Assert.Equal(0.0015f, fog.globalDensity, 6);
			Assert.Equal(nebula.data.fogColor, fog.clearColor);
			Assert.Equal(Color.gray, space.cam.backgroundColor);

			// Applying again replaces the layers, so the count stays at 2.
			nebula.Apply();
			EngineLoop.Frame();
			Assert.Equal(2, nebula.transform.childCount);
		}

		[Fact]
		public void RingsAndAsteroidBeltsNeedASunAndReplaceTheOldOnes()
		{
			var planet = new GameObject("planet").transform;
			var ring = new RingDescriptor { texture = new Texture2D(2, 2), prefab = MeshPrefab("ring"), radius = 2f, width = 1f };
			var belt = new AsteroidDescriptor { diffuse = new Texture2D(2, 2), prefab = MeshPrefab("belt"), widthRadius = new Vector2(0.5f, 3f) };

			// Without a sun light, nothing is built.
			PlanetDescriptor.ApplyChildren(planet, belt, ring);
			Assert.Equal(0, planet.childCount);

			var sun = new GameObject("sun").AddComponent<SunLight>();
			sun.transform.position = new Vector3(100f, 0f, 0f);
			sun.GetComponent<Light>().color = Color.yellow;
			// Two calls with a sun still leave two children, because each call replaces the
			// earlier ring and belt.
			PlanetDescriptor.ApplyChildren(planet, belt, ring);
			PlanetDescriptor.ApplyChildren(planet, belt, ring);

			Assert.Equal(2, planet.childCount);
			var rings = planet.FindChild(RingDescriptor.sRootName);
			var ringMat = rings.GetComponent<Renderer>().sharedMaterial;
			// The ring material takes the radius 2, the sun's ambient colour as umbra, and ambient
			// blended 35% toward the light colour as penumbra. Its star direction is the
			// normalised direction to the sun at (100, 0, 0), which is (1, 0, 0).
			Assert.Equal(2f, ringMat.GetFloat("ringRadius"));
			Assert.Equal(sun.ambientColor, ringMat.GetColor("shadowUmbraColor"));
			Assert.Equal(Color.Lerp(sun.ambientColor, Color.yellow, 0.35f), ringMat.GetColor("shadowPenumbraColor"));
			Assert.Equal(new Vector4(1f, 0f, 0f, 0f), ringMat.GetVector("starDirection"));
			Assert.True(rings.GetComponent<MeshFilter>().sharedMesh.bounds.size.x >= 10f);
			// The belt root is scaled to 0.01 and takes the outer radius 3 from widthRadius.y. It
			// gets a material of its own rather than the prefab's.
			var asteroids = planet.FindChild(AsteroidDescriptor.sRootName);
			Assert.Equal(0.01f, asteroids.localScale.x, 5);
			Assert.Equal(3f, asteroids.GetComponent<Renderer>().sharedMaterial.GetFloat("_radius"));
			Assert.NotSame(belt.prefab.GetComponent<Renderer>().sharedMaterial, asteroids.GetComponent<Renderer>().sharedMaterial);
		}
	}
}
