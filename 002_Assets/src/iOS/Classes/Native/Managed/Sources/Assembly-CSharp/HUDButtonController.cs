/*
 * Declares a Unity component whose Start and Update callbacks contain no statements.
 */
using UnityEngine;

public class HUDButtonController : MonoBehaviour {
    
    void Start () {
        
    }
    
    void Update () {
    }
}
