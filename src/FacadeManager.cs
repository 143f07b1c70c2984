/*
 * Manages the facade pieces placed on the hotel grid. Each placed facade is tracked twice: in a
 * per-key list and in a 2D grid that maps every covered node back to its facade. Dragging a
 * direction handle extends the selection with half-transparent ghost copies and adds up their
 * cost. Confirming charges that total and makes the ghosts permanent, while denying destroys them.
 * Placements are saved to and loaded from a hex string whose key indices follow the database order
 * built in Awake. Almost every method is reached only through Messenger events registered in
 * Start.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using DG.Tweening;

/*
 * Manages the facade/exterior design of the hotel.
 * Has the list of facades for the current hotel.
 * Provides a grid to mimick the layout of the tower.
 */
public class FacadeManager : MonoSingleton<FacadeManager> {

	public Camera mainCamera;
	public HotelGrid hotelGrid;
	public Facade basicFacade, dynamicFacade;

	public GameObject handlesRoot;

	public tk2dSlicedSprite rowBorder;

	public UILabel costLabel;

	/// <summary>
	/// Sized in Awake to the hotel grid. Every node covered by a facade holds a reference to it, so
	/// a facade wider or taller than one node fills several cells.
	/// </summary>
	private Facade[,] facadeGrid;		//grid represents occupied nodes of tower

	private bool dragged;

	private FacadeData currentData;
	private Facade currentFacade;
	private bool menuShrunk;
	private GameObject parent;
	/// <summary>
	/// Holds one list per FacadeData key, created in Awake. Ghosts are added here as soon as they
	/// spawn, not only once confirmed.
	/// </summary>
	private Dictionary<string, List<Facade>> facadeDict;        //<facade key, list of those facades>

	//spawning the current facade
	private List<string> keys;
	/// <summary>
	/// Grid node where the next ghost goes. SetCurrentFacade and ActivateHandles reset it to a
	/// facade's origin, and OnHandleDrag steps it by one facade size.
	/// </summary>
	private Vector2 spawnNode = new Vector2();
	/// <summary>
	/// SaveFacades appends this as the last character, and LoadFacades uses it to choose between
	/// the hex format and the older packed-character format.
	/// </summary>
	private const char VERSION = 'G';

	/// <summary>
	/// Sum of Cost for the ghosts placed since the last confirm or deny; undoing a ghost subtracts
	/// it again.
	/// </summary>
	private int totalCost;

	private Tween tween;

	/// <summary>
	/// Filled by SelectRow; while it is non-empty, DeleteCurrentFacade removes the whole row
	/// instead of the single facade.
	/// </summary>
	private List<Facade> currentRow;


	private tk2dSprite[] handles;
	private Vector3[] handlePositions;
	private tk2dCamera tkCam;

	/// <summary>
	/// Unconfirmed facades in placement order. The last entry is the one an undo drag removes, and
	/// SaveFacades skips every facade still in this list.
	/// </summary>
	private List<Facade> ghosts;

	void Awake() {
		facadeGrid = new Facade[hotelGrid.width, hotelGrid.height];
		parent = GameObject.Find("HotelRoot/Facades");


		facadeDict = new Dictionary<string, List<Facade>>();
		keys = new List<string>();

		// The position of each key in keys is the index written by SaveFacades, so changing the
		// database order changes what saved strings mean. A duplicate key makes Dictionary.Add
		// throw.
		foreach(FacadeData fd in DatabaseAsset<FacadeData>.All) {
			facadeDict.Add(fd.key, new List<Facade>());
			keys.Add (fd.key);
		}

		handles = handlesRoot.transform.GetComponentsInChildren<tk2dSprite>();
		handlePositions = new Vector3[handles.Length];
		for(int i = 0 ; i < handles.Length ; i++) {
			handlePositions[i] = handles[i].transform.localPosition;
		}

		tkCam = mainCamera.GetComponent<tk2dCamera>();
		ghosts = new List<Facade>();

		currentRow = new List<Facade>();
	}

