/*
 * Estimates the physical screen diagonal in inches from the pixel size and DPI, caching it on
 * first read.
 */
using UnityEngine;

public class ScreenUtl {
	private static float screenSizeInches = 0;
	public static float ScreenSizeInches {
		get {
			if( screenSizeInches == 0) {
				screenSizeInches = CalcDiagonalScreenSize();
			}
			return screenSizeInches;
		}
	}
	
	
	public static float DPI {
		get {
			float dpi = Screen.dpi;
			// DPI readings outside this range fall back to 150.
			if(dpi < 25 || dpi > 1000) { 
				dpi = 150f;
			}
			return dpi;
		}
	}
	
	public static float CalcDiagonalScreenSize() { 
		float dpi = DPI; 
		return Mathf.Sqrt( Screen.width * Screen.width + Screen.height * Screen.height ) / dpi ;
	}
}
