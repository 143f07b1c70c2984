/*
 * Shows the tool's own GameObject while the tool is active and hides it on deactivation.
 */
using UnityEngine;
using System.Collections.Generic;

public class RevealTool : ClueTool
{
    public bool activated = false;

    public List<GameObject> clippingScreens = new List<GameObject>();
    public float offsetToEdge = 10;

    public override void Activate()
    {
        base.Activate();
        ActivateClippers();
    }

    public override void Deactivate()
    {
        DeactivateClippers();
        base.Deactivate();
    }

    public void ActivateClippers()
    {
        activated = false;
        // Resetting and then flipping leaves activated true every time, so activation shows the
        // object.
        activated = !activated;
        gameObject.SetActive(activated);
    }

    public void DeactivateClippers()
    {
        gameObject.SetActive(false);
    }

    void ArrangeClippers()
    {
        // Collider bounds are in world space, so each edge point is found in world space and
        // converted to local; the added forward unit moves every child one unit along local z.
        transform.FindChild("left").localPosition = transform.InverseTransformPoint(transform.position + Vector3.left * GetComponent<Collider>().bounds.extents.x) + Vector3.forward;
        transform.FindChild("right").localPosition = transform.InverseTransformPoint(transform.position + Vector3.right * GetComponent<Collider>().bounds.extents.x) + Vector3.forward;
        transform.FindChild("top").localPosition = transform.InverseTransformPoint(transform.position + Vector3.up * GetComponent<Collider>().bounds.extents.y) + Vector3.forward;
        transform.FindChild("bottom").localPosition = transform.InverseTransformPoint(transform.position + Vector3.down * GetComponent<Collider>().bounds.extents.y) + Vector3.forward;
    }
}