	void Start() {
		Messenger.Broadcast("RefreshMinZoom");

		Messenger.AddListener<Facade>("SetCurrentFacade", SetCurrentFacade);
		Messenger.AddListener<bool, string>("HasFacade", HasFacade);
		Messenger.AddListener<Facade>("AddFacade", AddFacade);
		Messenger.AddListener<Facade>("RemoveFacade", RemoveFacade);
		Messenger.AddListener<Facade>("ShowFacadeHandles", ActivateHandles);
		Messenger.AddListener<HandleDirection>("HandleDragged", OnHandleDrag);
		Messenger.AddListener<int>("GetFacadeGhostCount", GetGhostCount);
		Messenger.AddListener<Facade>("GetCurrentFacade", GetCurrentFacade);
		Messenger.AddListener<int>("GetFacadeCost", GetFacadeCost);
		Messenger.AddListener("SaveFacades", SaveFacades);
		Messenger.AddListener("OpenFacade", OnOpen);
		Messenger.AddListener("ClosedFacade", OnClose);
		Messenger.AddListener("ClearFacades", ClearFacades);
		Messenger.AddListener("ConfirmFacades", ConfirmFacades );
		Messenger.AddListener("DenyFacades", DenyFacades );
		Messenger.AddListener("DeleteCurrentFacade",DeleteCurrentFacade );
		Messenger.AddListener("SelectFacadeRow",SelectRow );
		Messenger.AddListener("HideFacadeHandles",HideHandles );
		Messenger.AddListener("GhostsCreated",CenterOnGhost);

		// Handles stay hidden until a ShowFacadeHandles event activates them for a facade.
		handlesRoot.SetActive(false);

        totalCost = 0;
        Messenger.Broadcast<string>("TotalFacadeCost", totalCost.ToString());
	}

	private int GetFacadeCost() {
		return currentData.cost;
	}

	/// <summary>
	/// Clones the current facade at spawnNode. On a successful snap it registers the clone, lets
	/// neighbours refresh their sprites through the queue and moves the handles onto it; a failed
	/// snap removes the clone.
	/// </summary>
	private void SpawnFacade() {
		Facade f = NGUITools.AddChild(parent, currentFacade.gameObject).GetComponent<Facade>();
		f.Set (currentData);
	
		if(f.SnapToGrid((int)spawnNode.x, (int)spawnNode.y)) {
			f.RefreshSprite();

			AddFacade(f);
			Facade.ProcessRefreshQueue();
            Messenger.Broadcast("FacadePlaced");

            Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatFadeAway", FloatToUI.Type.Other, -currentData.Cost, "Icon_soft_currency", gameObject);

			handlesRoot.transform.position = f.transform.position;

		}
		else {
			f.Remove ();

		}

		Messenger.Broadcast("RefreshFacadeMenu");
	}

	/// <summary>
	/// Checks that the anchor lies inside the grid at row 12 or above, then that every node of the
	/// current facade's footprint is free; a 2x2 facade at (3,12) checks x 3..4 and y 12..13.
	/// </summary>
	private bool IsValidSnap(Vector2 node) {
		if(node.x >= 0 && node.y >= 12 && node.x < hotelGrid.width && node.y < hotelGrid.height) {
			for(int x = 0 ; x < currentFacade.width ; x++) {
				for(int y = 0 ; y < currentFacade.height ; y++) {
					if(hotelGrid.IsNodeOccupied(x + (int)node.x, y + (int)node.y)) return false;
				}
			}

			return true;
		}
		return false;
	}

