/*
 * Copies the inspector-set sortOrder to this object's Renderer once, in Awake; the object needs a
 * Renderer.
 */
using UnityEngine;

public class SortOrder : MonoBehaviour
{
    public int sortOrder = 0;

    private void Awake()
    {
        GetComponent<Renderer>().sortingOrder = this.sortOrder;
    }
}
