/*
 * Runs the hotel lobby as a buildable room. Other systems query and drive it through Messenger
 * listeners registered in Awake: level, queue capacity and count, build state, free space, queue
 * timer and the critic rating sign. Its state persists as one comma string under the "Lobby" key,
 * holding level, build state and timer stamp, written by Save and read back by Load. An upgrade
 * runs OnUpgrade or StartBuild, then OnStartBuild (state BUILDING), then the timer's EndBuild and
 * Unwrap, then BuildComplete, which raises the level, adds goals, awards XP and resizes the queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class LobbyRoom : BuildableRoom 
{
	public PolygonCollider2D	signCollider;
	public LobbyLevelAsset		levelAsset;
	public GameObject			upgradeIcon;
	public GameObject			stanchion;
	public GameObject			door;
	public ParticleSystem		floaterParticles;
	public tk2dUIProgressBar	queueTimerBar;	
	public Transform 			regularQueue;
	public TMPro.TextMeshPro	queueTimerLabel;
	/// <summary>
	/// Read every frame by the UpdateTimer coroutine; SetQueueTimer(null) ends that loop on the
	/// next frame and hides the label.
	/// </summary>
	private RealTimer			queueTimer = null;
	/// <summary>
	/// Entry after the current level, or null at the last one. With 3 levels and level 2, 2 &lt; 2
	/// fails, so it returns null.
	/// </summary>
	public LobbyLevelData NextLevelInfo
	{
		get
		{
			if (level < levelAsset.levels.Count - 1)
			{
				return levelAsset.levels[level+1];
			}
			return null;
		}
	}
	/// <summary>
	/// Index into levelAsset.levels and levelSprites; only Load and BuildComplete change it, and it
	/// stays 0 when nothing is loaded.
	/// </summary>
	private int					level;
	public int Level
	{
		get 
		{
			return level;
		}
	}	
	public TMPro.TextMeshPro	queueLabel;
	public TMPro.TextMeshPro	levelIndicator;
	public GameObject[]			levelSprites;
	/// <summary>
	/// Filled in SetSortableRenderers with inactive children included; RefreshSortingOrder gives
	/// each batcher's mesh the inner sorting order.
	/// </summary>
	private tk2dStaticSpriteBatcher[] spriteBatchers;

	// Lobby CheckInMachine / QA
	public tk2dSpriteFromTexture screenSprite;
	public Camera screenCam;

	// Sign / Critic
	public GameObject	ratingSign;
	public tk2dSprite[]	ratingStars;

	protected override void Awake()
	{
		base.Awake();

		Messenger.AddListener<int>("Get_LobbyLevel", GetLevel);
		Messenger.AddListener<int>("Get_LobbyQueueSize", GetQueueSize);
		Messenger.AddListener<int>("Get_LobbyQueueCount", GetQueueCount);
		Messenger.AddListener<int>("Get_LobbyVipQueueSize", GetVipQueueSize);
		Messenger.AddListener<BuildState>("Get_LobbyBuildState", GetBuildState);
		Messenger.AddListener<bool>("IsSpaceInLobby", IsSpaceInLobby);
		Messenger.AddListener<int>("Set_Level", CheckUpgradeAvailable);
		Messenger.AddListener<RealTimer>("Set_LobbyQueueTimer", SetQueueTimer);
		Messenger.AddListener("RefreshLobbyQueueLabel", RefreshQueueLabel);
		Messenger.AddListener("ShowHotelRatingLobby", DropRatingSign);

		// The raw saved string is kept in saveData even when it is not parsed below.
		string saveDataString = Messenger.Request<string,string>("GetString", "Lobby");
		this.saveData.Length = 0;
		this.saveData.Append(saveDataString);
		// The string is only parsed at home; elsewhere level and build state keep their defaults.
		if (HotelManager.isHome)
		{
			string[] split = saveDataString.Split(',');
			// Load expects a generic string enumerator, so the array's enumerator is cast to that
			// form.
			IEnumerator<string> se = (IEnumerator<string>)((IEnumerable<string>)split).GetEnumerator();
			this.Load(se);
			RefreshLevelSprites();
		}
		roomData = DatabaseAsset<RoomData>.Get("lobby");
		// Passes the player level, not the lobby level; this also refreshes the queue label.
		CheckUpgradeAvailable(Messenger.Request<int>("Get_Level"));
		queueTimerLabel.gameObject.SetActive(false);

		// For QA, generate a render texture as the target texture of the screenCam
		RenderTexture qa = new RenderTexture(120,66,24);
		screenCam.targetTexture = qa;
		this.screenSprite.texture = qa;
		this.screenSprite.ForceBuild();
	}
	
	protected override void Start()
	{
		base.Start();
		int stars = Messenger.Request<int>("Get_StarRating");
			
		// The sign stays hidden until the hotel has at least one star.
		ratingSign.gameObject.SetActive(stars > 0);
		SetStarRating(stars);
	}

	protected override void SetSortableRenderers()
	{
		base.SetSortableRenderers();
		this.spriteBatchers = base.GetComponentsInChildren<tk2dStaticSpriteBatcher>(true);
	}

	/// <summary>
	/// Moves the door to the stanchion that closes the queue. With 8 queue children and a queue
	/// size of 5, the index is 8 - 5 - 1 = 2. It does nothing while the capacity is 0, which
	/// includes every state but COMPLETE.
	/// </summary>
	private void MoveDoor() 
	{
		int queueSize = GetQueueSize();
		if (queueSize <= 0) 
		{
			return;
		}
		// +1 because the last index of the stanchions is not a stanchion, +1 because the GivenOutBabyMonster is not in the queue
		int doorIndex = regularQueue.childCount - queueSize - 1;
		Transform doorStanchion = regularQueue.GetChild(doorIndex);
		door.transform.position 
			= new Vector3(doorStanchion.transform.position.x, door.transform.position.y, 0);
	}
	
	private int GetLevel()
	{
		return level;
	}
	
	/// <summary>
	/// Capacity comes from the current level's entry, but reads as 0 during BUILDING or RIBBON, so
	/// the lobby reports no room then.
	/// </summary>
	private int GetQueueSize()
	{
		if (buildState == BuildState.COMPLETE)
		{
			return levelAsset.levels[level].queueSize;
		}
		else
		{
			return 0;
		}
	}
	
	private int GetVipQueueSize()
	{
		if (buildState == BuildState.COMPLETE)
		{
			return levelAsset.levels[level].vipQueueSize;
		}
		else
		{
			return 0;
		}
	}
	
	/// <summary>
	/// Only acts on the base UI layer. It requests a refill while active queue monsters are below
	/// capacity; otherwise the "doyle" character shows a localized error that may appear over UI.
	/// </summary>
	public void TrySpawnQueueMonster()
	{
		if (!UIElement.OnBaseUILayer) 
		{
			return;
		}
		int numMonstersInRegularQueue = this.regularQueue.GetComponentsInChildren<HotelMonster>().Length;
		if(numMonstersInRegularQueue < GetQueueSize())
		{
			Messenger.Broadcast("FillQueue");
		}
		else
		{
			string msg = "Dialogue+";
			string text = Utils.Localize("BuyCheckInMonsterError");
			DialogueCharacter.Options options = new DialogueCharacter.Options();
			options.character = "doyle";
			options.messages = new string[]{ text };
			options.skeletonData = null;
			options.allowOverUI = true;
			Messenger.Broadcast<DialogueCharacter.Options>(msg, options);
		}
	}

	private bool IsSpaceInLobby()
	{
		int queueSize = GetQueueSize();
		// Counts only active HotelMonster components under regularQueue, the same count used by
		// GetQueueCount.
		int queueCount = this.regularQueue.GetComponentsInChildren<HotelMonster>().Length;
		if (queueCount < queueSize)
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	private void SetStanchionCount() 
	{
		int queueSize = GetQueueSize();
		// Shows one more child than numStanchions. Queue size 5 gives ceil(3.33) = 4, so children
		// 0 to 4 stay active; size 0 still leaves child 0 active.
		int numStanchions = Mathf.CeilToInt(queueSize / 1.5f);
		for (int i = 0; i < stanchion.transform.childCount; i++)
		{
			if (i > numStanchions) 
			{
				stanchion.transform.GetChild(i).gameObject.SetActive(false);
			}
			else 
			{
				stanchion.transform.GetChild(i).gameObject.SetActive(true);
			}
		}
		MoveDoor();
	}

	private BuildState GetBuildState()
	{
		return buildState;
	}

	/// <summary>
	/// The seconds argument is ignored, so an upgrade starts a zero-length build.
	/// </summary>
	public override void OnUpgrade(int sec)
	{
		StartBuild(0);
	}

	protected override void StartBuild()
	{
		tarp.scale = Vector3.one; 	//Hide tarp to prevent the squash
		// A zero-second timer, so EndBuild follows as soon as the timer runs.
		realTimer.Initialize(TimeSpan.FromSeconds(0), EndBuild);
		OnStartBuild();
		// Both StartBuild variants write the "Lobby" string before asking for a global save, so
		// the save carries the BUILDING state.
		Save(false);
		Messenger.Broadcast("SaveData");
	}

	private void StartBuild(int sec)
	{
		realTimer.Initialize(TimeSpan.FromSeconds(sec), EndBuild);
		OnStartBuild();
		Save(false);
		Messenger.Broadcast("SaveData");
	}

	/// <summary>
	/// Shared by new builds and by Load when it restores a BUILDING lobby. After buildState becomes
	/// BUILDING, GetQueueSize returns 0. The broadcast names the target level, so level 2 sends
	/// "LobbyUpgradingToLevel3".
	/// </summary>
	void OnStartBuild() 
	{
		// Hide the Queue so it is not blocked by text
		queueLabel.transform.parent.gameObject.SetActive(false);

		// Restore the tarp to usual scale
		tarp.scale = new Vector3(1f,1f,1f);
		StartCoroutine("UpdateProgressBar");
		ActivateContents(false);
		GetComponent<BoxCollider2D>().enabled = true;
		signCollider.enabled = false;
		buildState = BuildState.BUILDING;
		SetAnimation("build_idle");
		stanchion.SetActive(false);
		upgradeIcon.SetActive (false);
		
		Messenger.Broadcast("BeginLobbyUpgrade");
		Messenger.Broadcast(string.Format("LobbyUpgradingToLevel{0}", level+1));
		Messenger.Broadcast("PopUILayer");
	}

	protected override void BuildComplete()
	{
		base.BuildComplete();
		queueLabel.transform.parent.gameObject.SetActive(true);
		GetComponent<BoxCollider2D>().enabled = false;
		// The level rises before Save, so the stored string and every later lookup use the new
		// level's entry.
		level++;
		signCollider.enabled = true;
		Save(true);
		Messenger.Broadcast<int>("FinishLobbyUpgrade", level);
		levelIndicator.text = level.ToString();
		RefreshLevelSprites();
		// Goals come from the new level's entry.
		foreach (string page in levelAsset.levels[level].goals)
		{
			Messenger.Broadcast<string>("AddGoal", page);
		}
		// Runs after the increment so NextLevelInfo points one level further.
		CheckUpgradeAvailable(Messenger.Request<int>("Get_Level"));
		stanchion.SetActive(true);
		// Runs after the stanchion root is re-enabled so the new capacity sets the stanchions and
		// door.
		SetStanchionCount();
		// Free XP Award
		int freeXP = GeneralUtils.CalculateReward("LobbyUpgrade", levelAsset.levels[level].xpAward);
		Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", FloatToUI.Type.XP, freeXP, "level_star", this.gameObject);
		Messenger.Broadcast("SaveData");

		// We're in no state to be trying to watch a video
		// Override the "WatchVideoButton" trigger.
		Messenger.Broadcast("UnwrappedLobby");
		UIElement.PopToBase();
		
		//Log Lobby Upgraded
		Dictionary<string,string> data = new Dictionary<string, string>{{"QueueSize",GetQueueSize().ToString()},{"VipQueueSize",GetVipQueueSize().ToString()}};
		Messenger.Broadcast<string,Dictionary<string,string>,bool>("LogAnalyticEvent", "LOBBY_UPGRADED", data, false);
	}
	
	protected override void Unwrap()
	{
		StartCoroutine(UnanimatedUnwrap());
		DestroyCallout();
	}

	protected override void Undim()
	{
		base.Undim();
	}

	/// <summary>
	/// The toDisk flag is unused; the string goes to the "Lobby" key through SetString, in the same
	/// order Load reads it. Level 2 is stored as "2,&lt;state as int&gt;,&lt;timer stamp&gt;".
	/// </summary>
	public override void Save(bool toDisk)
	{
		saveData.Length = 0;
		saveData.AppendFormat("{0},{1},{2}",
			this.level,
			(int)this.buildState,
			this.realTimer.TimeStamp);
		Messenger.Broadcast<string,string>("SetString", "Lobby", saveData.ToString());
	}
	
	/// <summary>
	/// Reads fields in Save's order. The timer stamp is read only for BUILDING, and int.Parse
	/// throws on a malformed field. RIBBON shows the finish animation and callout with contents
	/// off. The closing SetStanchionCount sees capacity 0 unless the state is COMPLETE.
	/// </summary>
	public override void Load(IEnumerator<string> se)
	{
		se.MoveNext();
		level = int.Parse(se.Current);
		levelIndicator.text = level.ToString();
		
		se.MoveNext();
		buildState = (BuildState)int.Parse(se.Current);
		
		switch (buildState)
		{
		case BuildState.BUILDING:
			se.MoveNext();
			// The timer resumes from the saved stamp instead of starting fresh.
			realTimer.Initialize(TimeSpan.FromSeconds(0), EndBuild, se.Current);
			OnStartBuild ();
			this.GetComponent<BoxCollider2D>().enabled = true;
			this.queueLabel.transform.parent.gameObject.SetActive(false);
			this.stanchion.SetActive(false);
			break;
		case BuildState.RIBBON:
			this.queueLabel.transform.parent.gameObject.SetActive(false);
			SetAnimation("build_finish");
			CreateCallout();
			ActivateContents(false);
			this.GetComponent<BoxCollider2D>().enabled = true;
			this.stanchion.SetActive(false);
			break;
		}
		SetStanchionCount();
	}
	
	public override void RefreshSortingOrder(int x, int y)
	{
		this.GetComponent<Renderer>().sortingOrder = this.baseSortingOrder + 10;
		// The inner order sits near int.MinValue, offset by grid position. For x=4 and y=35 it is
		// MinValue + 5*100 + 4 = MinValue + 504.
		this.innerSortingOrder = int.MinValue + ((y - 30) * 100 + (x + 0) * 1);
		// Checks run in order and the first match wins, so a Roof renderer inside constructionRoot
		// still gets the roof order.
		foreach (Renderer r in this.SortableRenderers)
		{
			r.sortingLayerName = "Default";
			if (r.CompareTag("ExteriorWall"))
			{
				int siblingIndex = r.transform.GetSiblingIndex();
				int sortOrderOffset = 2 * (siblingIndex + 1);
				// Walls sort by sibling index. Index 0 gives an offset of 2, so the row term is (y
				// - 30) * 100 and the column term is x + width.
				r.sortingOrder = int.MinValue + ((y + sortOrderOffset - 32) * 100 + (x + this.width) * 1);
			}
			else if (r.CompareTag("Roof"))
			{
				r.sortingOrder = this.baseSortingOrder;
			}
			else if (r.CompareTag("Mess"))
			{
				r.sortingOrder = this.baseSortingOrder + 8;
			}
			else if (r.name == "Border")
			{
				r.sortingOrder = this.baseSortingOrder + 10;
			}
			else if (r.transform.IsChildOf(this.constructionRoot))
			{
				r.sortingOrder = this.baseSortingOrder + 9;
			}
			else if (r.transform.parent.name == "DoyleMess")
			{
				r.sortingOrder = this.innerSortingOrder + 1;
			}
			else if (r.CompareTag("Stanchion"))
			{
				// Stanchions keep whatever order they already have.
				continue;
			}
			else
			{
				// 3000 is the start of Unity's transparent render queue.
				r.material.renderQueue = 3000;
				r.sortingOrder = this.innerSortingOrder;
			}
		}
		foreach (tk2dStaticSpriteBatcher b in this.spriteBatchers)
		{
			b.GetComponent<MeshRenderer>().sortingOrder = this.innerSortingOrder;
		}		
	}

	/// <summary>
	/// Only the sprite at the current level index is active; none is active if level is past the
	/// array.
	/// </summary>
	private void RefreshLevelSprites() 
	{
		for (int i = 0; i < levelSprites.Length; i++) 
		{
			if (i == level) 
			{
				levelSprites[i].SetActive(true);
			}
			else 
			{
				levelSprites[i].SetActive(false);
			}
		}
	}

	/// <summary>
	/// The parameter is the player level and shadows the field; this.Level is the lobby level. With
	/// 4 levels, lobby level 1, a next entry needing player level 10 and a player at 9, the icon
	/// hides. At the last level the icon shows the upgraded sprite.
	/// </summary>
	private void CheckUpgradeAvailable(int level) 
	{
		if (upgradeIcon != null) 
		{
			if (this.Level < levelAsset.levels.Count - 1)
			{
				if (this.NextLevelInfo != null && level >= this.NextLevelInfo.requiredPlayerLevel && buildState == BuildState.COMPLETE)
				{
					upgradeIcon.SetActive(true);
				}
				else
				{
					upgradeIcon.SetActive(false);
				}
			}
			else
			{
				upgradeIcon.SetActive(true);
				upgradeIcon.GetComponent<tk2dSprite>().SetSprite("lobby_sign_upgraded");
			}
		}
		RefreshQueueLabel();
	}
	
	/// <summary>
	/// Each non-null timer starts another UpdateTimer coroutine; passing null stops the loop and
	/// hides the label.
	/// </summary>
	private void SetQueueTimer(RealTimer timer)
	{
		queueTimer = timer;
		if (timer != null)
		{
            StartCoroutine(UpdateTimer());
		}
	}
	
	IEnumerator UpdateTimer()
	{
		queueTimerLabel.gameObject.SetActive(true);
		while (queueTimer != null)
		{
			queueTimerLabel.text = Utils.SecondsToFormattedTime(queueTimer.Remaining, true, queueTimerLabel.fontSize);
			yield return null;
		}
		queueTimerLabel.gameObject.SetActive(false);
	}

	/// <summary>
	/// Always passes false, so rolling the tarp never enables the collider.
	/// </summary>
	public override void RollUpTarp(float d, bool enableCollider = false)
	{
		base.RollUpTarp(d, false);
	}
	
	private int GetQueueCount()
	{
		return this.regularQueue.GetComponentsInChildren<HotelMonster>().Length;
	}
	
	private void RefreshQueueLabel() 
	{
		if (this.regularQueue != null) 
		{
			// Shows count over capacity, such as "3/5", or "3/0" while building.
			queueLabel.text = string.Format("{0}/{1}", GetQueueCount(), GetQueueSize());
		}
	}

	public override void TryAccelerateBuild()
	{
		// Speeding up to leave level 0 or 1 is free; later levels use the timer's cost.
		int hardCost = this.level == 0 || this.level == 1 ? 0 : this.realTimer.SpeedUpCost;
		ConfirmInfo confirm = new ConfirmInfo{
			hard = hardCost,
			title = Utils.Localize("ConfirmSpeedUp"),
			desc = Utils.Localize("ConfirmSpeedUpDesc"),
			icon = "Hourglass_icon",
			callback = AccelerateBuild
		};
		Messenger.Broadcast<ConfirmInfo>("ConfirmPopup", confirm);
	}

	public override void EndBuild(RealTimer rt = null)
	{
		// The constructing room is read before base.EndBuild and set back afterwards, so the
		// lobby's build does not replace it.
		BuildableRoom constructingRoom = Messenger.Request<BuildableRoom>("GetConstructingRoom");
		base.EndBuild(rt);
		Messenger.Broadcast<BuildableRoom>("SetConstructingRoom", constructingRoom);
		Unwrap();
	}

	/// <summary>
	/// Drop Critic Rating Sign, take popup view to sign, and show ratings
	/// </summary>
	[ContextMenu("Drop Rating Sign")]
	private void DropRatingSign()
	{
		StartCoroutine(RatingFloaters());
	}

	/// <summary>
	/// Zooms the lobby camera onto the sign, hides it for 1 s, then drops it with a bounce and
	/// shakes the board. Stars then fly from the critic button to the sign, and after 4 s the
	/// filled stars appear and the camera and UI are restored.
	/// </summary>
	private IEnumerator RatingFloaters()
	{
		Camera cam = UICamera.FindCameraForLayer(LayerMask.NameToLayer("Lobby")).cachedCamera;
		Camera uiCam = UICamera.FindCameraForLayer(LayerMask.NameToLayer("UI")).cachedCamera;
		float camTweenDuration = 1;

		Messenger.Broadcast("OpenCriticButton");
		Messenger.Broadcast("ActivateCriticButton");
		Messenger.Broadcast("SetCameraZoom", 0.6f, camTweenDuration);
		Messenger.Broadcast("SetCameraTarget", signCollider.gameObject, new Vector3(0,-1), camTweenDuration, true);

		ratingSign.gameObject.SetActive(false);

		yield return new WaitForSeconds(1);

		Messenger.Broadcast ("sfx_CriticHotelSignStart");
		
		ratingSign.gameObject.SetActive(true);
		ratingSign.transform.localPosition = new Vector3(0,-0.14f);
		ratingSign.transform.GetChild(0).localRotation.eulerAngles.Set(0,0,0);

		SetStarRating(0);

		Tweener drop = ratingSign.transform.DOLocalMoveY(-0.96f, 1f).SetEase(Ease.OutBounce);


		Sequence boardShake = DOTween.Sequence();
		// The shake waits 0.5 s, so it begins halfway through the 1 s drop and lasts 0.55 s.
		boardShake.SetDelay(0.5f);
		boardShake.Append(ratingSign.transform.GetChild(0).DORotate(new Vector3(0,0,2),0.2f).SetEase(Ease.OutQuad));
		boardShake.Append(ratingSign.transform.GetChild(0).DORotate(new Vector3(0,0,-1.6f),0.15f).SetEase(Ease.InQuad));
		boardShake.Append(ratingSign.transform.GetChild(0).DORotate(new Vector3(0,0,1.2f),0.1f).SetEase(Ease.OutQuad));
		boardShake.Append(ratingSign.transform.GetChild(0).DORotate(new Vector3(0,0,0),0.1f).SetEase(Ease.InQuad));


		yield return boardShake.WaitForCompletion();

		CriticButton button = FindObjectOfType<CriticButton>();

		// The button lives on the UI camera, so its screen point is mapped back into the lobby
		// camera's world space as the launch point.
		Vector3 uiPos = uiCam.WorldToScreenPoint(button.transform.position);
		Vector3 posInWorldspace = cam.ScreenToWorldPoint(uiPos);

		int stars = HotelCritic.StarRating;
		tk2dSprite[] floaters = new tk2dSprite[stars];

		Messenger.Broadcast ("sfx_CriticSignStarLaunched");

		// The star count is capped at ratingStars.Length because FloatStar indexes that array.
		for (int i = 0; i < stars && i < ratingStars.Length; i++)
		{
			floaters[i] = FloatStar(i, stars, posInWorldspace);
		}

		yield return new WaitForSeconds(4);

		Messenger.Broadcast ("sfx_CriticSignStarImpact");

		SetStarRating(stars);

		//Putting this here for now, because clicking the thing feels like it really does help it show after everything upon unwrap
		Messenger.Broadcast ("PopUILayer");
		//Re-center camera
		Messenger.Broadcast("StopCameraFollow");

		button.gameObject.SetActive (false);
	}

	/// <summary>
	/// Clones the first star and flies it along a quadratic Bezier from startPos to star i, bending
	/// through endPos minus (0.5, 1.5). Each flight lasts 1 s and starts i * 0.2 s late, so star 2
	/// leaves at 0.4 s. When it lands, the trail is reparented to the sign and stopped.
	/// </summary>
	private tk2dSprite FloatStar(int i, int stars, Vector3 startPos)
	{
		Vector3 endPos = ratingStars[i].transform.position;
		tk2dSprite floatStar = Instantiate(ratingStars[0]);
		floatStar.SetSprite("level_star");
		floatStar.SortingOrder = 20 + (stars - 1);
		floatStar.transform.position = startPos;

		ParticleSystem trail = Instantiate(floaterParticles);
		trail.transform.parent = floatStar.transform;
		trail.transform.localPosition = Vector3.zero;
		trail.transform.localScale = Vector3.one;
		trail.Play();

		DOVirtual.Float(0f, 1f, 1f, (s) => {
			floatStar.transform.position = startPos.CalculateBezierPointQuad(startPos - new Vector3(0, 0), endPos - new Vector3(0.5f, 1.5f), endPos, s);
		}).SetEase(Ease.InQuad).SetDelay(i * 0.2f).OnComplete(() => {
			trail.transform.parent = ratingSign.transform;
			trail.Stop();
		});

		Utils.SetLayer(LayerMask.NameToLayer("Default"), trail.transform);

		return floatStar;
	}

	/// <summary>
	/// Fills the first stars slots and empties the rest: 0 empties all, and values past the array
	/// length fill all.
	/// </summary>
	private void SetStarRating(int stars)
	{
		for(int i = 0; i < ratingStars.Length; i++)
		{
			if(i < stars)
				ratingStars[i].SetSprite("level_star");
			else
				ratingStars[i].SetSprite("plinko_star_empty_blue");
		}
	}
}
