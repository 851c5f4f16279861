/*
 * Sets up a gas giant's look. Apply creates a fresh material from shader, puts it on the meshes
 * under meshRoot, and fills its properties from data, tinting the far atmosphere with the nebula's
 * fog hue. The textures and materials it creates are tracked in generatedObjects and destroyed on
 * the next Apply and on destroy.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TelveVia
{
  [ExecuteInEditMode]
  public class GasGiantDescriptor : MonoBehaviour
  {
    [System.Serializable]
    public class Data
    {
      public Texture2D FlowHeightTexture;
      public TextureOrGrad SurfaceGrad;
      public float AtmosphereHeight;
      public float Speed;
      public float Turbulence;
      public float OffsetY;
      public Color AtmosphereNear;
      public Color AtmosphereFar;
      public Gradient Lighting;
      public Color Specular;
      public Gradient DensityColor;
      public Gradient TwilightColor;
      public AsteroidDescriptor AsteroidDesc;
      public RingDescriptor RingDesc;
      public void Clear()
      {
        FlowHeightTexture = null;
        
        if (AsteroidDesc != null)
        {
          AsteroidDesc.Clear();
        }
        
        if(RingDesc != null)
        {
          RingDesc.Clear();
        }
      }
    }

    public Shader shader;
    public LODGroup meshRoot;

    Material myMat;
    public Data data = new Data();

    private List<Object> generatedObjects = new List<Object>();

    void OnDestroy()
    {
      Cleanup();
      if( data != null )
      {
        data.Clear();
      }
    }

    void Cleanup()
    {
      for( int i = 0; i < generatedObjects.Count; i++ )
      {
        if( generatedObjects[i] != null ) DestroyImmediate(generatedObjects[i]);
      }
      generatedObjects.Clear();
    }

    void Apply(Material m)
    {
			// When no texture is assigned, the gradient is baked into a new texture with a size
			// argument of 128, and that texture is tracked so Cleanup can destroy it.
			if( data.SurfaceGrad.texture == null )
			{
   				Texture2D surfaceGrad = GradientUtl.GradientToTexture(data.SurfaceGrad.gradient, 128, true);
			  	generatedObjects.Add(surfaceGrad);
				m.SetTexture("_gradient", surfaceGrad);
			}
			else
			{
				m.SetTexture("_gradient", data.SurfaceGrad.texture);
			}
      m.SetTexture("_heightflow", data.FlowHeightTexture);
      
      m.SetFloat("_speed", data.Speed);
      m.SetFloat("_turbulence", data.Turbulence);
      
      // NebulaDescriptor.instance must be set before Apply runs.
      NebulaDescriptor nebulaInstance = NebulaDescriptor.instance;
      HSBColor baseColor = new HSBColor(nebulaInstance.data.fogColor);

      // Only the hue is taken from the fog colour; the far colour keeps its own saturation and
      // brightness.
      HSBColor color = new HSBColor(data.AtmosphereFar);
      color.h       = baseColor.h;
      Color newAtmosphereFar = color.ToColor();

      m.SetColor("_atmosphere_near", data.AtmosphereNear);
      m.SetColor("_atmosphere_far", newAtmosphereFar);

      
      // In Unity's _ST convention xy is tiling and zw is offset, so this tiles 3 by 2.75 and
      // shifts vertically by OffsetY.
      m.SetVector("_heightflow_ST", new Vector4(3, 2.75f, 0, data.OffsetY));
      
      m.SetColor("_specular_color", data.Specular);

      Atmosphere atmos = gameObject.transform.GetComponentInChildren<Atmosphere>();
      
      // Atmosphere setup is skipped when no child has the component.
      if (atmos != null)
      {
        atmos.Setup(data.AtmosphereHeight, data.DensityColor, data.Lighting, data.TwilightColor);        
      }

      PlanetDescriptor.ApplyChildren(transform, data.AsteroidDesc, data.RingDesc);
    }

    Material GetMaterial()
    {
      if( myMat != null )
      {
        generatedObjects.Remove(myMat);
        Destroy(myMat);
      }
      myMat = new Material(shader);
      generatedObjects.Add(myMat);
  
      PlanetDescriptor.ApplyMaterialToMeshes(meshRoot.gameObject, myMat);
      return myMat;
    }

    void Start()
    {
      if (Application.isPlaying)
        Apply();
    }

    public void Apply()
    {
      // Cleanup runs before GetMaterial, so the previous material and baked textures are gone
      // before new ones are made.
      Cleanup();

      Material m = GetMaterial();
      Apply(m);
    }
  }
}
