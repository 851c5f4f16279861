/*
 * Holds a reference to a Crew on a GameObject.
 */
using UnityEngine;

public class SelectCrewRollPrefab : MonoBehaviour
{
    public Crew crew;
}
