/*
 * Base for components that edit LayeredCamMgr.CamData in place and report an integer priority. On
 * enable, each one registers with the LayeredCamShot and/or LayeredCamMgr on the same GameObject,
 * and on disable it unregisters.
 */
using UnityEngine;

public abstract class LayeredCamShotModifier : MonoBehaviour {
    public abstract void Modify(ref LayeredCamMgr.CamData data);
    public abstract int GetPriority();

    // Connect up to the correct one.
    public virtual void OnEnable() {
        LayeredCamShot layeredCamShot = GetComponent<LayeredCamShot>();
        LayeredCamMgr layeredCamMgr = GetComponent<LayeredCamMgr>();

        if (layeredCamShot != null) {
            layeredCamShot.AddModifier(this);
        }

        if (layeredCamMgr != null) {
            layeredCamMgr.AddModifier(this);
        }
    }

    /// <summary>
    /// Looks up both components again, so a modifier is removed from whichever ones it joined.
    /// Subclasses overriding either method must call base to keep this pairing.
    /// </summary>
    public virtual void OnDisable() {
        LayeredCamShot layeredCamShot = GetComponent<LayeredCamShot>();
        LayeredCamMgr layeredCamMgr = GetComponent<LayeredCamMgr>();

        if (layeredCamShot != null) {
            layeredCamShot.RemoveModifier(this);
        }

        if (layeredCamMgr != null) {
            layeredCamMgr.RemoveModifier(this);
        }
    }
}
