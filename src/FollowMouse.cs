/*
 * Each frame places this object at the mouse cursor's world point under the assigned camera, with
 * z held at the configured value.
 */
using UnityEngine;

public class FollowMouse : MonoBehaviour
{
    public Camera camera;
    public float z = 0f;

    void Start()
    {

    }

    void Update()
    {
        Vector3 pos = camera.ScreenToWorldPoint(Input.mousePosition);
        pos.z = z;
        transform.position = pos;
    }
}
