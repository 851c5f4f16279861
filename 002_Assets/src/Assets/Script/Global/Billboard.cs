using UnityEngine;


public class Billboard : MonoBehaviour
{
    public Camera m_Camera;
    // Use this for initialization
    private void Start()
    {
        m_Camera = Camera.main;
    }

    // Update is called once per frame
    private void LateUpdate()
    {
        // Runs after cameras move. The object's up points toward the viewer and its forward
        // follows the camera's up.
        transform.LookAt(transform.position + m_Camera.transform.rotation * Vector3.up,
        m_Camera.transform.rotation * Vector3.back);
    }
}
