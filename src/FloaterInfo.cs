/*
 * Data holder grouping a floater's kind, quantity, icon name, origin, target, offset, metadata and
 * callback.
 */
using UnityEngine;

public class FloaterInfo
{
	public FloaterType floaterType;
    public FloatToUI.Type floatToUiType;
    public int quantity;
    public string icon;
    public GameObject origin;
    public Transform target;
    public Vector3 offset = Vector3.zero;
    public string metaData;
    public FloatToUI.Callback callback;
}
