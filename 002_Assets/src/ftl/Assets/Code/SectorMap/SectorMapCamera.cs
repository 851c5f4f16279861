/*
 * Gets and keeps the Camera on this object in Awake, after the base singleton setup.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class SectorMapCamera : SingletonMonoBehaviour<SpaceCamera, DontCreateOnRequest>
{
    public Camera cam { get; private set; }

    public override void Awake()
    {
        base.Awake();
        cam = this.GetComponent<Camera>();
    }
}
