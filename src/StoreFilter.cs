/*
 * A plain holder for a type and value string pair and an indicator label, set in the inspector.
 */
using UnityEngine;

public class StoreFilter : MonoBehaviour 
{
	public string type;
	public string value;
	public UILabel invIndicator;
}
