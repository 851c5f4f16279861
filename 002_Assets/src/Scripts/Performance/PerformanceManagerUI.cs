/*
 * Draws a debug IMGUI panel for PerformanceManager. Each OnGUI pass first copies the live camera
 * effect state into currentLevel with CaptureLevel, then shows the mode, FPS, frames between GCs,
 * screen scale, resolution, DPI and the level's settings. Outside Auto mode it adds +/- buttons
 * and toggles that edit currentLevel or call the manager's step methods, followed by ApplyLevel. A
 * button switches the panel to a device info dump instead.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class PerformanceManagerUI : MonoBehaviour
{	
	public bool drawOverlay = false;
	/// <summary>
	/// A 1×1 grey texture used as the panel background; it is created on the first pass and reused
	/// after that.
	/// </summary>
	private Texture2D background;

	private bool showDeviceInfo;

	void OnGUI()
	{
		PerformanceManager pm = PerformanceManager.instance;
		// This runs on every GUI event, so the values shown and edited start from whatever the
		// camera components currently hold; it needs SpaceCamera.instance.
		pm.CaptureLevel(PerformanceManager.currentLevel);

		if(background == null)
		{
			background = new Texture2D(1, 1);
			background.SetPixel(0, 0, Color.grey);
			background.Apply();
		}

		QualityManager qm = QualityManager.instance;

		Rect rc = new Rect(100, 100, 400, 400);
		GUI.Box(rc, background);
		
		GUILayout.BeginArea(rc);

		if(GUILayout.Button("Show Device Info"))
		{
			showDeviceInfo = !showDeviceInfo;
		}

		if(showDeviceInfo)
		{
			// A new DeviceInfo is built on each pass and shown as text.
			QualityManager.DeviceInfo info = new QualityManager.DeviceInfo();
			GUILayout.TextArea(info.ToString());
		}
		else 
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label("Mode          : " + pm.autoMode.ToString());
			// The mode buttons step Manual ↔ ScreenSizeOnly ↔ Auto; pressing + at Auto or - at
			// Manual does nothing.
			if(GUILayout.Button("+", GUILayout.Width(20)))
			{
				if(pm.autoMode == PerformanceManager.AutoMode.Manual)
					pm.autoMode = PerformanceManager.AutoMode.ScreenSizeOnly;
				else if(pm.autoMode == PerformanceManager.AutoMode.ScreenSizeOnly)
					pm.autoMode = PerformanceManager.AutoMode.Auto;
			}
			if(GUILayout.Button("-", GUILayout.Width(20)))
			{
				if(pm.autoMode == PerformanceManager.AutoMode.ScreenSizeOnly)
					pm.autoMode = PerformanceManager.AutoMode.Manual;
				else if(pm.autoMode == PerformanceManager.AutoMode.Auto)
					pm.autoMode = PerformanceManager.AutoMode.ScreenSizeOnly;
			}
			GUILayout.EndHorizontal();
			
			GUILayout.Label(new GUIContent("FPS            : " + pm.FPS));

			GUILayout.BeginHorizontal();
			GUILayout.EndHorizontal();			

			GUILayout.Label(new GUIContent("Frames per GC  : " + pm.framesSinceGC));

			GUILayout.BeginHorizontal();			
			GUILayout.Label(new GUIContent("Screen Scale   : " + qm.screenScale));
			// Screenscale button
			if(pm.autoMode != PerformanceManager.AutoMode.Auto)
			{
				if(GUILayout.Button("+", GUILayout.Width(20)))
				{
					// The step starts from the actual scale and is clamped to the range 0.5 to 1.
					// For example, 0.55 - 0.1 gives 0.5, and 0.95 + 0.1 gives 1.
					PerformanceManager.currentLevel.suggestedScreenScale = Mathf.Clamp(qm.screenScale + 0.1f, PerformanceManager.minScreenScale, 1f);
					pm.ApplyLevel();
				}
				if(GUILayout.Button("-", GUILayout.Width(20)))
				{
					PerformanceManager.currentLevel.suggestedScreenScale = Mathf.Clamp(qm.screenScale - 0.1f, PerformanceManager.minScreenScale, 1f);
					pm.ApplyLevel();
				}
			}
			GUILayout.EndHorizontal();
			
			GUILayout.Label(new GUIContent("Resolution     : " + Screen.width + " by " + Screen.height));
			GUILayout.Label(new GUIContent("DPI            : " + qm.currentDPI + " of " + Screen.dpi));

			// GPU Effects state
			if(pm.autoMode != PerformanceManager.AutoMode.Auto)
			{
				GUILayout.BeginHorizontal();
				GUILayout.Label(new GUIContent("Image Effects  : "));
				if(GUILayout.Button("+", GUILayout.Width(20)))
				{
					// IncreaseLevel and ReduceLevel call ApplyLevel themselves, so no apply
					// follows here.
					pm.IncreaseLevel();
				}
				if(GUILayout.Button("-", GUILayout.Width(20)))
				{
					pm.ReduceLevel();
				}
				GUILayout.EndHorizontal();
			}
			
			GUILayout.BeginHorizontal();
			GUILayout.Label(new GUIContent("Shader Quality : " + PerformanceManager.currentLevel.shaderLevel.ToString()));
			if(pm.autoMode != PerformanceManager.AutoMode.Auto)
			{
				if(GUILayout.Button("+", GUILayout.Width(20)))
				{
					// The step methods only change the level, so ApplyLevel runs only when they
					// report a change.
					if(pm.IncreaseShader())
						pm.ApplyLevel();
				}
				if(GUILayout.Button("-", GUILayout.Width(20)))
				{
					if(pm.ReduceShader())
						pm.ApplyLevel();
				}
			}
			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			GUILayout.Label("Offscreen   : " + PerformanceManager.currentLevel.offScreenFactor.ToString());
			if(pm.autoMode != PerformanceManager.AutoMode.Auto)
			{
				if(GUILayout.Button("+", GUILayout.Width(20)))
				{
					if(pm.IncreaseOffScreen())
						pm.ApplyLevel();
				}
				if(GUILayout.Button("-", GUILayout.Width(20)))
				{
					if(pm.ReduceOffScreen())
						pm.ApplyLevel();
				}
			}
			GUILayout.EndHorizontal();

			if(pm.autoMode != PerformanceManager.AutoMode.Auto)
			{
				// DrawBoolOption writes straight into the currentLevel field through ref;
				// ApplyLevel runs only when the toggle changed.
				if(DrawBoolOption("Aberation", ref PerformanceManager.currentLevel.aberationEnabled))
				{
					pm.ApplyLevel();
				}
				
				if(PerformanceManager.currentLevel.aberationEnabled)
				{
					if(DrawBoolOption("Aberation Blur", ref PerformanceManager.currentLevel.aberationBlurEnabled))
					{
						pm.ApplyLevel();
					}
				}

				if(DrawBoolOption("Lens Bloom", ref PerformanceManager.currentLevel.lensEnabled))
				{
					pm.ApplyLevel();
				}
				
				// Lens quality counts as high when iterations are above 2; toggling it writes 4 or
				// 2.
				bool lensQuality = PerformanceManager.currentLevel.lensIteration > 2;
				if(DrawBoolOption("Lens Quality", ref lensQuality))
				{
					PerformanceManager.currentLevel.lensIteration = lensQuality ? 4 : 2;
                    pm.ApplyLevel();
				}
				
				if(DrawBoolOption("OffScreen Particles", ref PerformanceManager.currentLevel.offScreenEnabled))
				{
					pm.ApplyLevel();
				}

				if(DrawBoolOption("Fog", ref PerformanceManager.currentLevel.alphaFogEnabled))
				{
					pm.ApplyLevel();
				}				

				if(DrawBoolOption("Flotsam", ref PerformanceManager.currentLevel.flotsam))
				{
					pm.ApplyLevel();
				}
			}
			else
			{
				// In Auto mode the settings are shown as read-only labels, so only the automatic
				// loop changes them.
				bool lensQuality = PerformanceManager.currentLevel.lensIteration > 2;
				GUILayout.Label("Aberation      : " + (PerformanceManager.currentLevel.aberationEnabled ? "On" : "Off" ));
				GUILayout.Label("Aberation Blur : " + (PerformanceManager.currentLevel.aberationBlurEnabled ? "On" : "Off"));
				GUILayout.Label("Lens Bloom     : " + (PerformanceManager.currentLevel.lensEnabled ? "On" : "Off"));
				GUILayout.Label("Lens Quality   : " + (lensQuality ? "Hi" : "Low") );
				GUILayout.Label("OffScreen      : " + (PerformanceManager.currentLevel.offScreenEnabled ? "On" : "Off"));
				GUILayout.Label("Fog            : " + (PerformanceManager.currentLevel.alphaFogEnabled ? "On" : "Off"));
				GUILayout.Label("Bundle Variant : " + PerformanceManager.currentLevel.bundleVariantLevel.ToString());
				GUILayout.Label("Flotsam        : " + (PerformanceManager.currentLevel.flotsam ? "On" : "Off"));
			}
		}

		GUILayout.TextArea("Variant        : " + AssetBundleManager.variantLevel.ToString());		
		
		GUILayout.EndArea();
	}

	bool DrawBoolOption(string name, ref bool b)
	{
		// Returns true only when the user flipped the toggle, after writing the new value into b;
		// otherwise b is left unchanged.
		GUILayout.BeginHorizontal();
		bool result = GUILayout.Toggle(b, name);
		GUILayout.EndHorizontal();
	
		if(result != b)
		{
			b = result;
			return true;
		}
		
		return false;
	}
}
