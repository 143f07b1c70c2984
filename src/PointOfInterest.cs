/*
 * Places points of interest and shows only one randomly chosen member of each named group. Awake
 * records grouped POIs in a static table and switches them off; the first Start to run enables one
 * per group through Utils.GetRandom. Each started POI then checks its overlaps every two seconds
 * and fades out while other scenery covers it. A visible POI that is clicked sends its localized
 * title and description through "SetPoiPopup".
 */
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Plugins.Options;

public class PointOfInterest : MonoBehaviour 
{
	private const float FADE_DURATION = 0.25f;
    /// <summary>
    /// Shared by all instances. OnDestroy sets it to null, and the next Awake creates a new one, so
    /// each load of POIs builds its groups afresh.
    /// </summary>
    private static System.Collections.Generic.Dictionary<string,System.Collections.Generic.List<PointOfInterest>> groups;
    private static bool initialized = false;
  
	public string title;
    public string description;
    public string group;

	public SkeletonAnimation anim;
	public BoxCollider2D collider;

	private Collider2D[] results = new Collider2D[8];
	private bool visible = true;

	#region API
	public bool Visible { get { return visible; } }
	#endregion

	#region Messages
	void Awake()
	{
		this.anim = GetComponent<SkeletonAnimation>();
		this.collider = GetComponent<BoxCollider2D>();

        if (groups == null)
        {
            groups = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<PointOfInterest>>();
        }

        if (!string.IsNullOrEmpty(group))
        {
            if (!groups.ContainsKey(group))
            {
                groups.Add(group, new System.Collections.Generic.List<PointOfInterest>());
            }

            groups[group].Add(this);
            // Grouped POIs stay inactive, with colliders disabled, until Start selects them.
            this.gameObject.SetActive(false);
            this.collider.enabled = false;
        }
	}

    void Start()
    {
        // Only the first instance to run Start does the selection.
        if (!initialized)
        {
            // Enable or disable the relevant POI's
            foreach (string key in groups.Keys)
            {
                var current = Utils.GetRandom(groups[key]);
                current.gameObject.SetActive(true);
                current.collider.enabled = true;
            }

            initialized = true;
        }

        // Every started instance polls for overlaps.
        InvokeRepeating("UpdateCollisions", 2, 2f);
    }
	#endregion

	#region Collision Handling
	void UpdateCollisions()
	{
		// Collects up to eight colliders on the Default layer inside this collider's bounds; any
		// beyond eight are not returned or counted.
		int totalCollisions = Physics2D.OverlapAreaNonAlloc(
			this.collider.bounds.min, this.collider.bounds.max, results, 
			1 << LayerMask.NameToLayer("Default")
		);

		int blocking = totalCollisions;
		for (int i = 0; i < totalCollisions; i++)
		{
			if (results[i] == this.collider)
			{
				continue;
			}

			// A same-tag POI hides one of the pair at random, and any other non-cloud collider
			// hides this one. Only clouds are subtracted from blocking: self, one cloud and one
			// other collider give 3 found and blocking 2, so this POI stays hidden.
			if (results[i].CompareTag(this.tag))
			{
				PointOfInterest otherPoi = results[i].GetComponent<PointOfInterest>();

				if (visible && otherPoi.Visible)
				{
					if (Random.value > 0.5f)
					{
						Hide();
					}
					else
					{
						otherPoi.Hide();
					}
				}
			}
			else if (!results[i].CompareTag("Cloud"))
			{
				Hide();
			}
			else
			{
				blocking--;
			}
		}

		// Under two means only this collider (besides clouds) was found, so nothing else overlaps it.
		if (!visible && blocking < 2)
		{
			Show();
		}
	}

    void OnDestroy()
    {
        if (initialized)
        {
            groups = null;
            initialized = false;
        }
    }
	#endregion

	void OnClick()
	{
		if (visible)
		{
			Messenger.Broadcast<GameObject, string, string>("SetPoiPopup", this.gameObject, Utils.Localize(this.title), Utils.Localize(this.description));
		}
	}

	public void Hide()
	{
		visible = false;

		this.DOKill();
		DOTween.To(
			() => anim.skeleton.A,
			alpha => anim.skeleton.A = alpha,
			0f, 
			FADE_DURATION
		).SetId(this);
	}

	public void Show()
	{
		visible = true;

		this.DOKill();
		DOTween.To(
			() => anim.skeleton.A,
			alpha => anim.skeleton.A = alpha,
			1f, 
			FADE_DURATION
		).SetId(this);
	}
}
