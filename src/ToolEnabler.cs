/*
 * Holds a list of colliders set in the inspector; it has no behaviour.
 */
using UnityEngine;
public class ToolEnabler : MonoBehaviour
{
    public Collider[] others;
}