	/// <summary>
	/// Passing null deselects, as OnClose does. Any row selection is dropped in both cases.
	/// </summary>
	private void SetCurrentFacade(Facade f) {
		if(currentFacade != null) {
			currentFacade.HideBorder();
		}

		rowBorder.gameObject.SetActive(false);
		currentRow.Clear();

		currentFacade = f;
		if(currentFacade != null) {
			currentData = f.Data;

			handlesRoot.transform.position = f.transform.position;
			// Drags start from the selected facade's own origin.
			spawnNode = new Vector2(currentFacade.gridX, currentFacade.gridY);

			f.ShowBorder("yellow");


			Messenger.Broadcast<GridObject>("SetCurrentRoom",currentFacade);
		}

	}

	private void AddFacade(Facade f) {
		// Because of this early return, a facade that is already listed does not rewrite its grid
		// cells.
		if(facadeDict[f.Data.key].Contains(f)) return;
			//then it exists already; position change

		facadeDict[f.Data.key].Add(f);

		// Marks the whole footprint; a 2x1 facade at (4,15) writes cells (4,15) and (5,15).
		for(int i = f.gridX ; i < f.gridX + f.width ; i++) {
			for(int j = f.gridY ; j < f.gridY + f.height ; j++) {
				facadeGrid[i,j] = f;
			}
		}

	}

	private bool HasFacade(string key) {
		// A key missing from the database throws KeyNotFoundException instead of returning false.
		return facadeDict[key].Count > 0;
	}

	private void RemoveFacade(Facade f) {

		// Occupancy is cleared in hotelGrid first and then in facadeGrid, and only after that are
		// the neighbours asked to refresh, so they see the gap.
		f.UnoccupyNodes();


		facadeDict[f.Data.key].Remove(f);
		for(int i = f.gridX ; i < f.gridX + f.width ; i++) {
			for(int j = f.gridY ; j < f.gridY + f.height ; j++) {
				facadeGrid[i,j] = null;
			}
		}

		f.RefreshAdjacent();
	}

	//need to save these after spawning!!
	private void SaveFacades() {
		// Each key group is its index as one hex digit plus five hex characters per saved facade:
		// the sprite number (1), x (2) and y (2). Groups are separated by commas, the trailing
		// comma is dropped and VERSION is appended. One facade with sprite 3 at (10,20) under key
		// 0, plus an empty key 1, gives "030A14,1G".
		StringBuilder sb = new StringBuilder(facadeDict.Count * 8);
		int index = 0;
		foreach(string key in keys) {
			sb.Append(index.ToString("X1"));

			foreach(Facade f in facadeDict[key]) {
				if(ghosts.Contains(f)) continue;
				int spriteNum = f.SpriteNum;
				int x = f.gridX;
				int y = f.gridY;

				sb.Append(spriteNum.ToString("X1"));
				sb.Append(x.ToString("X2"));
				sb.Append(y.ToString("X2"));

			}
			index++;
			sb.Append(",");
		}

		// Removes the final comma, which requires keys to hold at least one entry.
		sb.Length--;
		sb.Append(VERSION);
		Messenger.Broadcast("SetString","Facades",sb.ToString());
		Messenger.Broadcast("SaveData");

	}

