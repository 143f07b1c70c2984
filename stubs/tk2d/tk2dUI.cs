// Stand-in for 2D Toolkit's UI classes tk2dUIManager, tk2dUIItem and tk2dUIProgressBar: input switch, items and a bar value.
using UnityEngine;

public class tk2dUIManager : MonoBehaviour
{
	static tk2dUIManager instance;

	public bool InputEnabled = true;

	// Found in the scene, or made when there is none.
	public static tk2dUIManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<tk2dUIManager>();
				if (instance == null)
					instance = new GameObject("tk2dUIManager").AddComponent<tk2dUIManager>();
			}
			return instance;
		}
	}
}

public class tk2dUIItem : MonoBehaviour
{
	// The stand-in sends no touches to tk2d items, so an item is never held down and there is nothing to release.
	public void Release()
	{
	}
}

public class tk2dUIProgressBar : MonoBehaviour
{
	public tk2dSlicedSprite slicedSpriteBar;
	[SerializeField] float percent;

	// 0..1
	public float Value
	{
		get { return percent; }
		set { percent = Mathf.Clamp01(value); }
	}
}
