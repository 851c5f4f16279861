/*
 * Stores a planet's look settings and builds a material from them. Apply() clears previously
 * generated objects, creates a new material with a shader chosen from the baked texture and the
 * quality level, and puts it on the "high", "med" and "low" children. It then writes either the
 * procedural surface settings or the baked texture, plus the shared colours, and configures the
 * Clouds and Atmosphere children. Finally it rebuilds the asteroid and ring children. Objects it
 * creates go into generatedObjects, which Cleanup destroys on each Apply and on destroy. Update
 * spins the mesh root every frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace TelveVia
{
    /// <summary>
    /// Holds the properties of a planet and some monobehaviours.
    /// Assumes singleton-ness of the SectorPanel and NebulaDescriptor, since this will only exist there.
    /// </summary>
    [ExecuteInEditMode]
    public class PlanetDescriptor : MonoBehaviour
    {
        [System.Serializable]
        public class Data
        {
            public Texture2D SurfaceTop;
            /// <summary>
            /// Water height is kept within 0..1 because it also serves as the base of the overlay
            /// height range in Apply.
            /// </summary>
            [Range(0f, 1f)]
            public float WaterHeight;
            public float AtmosphereHeight;
            public float CloudSpeed;
            public float CloudDensity;
            public Texture2D SurfaceFront;
            public Texture2D SurfaceSide;
            public Texture2D CloudTex1;
            public Texture2D CloudTex2;
            public Texture2D TechTex;
            [Range(0f, 1f)]
            public float TechHeight;
            /// <summary>
            /// A set texture takes precedence. Otherwise Apply bakes the gradient into a 128-wide
            /// texture.
            /// </summary>
            public TextureOrGrad SurfaceGradient;
            public Color NightLightColor;
            public Color OverlayColor;
            public float DayLightEmissive;
            public Color WaterDiffuse;
            public Color WaterSpecular;
            public Color ShorelineColor;
            public float WaterEmissive;
            public Color AtmosphereNear;
            public Color AtmosphereFar;
            public Color CloudColor = Color.white;
            public Gradient Lighting;
            public Gradient DensityColor;
            public Gradient TwilightColor;
            public float TechTiling = 3f;
            public float CloudTiling = 1f;
            /// <summary>
            /// This is used as degrees per second in Update. Apply also adds 30 times this value to
            /// the cloud speed.
            /// </summary>
            public float PlanetRotationSpeed = 0.2f;
            public Vector2 TopOffset = new Vector2(1, 1);
            public Vector2 FrontOffset = new Vector2(1, 1);
            public Vector2 SideOffset = new Vector2(1, 1);
            public Vector3 SurfaceScales = Vector3.one;
            public AsteroidDescriptor AsteroidDesc;
            public RingDescriptor RingDesc;
        }

        // Public references
        public Data data = new Data();
        public LODGroup meshRoot;

        public Shader highShader;
        public Shader mediumShader;
        public Shader bakedShader;

        /// <summary>
        /// Replaced by a new material on every Apply().
        /// </summary>
        private Material myMat;

        public Texture2D bakedTex;

        /// <summary>
        /// These are objects this component created and must destroy itself: generated gradient
        /// textures and materials.
        /// </summary>
        private List<UnityEngine.Object> generatedObjects = new List<UnityEngine.Object>();

        void OnDestroy()
        {
             Cleanup ();
        }

        void Cleanup()
        {
            for (int i = 0; i < generatedObjects.Count; ++i)
            {
                // Unity objects that were already destroyed compare equal to null, so they are
                // skipped.
                if (generatedObjects[i] != null)
                {
                    DestroyImmediate(generatedObjects[i]);
                }
            }
            generatedObjects.Clear();
        }

        /// <summary>
        /// NebulaDescriptor.instance must be set before this runs, since its fog colour is read
        /// without a null check.
        /// </summary>
        public void Apply(Material m)
        {
            if (bakedTex == null)
            {
                if (data.SurfaceGradient.texture == null)
                {
                    Texture2D gradient = GradientUtl.GradientToTexture(data.SurfaceGradient.gradient, 128, true);
                    // A new texture is made on each Apply, and tracking it lets the next Cleanup
                    // free it.
                    generatedObjects.Add(gradient);
                    m.SetTexture("_gradient", gradient);
                }
                else
                {
                    m.SetTexture("_gradient", data.SurfaceGradient.texture);
                }
                m.SetTexture("_top_normheight", data.SurfaceTop);
                m.SetTexture("_front_normheight", data.SurfaceFront);
                m.SetTexture("_side_normheight", data.SurfaceSide);
                m.SetTextureOffset("_top_normheight", data.TopOffset);
                m.SetTextureScale("_top_normheight", data.SurfaceScales.xx());
                m.SetTextureOffset("_front_normheight", data.FrontOffset);
                m.SetTextureScale("_front_normheight", data.SurfaceScales.yy());
                m.SetTextureOffset("_side_normheight", data.SideOffset);
                m.SetTextureScale("_side_normheight", data.SurfaceScales.zz());

                m.SetFloat("_water_height", data.WaterHeight);
                m.SetTexture("_overlay_tex", data.TechTex);
                m.SetTextureScale("_overlay_tex", new Vector2(data.TechTiling, data.TechTiling));

                float maxMegaHeight = 0f;
                if (data.TechHeight > 0f)
                    maxMegaHeight = data.WaterHeight + (data.TechHeight) * (1f - data.WaterHeight);
                m.SetFloat("_overlay_max_height", maxMegaHeight);
            }
            else
            {
                m.SetTexture("_diffuse_tex", bakedTex);
                // Emission is turned on only for the alpha-bearing formats listed here. Any other
                // format sets the multiplier to 0.
                bool activateIlluminate =
                            bakedTex.format == TextureFormat.ARGB32
            ||          bakedTex.format == TextureFormat.ARGB4444
            ||          bakedTex.format == TextureFormat.ATC_RGBA8
            ||          bakedTex.format == TextureFormat.ETC2_RGBA8
            ||          bakedTex.format == TextureFormat.BGRA32
            ||          bakedTex.format == TextureFormat.DXT5
            ||          bakedTex.format == TextureFormat.PVRTC_RGBA2
            ||          bakedTex.format == TextureFormat.PVRTC_RGBA4
            ||          bakedTex.format == TextureFormat.RGBA4444
            ;
                m.SetFloat("_emissive_mult", activateIlluminate ? 1f : 0f);
            }

            NebulaDescriptor neb = NebulaDescriptor.instance;
            HSBColor hueFog = new HSBColor(neb.data.fogColor);
            HSBColor atmosFar = new HSBColor(data.AtmosphereFar);
            // h is copied from the fog colour's HSBColor into the far atmosphere colour's HSBColor
            // before converting back to a Color.
            atmosFar.h = hueFog.h;
            Color cAtmosFar = atmosFar.ToColor();

            m.SetColor("_night_light_color", data.NightLightColor);
            m.SetFloat("_day_light_emis", data.DayLightEmissive);

            m.SetColor("_water_color", data.WaterDiffuse);
            m.SetColor("_water_spec", data.WaterSpecular);
            m.SetFloat("_water_emissive", data.WaterEmissive);
            m.SetColor("_shoreline_color", data.ShorelineColor);

            m.SetColor("_atmosphere_near", data.AtmosphereNear);
            m.SetColor("_atmosphere_far", cAtmosFar);
            m.SetColor("_overlay_tint", data.OverlayColor);

            Clouds cloud = GetComponentInChildren<Clouds>();
            if (cloud != null)
                cloud.Setup(data.AtmosphereHeight, data.CloudDensity, data.CloudTex1, data.CloudTex2, data.CloudSpeed + data.PlanetRotationSpeed * 30f, data.CloudColor,
                    data.DensityColor, data.TwilightColor, data.CloudTiling);

            Atmosphere atmos = GetComponentInChildren<Atmosphere>();
            if (atmos != null)
                atmos.Setup(data.AtmosphereHeight, data.DensityColor, data.Lighting, data.TwilightColor);

            ApplyChildren(transform, data.AsteroidDesc, data.RingDesc);
        }

        /// <summary>
        /// Any existing asteroid and ring roots, found by name under owner, are removed first. New
        /// ones are made only when a descriptor is present and has its diffuse or texture set, so a
        /// missing descriptor leaves no child.
        /// </summary>
        public static void ApplyChildren(Transform owner, AsteroidDescriptor aDesc, RingDescriptor rDesc)
        {
            Transform asteroidRoot = owner.FindChild(AsteroidDescriptor.sRootName);
            Transform ringRoot = owner.FindChild(RingDescriptor.sRootName);

            if (asteroidRoot != null)
            {
                // DestroyImmediate removes the child at once, which edit mode requires. It also
                // means the root is gone before Apply creates a new one.
                DestroyImmediate(asteroidRoot.gameObject);
            }
            if (ringRoot != null)
            {
                DestroyImmediate(ringRoot.gameObject);
            }
            if (aDesc != null && aDesc.diffuse != null)
            {
                aDesc.Apply(owner);
            }
            if (rDesc != null && rDesc.texture != null)
            {
                rDesc.Apply(owner);
            }
        }
        /// <summary>
        /// All three LOD children must exist. If any is missing, the method logs and assigns
        /// nothing. sharedMaterial makes all three use this one material instance.
        /// </summary>
        public static void ApplyMaterialToMeshes(GameObject root, Material m)
        {
            Transform high = root.transform.FindChild("high");
            Transform med = root.transform.FindChild("med");
            Transform low = root.transform.FindChild("low");
            if (high == null || med == null || low == null)
            {
                Debug.Log("Error: Planet missing LOD mesh");
                return;
            }
            high.GetComponent<Renderer>().sharedMaterial = m;
            med.GetComponent<Renderer>().sharedMaterial = m;
            low.GetComponent<Renderer>().sharedMaterial = m;
        }
        /// <summary>
        /// The shader is chosen this way: bakedShader whenever a baked texture is set, mediumShader
        /// at the kMedium quality level, and highShader for every other level. The new material is
        /// tracked for Cleanup and put on the LOD meshes before it is returned.
        /// </summary>
        private Material GetMaterial()
        {
            if (myMat != null)
            {
                DestroyObject(myMat);
                generatedObjects.Remove(myMat);
            }
            if (bakedTex != null)
                myMat = new Material(bakedShader);
            else
                myMat = new Material(QualityManager.instance.shaderQuality == QualityManager.ShaderLevel.kMedium ? mediumShader : highShader);

            generatedObjects.Add(myMat);

            ApplyMaterialToMeshes(meshRoot.gameObject, myMat);

            return myMat;
        }
        void Start()
        {
            // The Application.isPlaying check keeps ExecuteInEditMode from applying the material
            // automatically in the editor.
            if (Application.isPlaying)
                Apply();
        }

        public void Apply()
        {
            // Cleanup has to run before GetMaterial, because it destroys everything in
            // generatedObjects. Running it afterwards would destroy the material that was just
            // created.
            Cleanup();
            Material m = GetMaterial();
            Apply(m);
        }

        void Update()
        {
            // The mesh root orbits the planet's own position around world up by
            // PlanetRotationSpeed degrees per second.
            meshRoot.transform.RotateAround(transform.position, Vector3.up, Time.deltaTime * data.PlanetRotationSpeed);
        }
    }
}
