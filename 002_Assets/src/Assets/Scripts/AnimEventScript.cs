/*
 * Spawns the given prefab, unrotated, at this object's position.
 */
using UnityEngine;

public class AnimEventScript : MonoBehaviour
{

    private void PlayParticles(GameObject obj)
    {
		Instantiate(obj, transform.position, Quaternion.Euler(0, 0, 0));
    }
}
