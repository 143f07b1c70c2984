/*
 * Keeps a UILabel showing the quantity of the amenity resource named by resourceKey. It refreshes
 * through the resource's callback, on each enable, and on the optional updateOn event; OnDestroy
 * removes both subscriptions.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class AmenityResourceLabel : MonoBehaviour 
{
	private UILabel label;
	public string resourceKey;
	public string updateOn;

	private AmenityResourceData resourceData;

	#region MonoBehaviour
	void Awake()
	{
		resourceData = DatabaseAsset<AmenityResourceData>.Get(resourceKey);
		this.label = GetComponent<UILabel>();
		resourceData.callback += OnUpdate;

		if (!string.IsNullOrEmpty(updateOn))
		{
			Messenger.AddListener(updateOn, OnEnable);
		}
	}

	void OnEnable()
	{
		OnUpdate(resourceData);
	}

	void OnDestroy()
	{
		resourceData.callback -= OnUpdate;

		if (!string.IsNullOrEmpty(updateOn))
		{
			Messenger.RemoveListener(updateOn, OnEnable);
		}
	}
	#endregion

	void OnUpdate(ConsumableData data)
	{
        label.text = data.Quantity.ToString();
	}
}
