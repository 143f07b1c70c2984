/*
 * Keeps the grid's pool of card items in step with the usable cards in stock, refreshing on level
 * load, after a card is used or on request.
 */
using UnityEngine;
using System.Collections.Generic;

public class CardMenu : MonoBehaviour {

	public GameObject root;
	public UIGrid cardGrid;
	public static Transform dragDropRoot;

	void Awake()
	{
        Messenger.MarkAsPermanent("OpenCards");
        Messenger.MarkAsPermanent("RefreshCard");
        Messenger.AddListener("CardUsed", Refresh);
        Messenger.AddListener("RefreshCard", Refresh);
		if (dragDropRoot == null){
			// Cached once in a static so every CardItem can move under it while dragging.
			dragDropRoot = transform.GetComponentInChildren<UIDragDropRoot>().transform;
		}
	}

	void OnLevelWasLoaded(int a){
		Refresh();
	}

	void Refresh(){
		IEnumerable<CardData> cards = DatabaseAsset<CardData>.Where (c => c.IsUseable && c.Quantity > 0);

		var enumerator = cardGrid.transform.GetEnumerator();

		// Cards claim grid children in order: 3 cards and 5 children show the first 3 and hide the
		// last 2.
		foreach(CardData card in cards){
			enumerator.MoveNext();
			Transform cardT = (Transform)enumerator.Current;
			cardT.gameObject.SetActive(true);
			cardT.GetComponent<CardItem>().Initialize(card);
		}
		while (enumerator.MoveNext()){
			((Transform)enumerator.Current).gameObject.SetActive(false);
		}
		cardGrid.Reposition();
	}
}
