/*
 * Shows a frozen, low-resolution snapshot of another camera while the UI covers the world.
 * UICoversWorld renders that camera once into capture and enables this camera. This camera then
 * draws the capture full-screen in OnPostRender.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))] 
public class PauseCamera : MonoBehaviour
{
	Camera cam; 
	public RenderTexture capture; 
	bool renderCapture; 
	Material renderMat; 

	void Awake()
	{
		cam = GetComponent<Camera>();
		cam.clearFlags = CameraClearFlags.SolidColor; 
		// A culling mask of zero means this camera renders no scene objects itself.
		cam.cullingMask = 0; 
	}
	
	void Start()
	{
		// On a 1920×1080 screen, Basic gives a 480×270 capture and other variants give 640×360.
		int QualityFactor = AssetBundleManager.variantLevel == AssetBundleManager.VariantLevel.Basic ? 4 : 3; 
		capture = new RenderTexture(Screen.width / QualityFactor, Screen.height / QualityFactor, 0);
		capture.isPowerOfTwo = false; 

		renderMat = new Material(Shader.Find("Unlit/Texture"));
		renderMat.SetTexture("_MainTex", capture); 
	}

	public void UICoversWorld(Camera c, bool val)
	{
		renderCapture = val;
		
		if (val)
		{
			var temp = RenderTexture.active; 

			c.targetTexture = capture;
			// This is a single render, so the image stays frozen until the next call with true.
			c.Render();
			c.targetTexture = temp;
		}

		if (cam != null)
			cam.enabled = val; // Render on 'OnPostRender' 
	
	}
	
	void OnPostRender()
	{
		if (renderCapture && capture != null)
		{
			GL.PushMatrix();
			renderMat.SetPass(0);
			GL.LoadOrtho();
			// The quad spans the whole screen, and the orthographic projection maps 0–1 onto it.
			GL.Viewport(new Rect(0f, 0f, Screen.width, Screen.height));
			
			GL.Begin(GL.QUADS);
			
			GL.TexCoord2(0f, 0f);
			GL.Vertex3(0f, 0f, 0f);
			
			GL.TexCoord2(0f, 1f);
			GL.Vertex3(0f, 1f, 0f);
			
			GL.TexCoord2(1f, 1f); 
			GL.Vertex3(1f, 1f, 0f);
			
			GL.TexCoord2(1f, 0f);
			GL.Vertex3(1f, 0f, 0f);
			
			GL.End();
			
			GL.PopMatrix();
		}
	}
}