	public void LoadFacades(PropertyAsset asset) {
		GameObject parent = GameObject.Find("HotelRoot/Facades");

		string split = asset.Get<string>("Facades");
		if(!string.IsNullOrEmpty(split) && split[split.Length - 1] == VERSION) {
			//new version
			string[] versionSplit = split.Substring(0, split.Length - 1).Split(new char[]{','});
			foreach(string entry in versionSplit) {
				int index = int.Parse(entry.Substring(0, 1), System.Globalization.NumberStyles.HexNumber);
				string key = keys[index];
				Facade prefab = null;
				FacadeData data = DatabaseAsset<FacadeData>.Get(key);
				if(data.tag == "basic") prefab = basicFacade;
				else if(data.tag == "dynamic") prefab = dynamicFacade;


				// Steps five characters at a time to match the record written by SaveFacades.
				for(int i= 1 ; i < entry.Length ; i+=5) {
					int spriteNum = int.Parse(entry.Substring(i, 1), System.Globalization.NumberStyles.HexNumber);
					int x = int.Parse(entry.Substring(i+1, 2), System.Globalization.NumberStyles.HexNumber);
					int y = int.Parse(entry.Substring(i+3, 2), System.Globalization.NumberStyles.HexNumber);

					Facade f = GameObject.Instantiate(prefab);
					f.transform.parent = parent.transform;
					f.Set(data);
					f.SetSprite(spriteNum);

					// A record that no longer snaps, for example because the node is now occupied,
					// is destroyed instead of registered.
					if(f.SnapToGrid(x, y)) {
						AddFacade(f);
					}
					else {
						Destroy(f.gameObject);
					}
				}

			}
			handlesRoot.SetActive(false);
		}
		else {
			// The older format packs each facade into two characters. The first holds the key
			// index in its low byte and the sprite number in its high byte; the second holds x low
			// and y high. For example, 0x0302 gives key index 2 and sprite 3.
			CharEnumerator chars = split.GetEnumerator();
			while(chars.MoveNext()) {
				int val = chars.Current;
				int index = val & 0x00FF;
				int spriteNum = (val & 0xFF00) >> 8;

				string key = keys[index];
				chars.MoveNext();
				val = chars.Current;
				int x = val & 0x00FF;
				int y = (val & 0xFF00) >> 8;

				Facade prefab = null;
				FacadeData data = DatabaseAsset<FacadeData>.Get(key);
				if(data.tag == "basic") prefab = basicFacade;
				else if(data.tag == "dynamic") prefab = dynamicFacade;

				Facade f = GameObject.Instantiate(prefab);
				f.transform.parent = parent.transform;
				f.Set(data);
				f.SetSprite(spriteNum);

				if(f.SnapToGrid(x, y)) {
					AddFacade(f);
				}
				else {
					Destroy(f.gameObject);
				}

			}

			handlesRoot.SetActive(false);
		}
	}

	private void OnOpen() {
		Messenger.Broadcast<HotelState>("SetCurrentState", HotelState.BuildingFacades);
	}

	private void OnClose() {
		SetCurrentFacade(null);
		Messenger.Broadcast<HotelState>("SetCurrentState", HotelState.Idle);
	}

	private Facade[,] GetFacadeGrid() {
		return facadeGrid;
	}

	private void ClearFacades() {
		// Collects every Facade object found in the scene, ghosts included, and the save
		// afterwards writes only empty key groups.
		Facade[] f = GameObject.FindObjectsOfType<Facade>();
		foreach(Facade fa in f) {
			RemoveFacade(fa);
			Destroy(fa.gameObject);
		}

		SaveFacades();
	}

	public Facade GetFacade(int x, int y) {
		// Rows below 12 count as outside, the same lower bound used by IsValidSnap and
		// OnHandleDrag.
		if(x >= 0 && y >= 12 && x < hotelGrid.width && y < hotelGrid.height) {
			return facadeGrid[x,y];
		}
		return null;
	}

	private void PunchHandles(bool close) {
		// Kills the running punch and resets the scale so repeated calls don't stack scale
		// changes.
		tween.Kill();

		handlesRoot.transform.localScale = new Vector3(1,1,1);
		if(close) {
			// Closing fades the handles from 1 toward 0.25 and deactivates the root only when the
			// punch finishes.
			tween = handlesRoot.transform.DOPunchScale(new Vector3(0.25f, 0.25f), 0.25f, 1).OnComplete(()=>{handlesRoot.SetActive(false);});
			Fade(1, 0.25f);
		}
		else {
			tween = handlesRoot.transform.DOPunchScale(new Vector3(0.25f, 0.25f), 0.25f, 1);
			Fade (0.25f, 1);
		}

		
	}

	private void Fade(float initial, float end) {
		float alpha = initial;
		// Tweens a local alpha over 0.25s and writes it into every handle sprite on each update,
		// keeping each sprite's RGB.
		DOTween.To(()=> alpha, x=> alpha = x, end, 0.25f).SetEase(Ease.InOutQuad).OnUpdate(()=> {
			foreach(tk2dSprite t in handles) {
				t.color = new Color(t.color.r, t.color.g, t.color.b, alpha);
			}
		});
	}

