/*
 * Moves a selected store item to the window's centre over a dimmed background, and moves it back
 * on deselect. The tweening flags make both moves ignore new requests until they finish.
 */
using DG.Tweening;
using UnityEngine;

public class CardBuyingWindow : MonoBehaviour
{
	protected void SetCurrentItem(StoreItem item)
	{
		if (this.tweeningIn || this.tweeningOut)
		{
			return;
		}
		if (this.currentItem == null)
		{
			this.currentItem = item;
			// The original position is kept so DeselectCurrentItem can return the item to it.
			this.itemPos = item.transform.position;
			this.DimBG();
			this.tweeningIn = true;
			item.transform.DOMove(base.transform.position, 0.25f, false).SetEase(Ease.Linear).OnComplete(delegate
			{
				this.tweeningIn = false;
				item.transform.position = base.transform.position;
			});
		}
		else
		{
			// When an item is already shown, a new request only deselects the current one; it does
			// not swap in the new item.
			this.currentItem.Deselect();
		}
	}

	protected void DimBG()
	{
		this.dim.gameObject.SetActive(true);
		DOTween.To(() => this.dim.alpha, delegate(float a)
		{
			this.dim.alpha = a;
		}, 0.6f, 0.25f).SetEase(Ease.Linear);
	}

	protected void UndimBG()
	{
		DOTween.To(() => this.dim.alpha, delegate(float a)
		{
			this.dim.alpha = a;
		}, 0f, 0.25f).SetEase(Ease.Linear).OnComplete(delegate
		{
			this.dim.gameObject.SetActive(false);
		});
	}

	public void DeselectCurrentItem()
	{
		if (this.tweeningIn || this.tweeningOut || this.currentItem == null)
		{
			return;
		}
		StoreItem item = this.currentItem;
		this.UndimBG();
		this.tweeningOut = true;
		item.transform.DOMove(this.itemPos, 0.25f, false).SetEase(Ease.Linear).OnComplete(delegate
		{
			// Once the item is back, drag scrolling and depths are restored and the grid is told
			// to reposition.
			item.dragScroll.enabled = true;
			item.panel.depth = 2;
			item.widget.depth = 0;
			this.tweeningOut = false;
			this.itemGrid.repositionNow = true;
		});
		item.Deselect();
		// Cleared before the tween ends; tweeningOut keeps new selections out in the meantime.
		this.currentItem = null;
	}

	public string selectMessage;

	public string deselectMessage;

	public UIScrollView scrollView;

	public UISprite dim;

	public UIGrid itemGrid;

	protected Coroutine populating;

	private bool tweeningIn;

	private bool tweeningOut;

	private StoreItem currentItem;

	private Vector3 itemPos;
}
