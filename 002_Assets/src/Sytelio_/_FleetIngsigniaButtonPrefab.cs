/*
 * Exposes an insignia image and its button as editor-assigned fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class FleetIngsigniaButtonPrefab : MonoBehaviour 
{
    public WebSprite insigniaImage;
    public Button insigniaButton;


    public void Set()
    {
    }
}