	private void ActivateHandles(Facade f) {
		handlesRoot.SetActive(true);
		handlesRoot.transform.position = f.transform.position;
		PunchHandles(false);

		// Each handle shows only if the node just past that edge is free, checked in the facade's
		// origin row or column. A facade at (4,15) with height 2 tests (4,17) for Up.
		handlesRoot.transform.FindChild("Up").GetComponent<FacadeHandle>().Show(!hotelGrid.IsNodeOccupied(f.gridX, f.gridY + f.height));
		handlesRoot.transform.FindChild("Down").GetComponent<FacadeHandle>().Show(!hotelGrid.IsNodeOccupied(f.gridX, f.gridY - 1));
		handlesRoot.transform.FindChild("Left").GetComponent<FacadeHandle>().Show(!hotelGrid.IsNodeOccupied(f.gridX - 1, f.gridY));
		handlesRoot.transform.FindChild("Right").GetComponent<FacadeHandle>().Show(!hotelGrid.IsNodeOccupied(f.gridX + f.width, f.gridY));

		// The next drag extends from this facade.
		spawnNode = new Vector2(f.gridX, f.gridY);
	}

	private void OnHandleDrag(HandleDirection direction) {
		// Kept so a move outside the build limits can be undone.
		Vector2 spawnPrev = spawnNode;
		switch(direction) {
			case HandleDirection.Up:
				// Moves by one facade size; a width-2 facade at x 4 dragged Right targets x 6.
				spawnNode.y+=currentFacade.height;
				break;
			case HandleDirection.Down:
				spawnNode.y-=currentFacade.height;
				break;
			case HandleDirection.Left:
				spawnNode.x-=currentFacade.width;
				break;
			case HandleDirection.Right:
				spawnNode.x+=currentFacade.width;
				break;
		}

		float spawnOldX = spawnNode.x;
		float spawnOldY = spawnNode.y;

		//restrict hotel dimensions
		spawnNode.x = Mathf.Clamp(spawnNode.x, 0, hotelGrid.width - 1);
		spawnNode.y = Mathf.Clamp(spawnNode.y, 12, hotelGrid.height - 1);


		// Targets outside the grid return here with the clamped spawnNode kept. Targets outside
		// the build limits restore the previous node.
		if(spawnOldX < 0 || spawnOldX > hotelGrid.width - 1) return;
		if(spawnOldY < 12 || spawnOldY > hotelGrid.height - 1) return;
		if(spawnOldY < hotelGrid.buildLimitMinY || spawnOldY > hotelGrid.buildLimitMaxY || spawnOldX < hotelGrid.buildLimitMinX || spawnOldX > hotelGrid.buildLimitMaxX) {
			spawnNode = spawnPrev;
			return;
		}


		if(hotelGrid.IsNodeOccupied((int)spawnNode.x, (int)spawnNode.y)) {
			//undo
			Facade f = facadeGrid[(int)spawnNode.x, (int)spawnNode.y];
			// Undo case: the target is the piece before the last ghost, or the current facade when
			// only one ghost exists. Dragging back onto it removes the last ghost and refunds its
			// cost.
			if(ghosts.Any() && (ghosts.Contains(f) || f == currentFacade) && (ghosts.Count == 1 || f == ghosts[ghosts.Count - 2])) {
				Facade last = ghosts.Last();
				RemoveFacade(last);
				ghosts.Remove(last);
				GameObject.Destroy(last.gameObject);

				if(ghosts.Count > 0) {
					ActivateHandles(ghosts.Last());
				}
				else {
					Messenger.Broadcast("OpenFacades");
					ActivateHandles(currentFacade);
				}

				totalCost-=currentData.Cost;
				Messenger.Broadcast<string>("TotalFacadeCost", totalCost.ToString());
			}
			else {
				// A blocked target that is not an undo steps spawnNode back to where it was.
				switch(direction) {
					case HandleDirection.Up:
						spawnNode.y-=currentFacade.height;
						break;
					case HandleDirection.Down:
						spawnNode.y+=currentFacade.height;
						break;
					case HandleDirection.Left:
						spawnNode.x+=currentFacade.width;
						break;
					case HandleDirection.Right:
						spawnNode.x-=currentFacade.width;
						break;
				}
			}
		}
		else {
			Facade f = NGUITools.AddChild(parent, currentFacade.gameObject).GetComponent<Facade>();
			f.Set (currentData);
		
			if(f.SnapToGrid((int)spawnNode.x, (int)spawnNode.y)) {
				if(currentFacade) {
					// The current facade's collider stays off while ghosts are pending; confirm,
					// deny and HideHandles turn it back on.
					currentFacade.GetComponent<BoxCollider2D>().enabled = false;
				}
				f.RefreshSprite();

				AddFacade(f);
				Facade.ProcessRefreshQueue();
				ActivateHandles(f);

				// Ghosts are drawn at half alpha with no collider and no border until they are
				// bought.
				f.sprite.color = new Color(1,1,1, 0.5f);
				ghosts.Add(f);
				f.GetComponent<BoxCollider2D>().enabled = false;
				f.HideBorder();

				totalCost+=currentData.Cost;

				Messenger.Broadcast<string>("TotalFacadeCost", totalCost.ToString());
			}
			else {
				f.Remove ();
			}

			// Sent whether or not the snap succeeded.
			Messenger.Broadcast("SpawnedFacadeGhost");

		}

		RefreshCurrencyLabel();
	}

