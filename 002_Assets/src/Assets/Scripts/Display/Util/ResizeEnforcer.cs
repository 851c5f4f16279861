/*
 * Watches the window size and, when it changes, forces it back inside a minimum width and height
 * and an aspect-ratio band through Screen.SetResolution. The last seen size is kept in width and
 * height between frames. Start records the starting size and disables the component, so Update's
 * check runs only after something enables it again.
 */
using UnityEngine;
using System;
public class ResizeEnforcer : MonoBehaviour {
    int width = 0, height = 0;
    public int minScreenWidth = 400;
    public int minScreenHeight = 400;
    public float minAspectRatio = 1.0f;
    public float maxAspectRatio = 2.0555f;

    void Start() {
        enabled = false;
        width = Screen.width;
        height = Screen.height;
    }
    void Update() {
        if (width != Screen.width || height != Screen.height) {
            // The side that changed more is kept and the other is recomputed. For example, going
            // from 500x400 to 900x400 moves width by 400, so with aspect 2.25 above the max,
            // height becomes (int)(900/2.0555)=437.
            bool isWidthReference = Math.Abs(Screen.width - width) >= Math.Abs(Screen.height - height);

            width = Screen.width;
            height = Screen.height;
            if (width < minScreenWidth) width = minScreenWidth;
            if (height < minScreenHeight) height = minScreenHeight;
            float aspect = (float)width / (float)height;
            if (aspect < minAspectRatio) {
                if (isWidthReference)
                    height = (int)(width / minAspectRatio);
                else
                    width = (int)(height * minAspectRatio);
                // Sizes pushed back into the band are applied windowed; only an in-band size keeps
                // the current fullscreen setting.
                Screen.SetResolution(width, height, false);
            }
            else if (aspect > maxAspectRatio) {
                if (isWidthReference)
                    height = (int)(width / maxAspectRatio);
                else
                    width = (int)(height * maxAspectRatio);
                Screen.SetResolution(width, height, false);
            }
            else
                Screen.SetResolution(width, height, Screen.fullScreen);
            width = Screen.width;
            height = Screen.height;
        }
    }
}
