/*
 * Spins this object about its Z axis at rotationSpeed degrees per second, independent of frame
 * rate.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class RotateUI : MonoBehaviour {
    public int rotationSpeed;

    private void Update() {
        gameObject.transform.Rotate(new Vector3(0, 0, rotationSpeed) * Time.deltaTime);
    }
}