	private void RefreshCurrencyLabel() {
		int val = Messenger.Request<int>("Get_SoftCurrency");

		if(val < totalCost) {
			// The colour check makes the red colour and the punch happen only once when the total
			// stops being affordable, not on every drag.
			if(costLabel.color != new Color32(171,22,43,255)) {
				costLabel.color = new Color32(171,22,43,255);
				// Finishes any earlier punch tagged with costLabel so the scale starts from its
				// resting value.
				DOTween.Complete(costLabel);
				DOTween.Punch(()=> costLabel.transform.localScale, x=> costLabel.transform.localScale = x, new Vector3(1.1f, 1.1f,1.1f), 0.25f, 1, 0.25f).SetId(costLabel);
			}	
		}
		else {
			costLabel.color = new Color32(249, 246, 226, 255);
		}

		// The label is hidden whenever nothing is pending.
		costLabel.gameObject.SetActive(totalCost > 0);
	}

	private void ConfirmFacades() {
		currentFacade.GetComponent<BoxCollider2D>().enabled = true;
		// A negative gridX is the single-facade purchase path, bought at its own data cost;
		// DenyFacades uses the same test to slide such a facade out.
		if(currentFacade.gridX < 0) {
			Messenger.Broadcast<ConfirmInfo>("MakePurchase", new ConfirmInfo { soft = currentFacade.Data.cost, callback = ()=> {
					Messenger.Broadcast("BoughtItem");
					Messenger.Broadcast("ConfirmedPurchase");

					currentFacade.sprite.color = new Color(1,1,1,1);
					Messenger.Broadcast("ConfirmRoomSnap");

					// The facade is registered in the grid and saved only inside the purchase
					// callback.
					AddFacade(currentFacade);
					SaveFacades();
					currentFacade.SendMessage("Select");
                    //track fac place
                    Dictionary<string, string> dict = new Dictionary<string, string>
                    {
                        { "Type", currentFacade.Data.key },
                        { "Amount", "1" }
                    };
                    Messenger.Broadcast<string, Dictionary<string, string>, bool>("LogAnalyticEvent", "FACADE_PLACED", dict, false);
                    Messenger.Broadcast("PlacedSingleFacade");
            }});

		}
		else if(ghosts.Count > 0) {
            //track fac place
            Dictionary<string, string> dict = new Dictionary<string, string>
            {
                { "Type", currentFacade.Data.key },
                { "Amount", ghosts.Count.ToString() }
            };
            Messenger.Broadcast<string, Dictionary<string, string>, bool>("LogAnalyticEvent", "FACADE_PLACED", dict, false);
            Messenger.Broadcast<ConfirmInfo>("MakePurchase", new ConfirmInfo { soft = totalCost, callback = RessurectGhosts});
		}
	}

