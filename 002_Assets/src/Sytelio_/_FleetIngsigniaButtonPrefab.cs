using UnityEngine;
using UnityEngine.UI;
using Fleet = Game.Fleet;

public class FleetIngsigniaButtonPrefab : MonoBehaviour 
{
    public WebSprite insigniaImage;
    public Button insigniaButton;


    public void Set()
    {
    }
}
