/*
 * Builds the nebula background under this GameObject from serialized Data, in the editor and at
 * play time. Apply takes one of two paths. With exactly six cube textures it makes a 6-sided
 * skybox. Otherwise it instantiates one renderer per nebula Entry and per DustEntry, each with its
 * own material copy. Every material and generated gradient it creates goes into generatedData.
 * That list is destroyed at the start of the next Apply and in OnDestroy, so repeated Apply calls
 * do not pile up objects. The fog and camera settings are applied by coroutines once SpaceCamera
 * exists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode] 
public class NebulaDescriptor : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so the most recently awakened descriptor wins.
	/// </summary>
	public static NebulaDescriptor instance;
	
	public Texture2D[] cubeTextures;   
	public GameObject prefab;	
	public Data data = new Data(); 
	
	[System.Serializable]
	public class Entry
	{
		public Texture2D	texture;
		public TextureOrGrad secondaryGrad;
		public Vector2 		brightness;
		public float		speed;
		public float 		distortion;
		/// <summary>
		/// The four components go unchanged to the shader's _offsetG.
		/// </summary>
		public Vector4 		offsetScale; 
		public Vector3 		rotation;
		
		public void Clear()
		{
			texture = null; 
		}
	}

	[System.Serializable]
	public class DustEntry
	{
		public Texture2D	texture;
		public float		brightness;
		public float 		alpha;
		public Vector4 		offsetScale; 
		public Vector3 		rotation;
		/// <summary>
		/// Passed straight to the dust shader's _invert.
		/// </summary>
		public float 		invert = 1f; 
		
		public void Clear()
		{
			texture = null; 
		}
	}
	
	[System.Serializable]
	public class Data
	{
		public TextureOrGrad main;
		public Color fogColor;
		[Range(0,1)] 
		public float fogAlpha;
		public Color dustColor;
		public Color mistColor;
		[Range(0, 1)] 
		public float mistAlpha = 0.28f; 
		public Color backgroundColor = Color.black; 
		[Range(60, 300)]
		public float fogStartDistance = 80f; 
		public Entry[] entries = new Entry[0];
		public DustEntry[] dusts = new DustEntry[0];
		
		/// <summary>
		/// If entries is null this returns early and leaves dusts untouched. Otherwise it clears
		/// each element and then drops both arrays.
		/// </summary>
		public void Clear()
		{
			if (entries == null)
				return;
			for (int i=0; i<entries.Length; ++i)
				entries[i].Clear();
			for (int i=0; i<dusts.Length; ++i)
				dusts[i].Clear();
			entries = null;
			dusts = null; 
		}
	}
	
	void Awake()
	{
		instance = this; 
	}
	
	/// <summary>
	/// Holds the objects Apply created at runtime, which must be destroyed explicitly.
	/// </summary>
	List<Object> generatedData = new List<Object>(); // For 'deep' clear if optimisations are needed 
	
	void OnDestroy()
	{
		ClearGeneratedData(); 
		if (data != null)
		{
			data.Clear();
			data = null;
		}
		cubeTextures = null; 
	}
	
	/// <summary>
	/// DestroyImmediate is used because the component also runs in edit mode, where deferred
	/// Destroy is not allowed.
	/// </summary>
	void ClearGeneratedData()
	{
		for (int i=0; i<generatedData.Count; ++i)
			if (generatedData[i] != null)
				DestroyImmediate(generatedData[i]);
		generatedData.Clear();
	}
	
	void Start()
	{
		// In the editor, Apply is not called automatically on Start.
		if (Application.isPlaying)
			Apply(); 
	}

	IEnumerator SetCameraToSkybox()
	{
		// Waits one frame at a time until the space camera exists.
		while (!SpaceCamera.exists)
			yield return null;

		SpaceCamera.instance.cam.clearFlags = CameraClearFlags.Skybox;
	}

	IEnumerator SetFog()
	{
		while (!SpaceCamera.exists)
			yield return null; 

		var fog = SpaceCamera.instance.GetComponent<AlphaSortedGlobalFog>();
		if (fog != null)
		{
			fog.startDistance = data.fogStartDistance;  
			// This lerp maps fogAlpha (0–1) onto the density range in GeneratorRange.Nebula.
			fog.globalDensity = Mathf.Lerp(GeneratorRange.Nebula.fogDensityMinMax.x, GeneratorRange.Nebula.fogDensityMinMax.y, data.fogAlpha); 
			fog.clearColor = data.fogColor; 
		}

		SpaceCamera.instance.cam.backgroundColor = data.backgroundColor; 
	}
	
	public void Apply()
	{
		// Clear generated data 
		ClearGeneratedData(); 
		
		// Destroy all children 
		transform.ClearChildren(); 
		
		Texture2D gradient = null; 
		
		if (data == null)
		{
			Debug.LogError("data is null!");
			return; 
		}
		
		// Main gradient 
		gradient = data.main.Get();  
		// A gradient built by Get is owned here and destroyed on the next clear. One taken from an
		// assigned texture is an asset and is left alone.
		if (data.main.texture == null)
			generatedData.Add(gradient); // Otherwise it's 'existing' data 

		var mistColor = data.mistColor;
		mistColor.a = data.mistAlpha;  
		Shader.SetGlobalColor("_gMistColor", mistColor); 
		
		transform.ClearChildren(); 
		
		// The order of the six textures is fixed: left, right, down, up, front, back.
		if (cubeTextures != null && cubeTextures.Length == 6)
		{
			var mat = new Material(Shader.Find("Skybox/6 Sided"));
			mat.SetTexture("_LeftTex", cubeTextures[0]);
			mat.SetTexture("_RightTex", cubeTextures[1]);
			mat.SetTexture("_DownTex", cubeTextures[2]);
			mat.SetTexture("_UpTex", cubeTextures[3]);
			mat.SetTexture("_FrontTex", cubeTextures[4]);
			mat.SetTexture("_BackTex", cubeTextures[5]);
			RenderSettings.skybox = mat;
			generatedData.Add(mat);
			StartCoroutine(SetCameraToSkybox()); 
			StartCoroutine(SetFog()); 
		}
		else if (data.dusts != null && data.entries != null)
		{
			for (int i=0; i<data.entries.Length; ++i)
			{
				var go = GameObject.Instantiate(prefab) as GameObject;
				go.layer = 16;
				var rend = go.GetComponent<Renderer>();
				go.transform.parent = transform;
				go.transform.localPosition = Vector3.zero; 
				
				// Writing to this copy keeps the prefab's shared material unchanged.
				var mat = new Material(rend.sharedMaterial);	// Also creates unique (temporary) material 
				mat.SetTexture("_nebulatexture", data.entries[i].texture);
				generatedData.Add(mat);
				rend.sharedMaterial = mat;
				
				rend.sharedMaterial.SetFloat("_alphaR", data.entries[i].brightness.x);
				rend.sharedMaterial.SetFloat("_alphaG", data.entries[i].brightness.y); 
				rend.sharedMaterial.SetFloat("_speed", data.entries[i].speed); 
				rend.sharedMaterial.SetFloat("_distortion", data.entries[i].distortion); 
				rend.sharedMaterial.SetTexture("_gradientR", gradient);
				var grad = data.entries[i].secondaryGrad; 
				var tex = grad.Get(); 
				rend.sharedMaterial.SetTexture("_gradientG", tex);
				// The same ownership rule as the main gradient applies here.
				if (grad.texture == null)
					generatedData.Add(tex); 
				rend.sharedMaterial.SetVector("_offsetG", new Vector4(data.entries[i].offsetScale.x, data.entries[i].offsetScale.y, data.entries[i].offsetScale.z, data.entries[i].offsetScale.w));
				go.transform.eulerAngles = data.entries[i].rotation; 
			}

			for (int i = 0; i < data.dusts.Length; ++i)
			{
				// The dust prefab is loaded from Resources on each iteration.
				var go = GameObject.Instantiate(Resources.Load("Space/dust/Dust")) as GameObject;	// Just load dust prefab 
				go.name = "Dust" + i.ToString(); 
				var rend = go.GetComponent<Renderer>();
				go.transform.parent = transform;
				go.transform.localPosition = Vector3.zero;
				
				var mat = new Material(rend.sharedMaterial);	// Also creates unique (temporary) material 
				generatedData.Add(mat); 
				mat.SetTexture("_texture", data.dusts[i].texture);
				rend.sharedMaterial = mat;
				
				rend.sharedMaterial.SetFloat("_brightness", data.dusts[i].brightness);
				rend.sharedMaterial.SetFloat("_alpha", data.dusts[i].alpha); 
				rend.sharedMaterial.SetFloat("_invert", data.dusts[i].invert); 
				rend.sharedMaterial.SetColor("_color", data.dustColor); 
				rend.sharedMaterial.SetVector("_offset", new Vector4(data.dusts[i].offsetScale.x, data.dusts[i].offsetScale.y, data.dusts[i].offsetScale.z, data.dusts[i].offsetScale.w));
				go.transform.eulerAngles = data.dusts[i].rotation; 
			}
			// Only the cube path switches the camera to skybox clearing, while both paths set the
			// fog.
			StartCoroutine(SetFog()); 
		}
	}
}