	/// <summary>
	/// The ghosts are already in facadeDict and facadeGrid from when they spawned. Restoring alpha
	/// and colliders and then clearing the list is what lets SaveFacades include them.
	/// </summary>
	private void RessurectGhosts() {
		foreach(Facade f in ghosts) {
			f.sprite.color = new Color(1,1,1,1);
			f.GetComponent<BoxCollider2D>().enabled = true;
			Messenger.Broadcast<string>("FacadeBought",f.Data.key);
		}

		Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatFadeAway", FloatToUI.Type.Other, -totalCost, "Icon_soft_currency", ghosts.Last().gameObject);

		Messenger.Broadcast("HideFacadeButtons");

		Messenger.Broadcast("BoughtItem");
		Messenger.Broadcast("ConfirmedPurchase");
		UIElement.PopToBase();
		Messenger.Broadcast("OpenFacade");

		// The last ghost becomes the selection, so it is read before the list is cleared.
		SetCurrentFacade(ghosts.Last());
		ActivateHandles(ghosts.Last());

		ghosts.Clear();

		totalCost = 0;
		RefreshCurrencyLabel();
		Messenger.Broadcast<string>("TotalFacadeCost", totalCost.ToString());
		SaveFacades();
		Messenger.Broadcast("ConfirmFacadeGhosts");

	}

	private void DenyFacades() {
		if(currentFacade) {
			currentFacade.GetComponent<BoxCollider2D>().enabled = true;
		}

		// A pending single purchase slides out and sends the UI back to the build menu; otherwise
		// every ghost is unregistered and destroyed and the cost is reset.
		if(currentFacade && currentFacade.gridX < 0) {
			currentFacade.SlideOut();

			currentFacade = null;
			UIElement.PopToBase();
			Messenger.Broadcast("OpenBuild");
		}
		else {
			if(ghosts.Any()) {
				foreach(Facade f in ghosts) {
					RemoveFacade(f);
					Destroy(f.gameObject);
				}
				ghosts.Clear();

				if(currentFacade) {
					ActivateHandles(currentFacade);
				}
				Messenger.Broadcast("HideFacadeButtons");
				Messenger.Broadcast("Error");

			}

			totalCost = 0;
			RefreshCurrencyLabel();
			Messenger.Broadcast<string>("TotalFacadeCost", totalCost.ToString());
			Messenger.Broadcast("ClearGhosts");
			Messenger.Broadcast("PopUILayer");
		}

		// Runs on both paths.
		SaveFacades();
	}

	private void DeleteCurrentFacade() {
		// A selected row refunds the sum of its pieces' costs; otherwise only the current facade's
		// cost is refunded.
		if(currentRow.Any()) {
			int cost = 0;
			foreach(Facade f in currentRow) {
				cost+=f.Data.Cost;
				RemoveFacade(f);
				Destroy(f.gameObject);	
			}
			Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatFadeAway", FloatToUI.Type.SoftCurrency, cost, "Icon_soft_currency", currentFacade.gameObject);

			rowBorder.gameObject.SetActive(false);
			currentRow.Clear();
		}
		else if(currentFacade) {
			Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatFadeAway", FloatToUI.Type.SoftCurrency, currentData.Cost, "Icon_soft_currency", currentFacade.gameObject);

			RemoveFacade(currentFacade);
			Destroy(currentFacade.gameObject);
			
			currentFacade = null;
			handlesRoot.SetActive(false);
		}

		// Clears any leftover ghosts and pending cost before the UI is popped and the data is
		// saved.
		DenyFacades();
		UIElement.PopToBase();
		Messenger.Broadcast("ConfirmedPurchase");
		SaveFacades();
	}

	private int GetGhostCount() {
		return ghosts.Count;
	}
	
	private Facade GetCurrentFacade() {
		return currentFacade;
	}

	/// <summary>
	/// Scans the current facade's column and row in steps of its size, stopping at the first empty
	/// cell, and keeps whichever line is longer; on a tie it keeps the horizontal one.
	/// </summary>
	private void SelectRow() {
		if(currentFacade) {
			List<Facade> vertical = new List<Facade>();
			List<Facade> horizontal = new List<Facade>();

			int xOffset = 0;
			int yOffset = 0;

			// Next to the top edge the upward scan starts two rows lower; the left scan starts one
			// node left of gridX.
			if(currentFacade.gridY >= hotelGrid.GetRangeY().y - currentFacade.height) {
				yOffset = -2;
			}
			else {
				yOffset = 0;
			}

			xOffset = -1;

			// Upward scan starts at the facade itself, so it counts itself; the downward scan
			// starts one node below.
			for(int y = currentFacade.gridY + yOffset ; y < hotelGrid.height ; y+=currentFacade.height) {
				if(facadeGrid[currentFacade.gridX, y] == null) break;
				vertical.Add(facadeGrid[currentFacade.gridX, y]);
			}

			for(int y = currentFacade.gridY - 1 ; y >= 0 ; y-=currentFacade.height) {
				if(facadeGrid[currentFacade.gridX, y] == null) break;
				vertical.Add(facadeGrid[currentFacade.gridX, y]);
			}



			for(int x = currentFacade.gridX ; x < hotelGrid.width ; x+=currentFacade.width) {
				if(facadeGrid[x, currentFacade.gridY] == null) break;
				horizontal.Add(facadeGrid[x, currentFacade.gridY]);
			}

			for(int x = currentFacade.gridX + xOffset ; x >= 0 ; x-=currentFacade.width) {
				if(facadeGrid[x, currentFacade.gridY] == null) break;
				horizontal.Add(facadeGrid[x, currentFacade.gridY]);
			}

			rowBorder.gameObject.SetActive(true);
			if(vertical.Count > horizontal.Count) {
				currentRow = vertical;
				// Sorting puts the lowest or leftmost piece first, and the border is anchored to
				// it.
				currentRow = currentRow.OrderBy(f=> f.gridY).ToList();
				rowBorder.transform.position = currentRow.FirstOrDefault().transform.position - new Vector3(0.56f, 0.56f);
				// Each piece adds 320 and each seam subtracts 62, so three pieces give 960 - 124 =
				// 836.
				rowBorder.dimensions = new Vector2(320f, (320 * currentRow.Count) - ((currentRow.Count - 1) * 62));
			}
			else {
				currentRow = horizontal;
				currentRow = currentRow.OrderBy(f=> f.gridX).ToList();
				rowBorder.transform.position = currentRow.FirstOrDefault().transform.position - new Vector3(0.56f, 0.56f);
				rowBorder.dimensions = new Vector2((320 * currentRow.Count) - ((currentRow.Count - 1) * 62), 320f);
			}

			currentFacade.HideBorder();
			handlesRoot.SetActive(false);
		}
	}

	private void HideHandles() {
		if(currentFacade)
			currentFacade.GetComponent<BoxCollider2D>().enabled = true;
		// Re-enables the collider that was switched off while ghosts were shown, then plays the
		// closing punch.
		PunchHandles(true);
	}

	private void CenterOnGhost() {
		// Requires at least one ghost, because Last throws on an empty list.
		Messenger.Broadcast<GameObject, Vector3, float, bool>("SetCameraTarget", ghosts.Last().gameObject, Vector3.zero, 0.15f, false);

	}

}
