/*
 * Xunit tests of room services (decorating, painting, cleaning, the kitchen, the arcade, the gym
 * and housekeeping) on a Hotel harness that rebuilds the Hotel scene piece by piece. Hotel.Start
 * resets the session, makes a kept SaveManager on cleared Messenger tables and kept instances of
 * the named databases, then loads the Hotel level with cameras, a Base UI layer and the grid. Room
 * and the other builders each add a room, menu or window built inactive, activate it once its
 * fields are set, and mostly follow with a short Engine step. Tests drive the game through
 * Messenger broadcasts, SkipAhead time jumps and UICamera clicks, then check the save, database
 * quantities and states. Reload loads the level again with only the save and data kept, for the
 * persistence tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class RoomServiceJobsTests
{
	// The objects the Hotel scene holds for a room service: the kept data objects, the grid and a
	// built hotel room; HotelManager's answers about the current room come from the room given.
	internal sealed class Hotel
	{
		/// <summary>
		/// The session's kept save; tests set values through it before building and read them
		/// afterwards.
		/// </summary>
		public SaveManager save;
		/// <summary>
		/// The room that Room built last. The Messenger answers registered there read this field
		/// when asked.
		/// </summary>
		public HotelRoom room;
		/// <summary>
		/// Names of the messages heard through Listen, in the order they arrived.
		/// </summary>
		public List<string> sent = new List<string>();

		public static Hotel Start(params string[] databases)
		{
			Hotel h = new Hotel();
			// Same order as ProgressJobsTests.Fresh: GameSession.Fresh, then the cleared tables,
			// then SaveManager.Instance.
			GameSession.Fresh();
			// Fresh's SaveManager is not kept, so its level load destroyed it: the boot scene's
			// kept SaveManager is made again, alone on a clean Messenger.
			Messenger.eventTable.Clear();
			Messenger.permanentMessages.Clear();
			h.save = SaveManager.Instance;
			UnityEngine.Object.DontDestroyOnLoad(h.save.gameObject);
			foreach (string db in databases)
			{
				// The kept data object becomes its database's instance, whatever an earlier load left.
				GameObject asset = Resources.Load<GameObject>("Databases/" + db);
				// The prefab's first MonoBehaviour is taken as the database. Its type is walked up
				// until the closed DatabaseAsset<> base; for example, a class deriving from
				// DatabaseAsset<FurnitureData> stops at that type. A type with no such base would
				// reach a null BaseType and throw.
				Type type = asset.GetComponent<MonoBehaviour>().GetType();
				while (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(DatabaseAsset<>))
					type = type.BaseType;
				// Each closed generic type has its own static field, so the reflection has to
				// target that exact base type.
				type.GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
				// Kept, so Load and every later Reload leave this copy alive.
				UnityEngine.Object.DontDestroyOnLoad(UnityEngine.Object.Instantiate(asset));
			}
			h.Load();
			return h;
		}

		// The Hotel level with its cameras, base layer and grid, on the general properties.
		void Load()
		{
			// UI layers of an earlier session are forgotten, as at a fresh start.
			typeof(UIElement).GetField("stack", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
			// Loads Hotel and steps once; then come the general properties, the cameras, a Base UI
			// layer and a grid tagged HotelGrid with 100-unit nodes.
			Application.LoadLevel("Hotel");
			Engine.Step(0.02f);
			BuildingJobsTests.Hotel.Properties();
			Cameras();
			Layer("Base");
			HotelGrid grid = Add<HotelGrid>("HotelGrid", null);
			grid.tag = "HotelGrid";
			grid.nodeSize = 100;
		}

		// A restart: the scene's objects and listeners are gone, and the Hotel level loads again with
		// the kept save and data objects.
		public void Reload()
		{
			// Only the save and the data objects kept in Start survive, so every room, menu or
			// window a test needs must be built again after this.
			Messenger.Cleanup();
			Load();
		}

		public void Listen(params string[] messages)
		{
			foreach (string m in messages)
			{
				// Each listener captures its own copy of the message name and appends it to sent
				// when that message arrives with no arguments.
				string name = m;
				Messenger.AddListener(name, () => sent.Add(name));
			}
		}

		public HotelRoom Room(RoomData data, params string[] slotTags)
		{
			GameObject go = new GameObject("Room0");
			// Inactive while its parts are added, so HotelRoom wakes only at the SetActive(true)
			// below, with every field set.
			go.SetActive(false);
			go.AddComponent<BoxCollider2D>();
			// Placed on the HotelRoom layer, with a 2D collider.
			go.layer = LayerMask.NameToLayer("HotelRoom");
			go.AddComponent<MeshRenderer>();
			Obj("Sprites", go.transform);
			Transform slots = Obj("Slots", go.transform).transform;
			Obj("Furniture", go.transform);
			RoomStyle style = go.AddComponent<RoomStyle>();
			style.styles = new RoomStyle.Style[0];
			style.colorizers = new RoomStyle.Colorizer[0];
			room = go.AddComponent<HotelRoom>();
			room.roomData = data;
			room.constructionRoot = Obj("Construction", go.transform).transform;
			// Grid position -1,-1 and a 2-by-1 footprint.
			room.gridX = room.gridY = -1;
			room.width = 2;
			room.height = 1;
			room.slots = slots;
			// One furniture slot per tag, in the order given, so furnitureSlots[0] belongs to the
			// first tag. Each slot's object also carries a tk2dSprite and a BoxCollider2D and
			// serves as its own bottom-left corner.
			room.furnitureSlots = slotTags.Select(t =>
			{
				FurnitureSlot s = Add<FurnitureSlot>(t + "Slot", slots, typeof(tk2dSprite), typeof(BoxCollider2D));
				s.furnitureTag = t;
				s.theme = Add<tk2dSprite>("Theme", s.transform);
				s.icon = Add<tk2dSprite>("Icon", s.transform);
				s.bottomLeft = s.transform;
				return s;
			}).ToArray();
			// One mess object per dirtiness level, from 1 to MAX_DIRTINESS.
			room.messObjects = Enumerable.Range(1, OccupiableRoom.MAX_DIRTINESS).Select(i => Obj("Mess" + i, go.transform)).ToArray();
			room.matchingAnimations = new Spine.Unity.SkeletonAnimation[0];
			room.collectIcon = Add<tk2dSprite>("CollectIcon", go.transform);
			room.missionIcon = Obj("MissionIcon", go.transform);
			room.roomRate = Add<TextMeshPro>("RoomRate", go.transform).gameObject;
			room.rateBg = Add<tk2dSprite>("RateBg", go.transform);
			room.unavailableIcon = Obj("Unavailable", go.transform);
			room.overlay = Obj("Overlay", go.transform);
			room.dim = Obj("Dim", go.transform);
			room.elevatorInfo = Obj("ElevatorInfo", go.transform);
			room.border = Add<tk2dSlicedSprite>("Border", go.transform);
			room.soapTextMesh = Add<TextMeshPro>("Soap", go.transform);
			room.requirementGrid = Add<UIGrid>("Requirements", go.transform);
			room.paintRate = Obj("PaintRate", go.transform);
			room.paintIconColour = Add<tk2dSprite>("PaintIcon", go.transform);
			room.paintCost = Add<TextMeshPro>("PaintCost", go.transform);
			go.SetActive(true);
			// These answers read the room field when they are asked, so they follow the last room
			// built; IsHome always answers true.
			Messenger.AddListener<HotelRoom>("GetCurrentHotelRoom", () => room);
			Messenger.AddListener<GridObject>("GetCurrentRoom", () => room);
			Messenger.AddListener<IEnumerable<OccupiableRoom>>("Rooms", () => new OccupiableRoom[] { room });
			Messenger.AddListener<bool>("IsHome", () => true);
			// A short step follows activation, as in the other builders.
			Engine.Step(0.02f);
			return room;
		}

		// FurnitureMenu with one tag tab per slot tag and one item row to copy.
		public FurnitureMenu DecorateMenu(params string[] tags)
		{
			GameObject go = new GameObject("FurnitureMenu");
			// Built inactive and activated once filled, then stepped, like Room.
			go.SetActive(false);
			FurnitureMenu menu = go.AddComponent<FurnitureMenu>();
			menu.itemGrid = Add<UIGrid>("Items", go.transform);
			// A single item row with a collider, under the item grid.
			FurnitureMenuItem item = Add<FurnitureMenuItem>("Item", menu.itemGrid.transform, typeof(BoxCollider));
			item.thumbnail = Add<UISprite>("Thumbnail", item.transform);
			item.title = Add<UILabel>("Title", item.transform);
			item.description = Add<UILabel>("Description", item.transform);
			item.rate = Add<UILabel>("Rate", item.transform);
			item.stock = Add<UILabel>("Stock", item.transform);
			item.rarity = Add<UILabel>("Rarity", item.transform);
			item.themeIcon = Add<UISprite>("ThemeIcon", item.transform);
			item.border = Add<UISprite>("Border", item.transform);
			item.indicator = Add<UISprite>("Indicator", item.transform);
			menu.filterGrid = Add<UIGrid>("Filters", go.transform);
			menu.tabsGrid = Add<UIGrid>("Tabs", go.transform);
			UILabel header = Add<UILabel>("Header", go.transform);
			// Each tag gets a filter tab selected by the message "Open" + tag + "Tab", so the tag
			// bed gives OpenbedTab. All tabs share the one header label, and their selected and
			// deselected sprites are 1x1 textures named tab_on and tab_off.
			foreach (string t in tags)
			{
				FurnitureFilter tab = Add<FurnitureFilter>(t, menu.tabsGrid.transform, typeof(UISprite), typeof(BoxCollider));
				tab.type = "tag";
				tab.value = t;
				tab.title = t;
				tab.selectOnMessage = "Open" + t + "Tab";
				tab.sprite = tab.GetComponent<UISprite>();
				tab.selectedSprite = new Texture2D(1, 1) { name = "tab_on" };
				tab.deselectedSprite = new Texture2D(1, 1) { name = "tab_off" };
				tab.otherGrids = new GameObject[0];
				tab.HeaderLabel = header;
				tab.HeaderIcon = Add<UISprite>("HeaderIcon", tab.transform);
				tab.numberLabel = Add<UILabel>("Number", tab.transform);
				Add<UISprite>("Icon", tab.transform);
			}
			menu.noFurnitureLabel = Add<UILabel>("NoFurniture", go.transform);
			menu.scrollView = Add<UIScrollView>("Scroll", go.transform);
			menu.otherMenuItems = new List<OtherFurnitureMenuItem>();
			go.SetActive(true);
			Engine.Step(0.02f);
			return menu;
		}

		// The main and UI cameras, both looking at the origin, so a tool over the room is on the room.
		public void Cameras()
		{
			// The main camera is tagged MainCamera, which is the camera Camera.main returns. Both
			// cameras get a UICamera, and the second sits on the UI layer.
			Camera main = Add<Camera>("HotelCamera", null);
			main.tag = "MainCamera";
			main.gameObject.AddComponent<UICamera>();
			Camera ui = Add<Camera>("UI Camera", null);
			ui.gameObject.layer = LayerMask.NameToLayer("UI");
			ui.gameObject.AddComponent<UICamera>();
		}

		// A UI layer pushed by Open<layer>.
		public static UIElement Layer(string layer)
		{
			// The window stays inactive until mainLayer and otherLayers are set, so UIElement's
			// Awake sees them. The Paint and Clean tests add their layer before broadcasting
			// Open<layer>.
			GameObject go = new GameObject(layer + "Window");
			go.SetActive(false);
			go.AddComponent<UIPanel>();
			UIElement e = go.AddComponent<UIElement>();
			e.mainLayer = layer;
			e.otherLayers = new List<string>();
			go.SetActive(true);
			return e;
		}

		// The confirm popup as the Hotel UI holds it.
		public static ConfirmWindow Confirm()
		{
			GameObject go = new GameObject("ConfirmWindow");
			go.SetActive(false);
			ConfirmWindow w = go.AddComponent<ConfirmWindow>();
			w.title = Add<UILabel>("Title", go.transform);
			// Each currency label sits under its own row object.
			w.softCurrency = Add<UILabel>("Soft", Obj("SoftRow", go.transform).transform);
			w.thirdCurrency = Add<UILabel>("Third", Obj("ThirdRow", go.transform).transform);
			w.hardCurrency = Add<UILabel>("Hard", Obj("HardRow", go.transform).transform);
			w.desc = Add<ColorizedLabel>("Desc", go.transform, typeof(UILabel));
			w.icon = Add<UISprite>("Icon", go.transform);
			w.currencyGrid = Add<UIGrid>("Currency", go.transform);
			w.timeWidget = Obj("Time", go.transform).transform;
			w.timeLabel = Add<UILabel>("TimeLabel", w.timeWidget);
			w.backgroundAnchor = Add<UIWidget>("Background", go.transform);
			go.SetActive(true);
			return w;
		}

		// PaintingUI with its drag tool under the UI root, and one colour button per key.
		public PaintingUI Paint(params string[] colours)
		{
			GameObject go = new GameObject("PaintingUI");
			go.SetActive(false);
			PaintingUI ui = go.AddComponent<PaintingUI>();
			// The painting UI's three message names; the tests broadcast SetPaintingInfo with the
			// room.
			ui.activateMessage = "SetPaintingInfo";
			ui.startMessage = "StartPainting";
			ui.cancelMessage = "CancelPainting";
			// The brush is a drag-drop tool with a collider, under its own UI Root inside the
			// painting UI.
			ui.dragDropTool = Add<UIDragDropIgnoreRoot>("Brush", Add<UIRoot>("UI Root", go.transform).transform, typeof(BoxCollider));
			ui.paintTip = Add<UISprite>("Tip", go.transform);
			ui.outOfPaint = Add<BoxCollider>("OutOfPaint", go.transform);
			foreach (string c in colours)
			{
				// One colour button per key, all in the PaintColour group. Each has a quantity
				// label, colour sprites and a critic icon object.
				ColourButton b = Add<ColourButton>(c, go.transform, typeof(UISprite), typeof(BoxCollider), typeof(UIButton));
				b.key = c;
				b.group = "PaintColour";
				b.selected = new Texture2D(1, 1) { name = "colour_on" };
				b.deselected = new Texture2D(1, 1) { name = "colour_off" };
				b.paintingUI = ui;
				b.qty = Add<IntPropLabel>("Qty", b.transform, typeof(UILabel));
				b.colourSprite = Add<UISprite>("Colour", b.transform);
				b.colourIcon = Add<UISprite>("ColourIcon", b.transform);
				b.criticIcon = Obj("Critic", b.transform);
			}
			go.SetActive(true);
			Engine.Step(0.02f);
			return ui;
		}

		// CleaningUI with its mop under the UI root.
		public CleaningUI Clean()
		{
			GameObject go = new GameObject("CleaningUI");
			go.SetActive(false);
			CleaningUI ui = go.AddComponent<CleaningUI>();
			// The cleaning UI's message names follow the painting UI's pattern, and the soap label
			// sits under a SoapCounter object.
			ui.activateMessage = "SetCleaningInfo";
			ui.startMessage = "StartCleaning";
			ui.cancelMessage = "CancelCleaning";
			ui.dragDropTool = Add<UIDragDropIgnoreRoot>("Mop", Add<UIRoot>("UI Root", go.transform).transform, typeof(BoxCollider));
			ui.currentSoap = Add<UILabel>("Soap", Obj("SoapCounter", go.transform).transform);
			go.SetActive(true);
			Engine.Step(0.02f);
			return ui;
		}

		// Drags the tool to and fro over the room: one move to reach it, then enough strokes.
		public static void Swipe(RoomSwipingUI ui, int strokes)
		{
			GameObject tool = ui.dragDropTool.gameObject;
			// Any finger still down from before lifts first.
			UICamera.Press(tool, false);
			ui.OnDragStart();
			// Drags alternate +210 and -210 in x, strokes + 1 moves in all. With 2 strokes the
			// drags are +210, -210 and +210, and the first one brings the tool onto the room.
			for (int i = 0; i <= strokes; i++)
				UICamera.Drag(tool, new Vector2(i % 2 == 0 ? 210 : -210, 0));
			// The final release ends the swipe.
			UICamera.Press(tool, false);
		}

		// The kitchen's meal menu with its cook slots, on the shipped happiness data as the boot
		// scene's GameInitialization parses it.
		public MealMenu Kitchen(int cookSlots)
		{
			// The shipped happiness CSVs, groups and then events, are parsed into the asset before
			// the menu gets it.
			HappinessEvent happiness = Resources.Load<HappinessEvent>("Data/HappinessEvent");
			happiness.ParseGroups(happiness.groupCsv.text);
			happiness.ParseEvents(happiness.eventCsv.text);
			GameObject go = new GameObject("MealMenu");
			go.SetActive(false);
			MealMenu menu = go.AddComponent<MealMenu>();
			menu.eventData = happiness;
			menu.tabs = new MealMenu.Tab[0];
			menu.headerIcon = Add<UISprite>("HeaderIcon", go.transform);
			menu.headerLabel = Add<UILabel>("Header", go.transform);
			menu.mealGrid = Add<UIGrid>("Meals", go.transform);
			menu.scrollView = Add<UIScrollView>("Scroll", go.transform);
			menu.dragDropMeal = Add<DragDropMenuItem>("DragMeal", go.transform);
			menu.dragDropMeal.sprite = Add<UISprite>("Sprite", menu.dragDropMeal.transform);
			// The drag-drop meal starts hidden.
			menu.dragDropMeal.gameObject.SetActive(false);
			// Each cook slot saves under CookSlot<i> and has its own RealTimer. Slots join
			// menu.slots in order before the menu is activated, so slots[0] saves as CookSlot0.
			for (int i = 0; i < cookSlots; i++)
			{
				CookSlot slot = Add<CookSlot>("CookSlot" + i, go.transform, typeof(RealTimer));
				slot.saveKey = "CookSlot" + i;
				slot.realTimer = slot.GetComponent<RealTimer>();
				slot.progressBar = Obj("Progress", slot.transform);
				slot.timeLabel = Add<TimeLabel>("Time", slot.transform, typeof(UILabel));
				slot.icon = Add<UISprite>("Icon", slot.transform);
				slot.queuedIndicator = Obj("Queued", slot.transform);
				menu.slots.Add(slot);
			}
			go.SetActive(true);
			Engine.Step(0.02f);
			return menu;
		}

		// The kitchen with its order window: a row per meal category, a batch row to copy and a batch
		// size per rarity, whose values the window reads from the shipped table.
		public static KitchenWindow KitchenOrders()
		{
			GameObject go = new GameObject("KitchenWindow");
			go.SetActive(false);
			// The window is its own Kitchen UI layer, which the tests open with OpenKitchen.
			go.AddComponent<UIPanel>();
			UIElement e = go.AddComponent<UIElement>();
			e.mainLayer = "Kitchen";
			e.otherLayers = new List<string>();
			KitchenWindow w = go.AddComponent<KitchenWindow>();
			w.csv = Resources.Load<TextAsset>("Tables/KitchenWindow");
			// Cost rows for four rarities with only their rarity set, basic first, so makeCosts[0]
			// is the basic batch.
			w.makeCosts = new[] { "basic", "deluxe", "rare", "legendary" }.Select(r => new KitchenWindow.MakeCost { rarity = r }).ToArray();
			w.categories = Obj("Categories", go.transform);
			// One object per meal category, named by its key, with Center/Stock/bg beneath it; the
			// tests look up "lunch" by that name.
			foreach (MealCategoryData c in DatabaseAsset<MealCategoryData>.All)
				Add<UISprite>("bg", Add<UILabel>("Stock", Obj("Center", Obj(c.key, w.categories.transform).transform).transform).transform);
			w.itemGrid = Add<UIGrid>("Batches", go.transform);
			// DetectiveJobsTests.Fill returns the batch row, whose button then gets a collider.
			DetectiveJobsTests.Fill(Add<KitchenMenuItem>("Batch", w.itemGrid.transform)).button.gameObject.AddComponent<BoxCollider>();
			// The window has read its table before the kitchen loads its saved order.
			Service<KitchenRoom>("kitchen", "Kitchen", r =>
			{
				// The window and the kitchen point at each other.
				r.window = w;
				w.kitchen = r;
				r.gridX = r.gridY = 0;
				r.overlayBg = Add<tk2dSprite>("OverlayBg", r.transform);
				r.overlayIcon = Add<tk2dSprite>("OverlayIcon", r.transform);
				r.jimmy = Add<RoomWalker>("Jimmy", r.transform, typeof(RealTimer));
				r.jimmy.moveTimer = r.jimmy.GetComponent<RealTimer>();
				r.jimmy.anim = Add<Spine.Unity.SkeletonAnimation>("Anim", r.jimmy.transform);
				DetectiveJobsTests.Fill(w).upgradeButton.gameObject.AddComponent<BoxCollider>();
				// The window is activated inside this callback, which Service runs while the
				// kitchen's object is still inactive, so the window wakes before the kitchen does.
				go.SetActive(true);
				Engine.Step(0.02f);
			});
			return w;
		}

		// The boot scene's GameInitialization, on the local tables.
		public static void Init()
		{
			GameObject go = new GameObject("GameInitialization");
			// loadType is set while the object is inactive, so GameInitialization wakes with the
			// local tables. The object is kept across level loads.
			go.SetActive(false);
			go.AddComponent<GameInitialization>().loadType = GameInitialization.LoadType.Local;
			UnityEngine.Object.DontDestroyOnLoad(go);
			go.SetActive(true);
		}

		// The gym amenity with its maintenance bar and repair points.
		public AmenityRoom Gym()
		{
			return Service<AmenityRoom>("gym", "Gym", r =>
			{
				// The gym reads the GymInfo table and gets two maintenance tiers, three third
				// tiers and ten repair points.
				r.infoCsv = Resources.Load<TextAsset>("Tables/GymInfo");
				r.maintenanceBar = Add<tk2dUIProgressBar>("MaintenanceBar", r.transform);
				r.maintenanceBar.slicedSpriteBar = Add<tk2dSlicedSprite>("Bar", r.maintenanceBar.transform);
				r.maintenanceTiers = new float[2];
				r.thirdTiers = new int[3];
				r.repairPoints = Enumerable.Range(0, 10).Select(i => Obj("RepairPoint" + i, r.transform)).ToArray();
				r.mess = new[] { Obj("Mess", r.transform) };
				r.doonies = Add<tk2dSprite>("Doonies", r.transform);
			});
		}

		// A service room with its callout, construction parts and saved state under saveKey.
		public static T Service<T>(string roomKey, string saveKey, Action<T> fields = null) where T : BuildableServiceRoom
		{
			// Each call adds another HotelRoot at the scene root, with a Collect Sparkle particle
			// system.
			Add<ParticleSystem>("Collect Sparkle", Obj("HotelRoot", null).transform);
			GameObject go = new GameObject(saveKey);
			// Inactive until the shared parts and the type-specific setup are all set.
			go.SetActive(false);
			go.AddComponent<BoxCollider2D>();
			go.AddComponent<MeshRenderer>();
			go.AddComponent<PlayMakerFSM>();
			Obj("Sprites", go.transform);
			T r = go.AddComponent<T>();
			r.roomKey = roomKey;
			r.saveKey = saveKey;
			// Grid position -1,-1 and a 3-by-1 footprint.
			r.gridX = r.gridY = -1;
			r.width = 3;
			r.height = 1;
			r.resourceCallout = Obj("Callout", go.transform);
			r.overlayText = Add<TextMeshPro>("OverlayText", go.transform);
			r.unopenedRoot = Obj("Unopened", go.transform);
			r.openedRoot = Obj("Opened", go.transform);
			r.lockedRoot = Obj("Locked", go.transform);
			r.lockIcon = Add<Spine.Unity.SkeletonAnimation>("Lock", go.transform);
			r.upgradeIcon = Obj("Upgrade", go.transform);
			r.calloutRenderers = new tk2dBaseSprite[0];
			r.progressBar = Add<tk2dUIProgressBar>("Progress", go.transform);
			r.realTimer = go.AddComponent<RealTimer>();
			r.overlay = Obj("Overlay", go.transform);
			r.dim = Obj("Dim", go.transform);
			r.tarp = Add<tk2dSprite>("Tarp", go.transform);
			r.roof = Obj("Roof", go.transform);
			r.wrapping = Obj("Wrapping", go.transform);
			r.constructionRoot = Obj("Construction", go.transform).transform;
			r.unwrapParticles = Add<ParticleSystem>("Unwrap", r.constructionRoot, typeof(ParticleSystemRenderer));
			r.bowParticles = Add<ParticleSystem>("Bow", r.constructionRoot, typeof(ParticleSystemRenderer));
			r.kevin = Add<Spine.Unity.SkeletonAnimation>("Kevin", r.constructionRoot);
			r.dave = Add<Spine.Unity.SkeletonAnimation>("Dave", r.constructionRoot);
			r.waypoints = new List<Transform>();
			r.hideOnConstruction = new List<GameObject>();
			r.border = Add<tk2dSlicedSprite>("Border", go.transform);
			// The type-specific setup runs after the shared fields and before activation, so it
			// can use or replace them.
			if (fields != null)
				fields(r);
			go.SetActive(true);
			// Tests set the save under saveKey before calling this and read the room's state right
			// after it returns.
			Engine.Step(0.02f);
			return r;
		}

		// The resource window that the housekeeping service button opens.
		public static ResourceWindow Supplies()
		{
			GameObject go = new GameObject("ResourceWindow");
			go.SetActive(false);
			ResourceWindow w = go.AddComponent<ResourceWindow>();
			w.resourceSprite = Add<UISprite>("Resource", go.transform);
			w.quantityLabel = Add<UILabel>("Quantity", go.transform);
			w.grid = Add<UIGrid>("Bundles", go.transform);
			// A single bundle row, with its button, labels and icon.
			ResourceMenuItem row = Add<ResourceMenuItem>("Bundle", w.grid.transform);
			row.costLabel = Add<UILabel>("Cost", row.transform);
			row.timeLabel = Add<UILabel>("Time", row.transform);
			row.titleLabel = Add<UILabel>("Title", row.transform);
			row.descLabel = Add<UILabel>("Desc", row.transform);
			row.unlocksAtLabel = Add<UILabel>("UnlocksAt", row.transform);
			row.button = Add<UIButton>("Button", row.transform, typeof(BoxCollider));
			row.iconSprite = Add<UISprite>("Icon", row.transform);
			row.costsRoot = Obj("Costs", row.transform);
			w.upgradeButton = Add<UIButton>("Upgrade", go.transform, typeof(BoxCollider));
			w.maxLevel = Obj("MaxLevel", go.transform);
			w.upgradeCost = Add<UILabel>("Cost", Obj("CostRow", go.transform).transform);
			w.upgradeTime = Add<UILabel>("Time", go.transform);
			w.upgradeDesc = Add<UILabel>("Desc", go.transform);
			w.levelLabel = Add<UILabel>("Level", go.transform);
			w.headerLabel = Add<UILabel>("Header", go.transform);
			w.footer = Obj("Footer", go.transform);
			w.timePanel = Obj("TimePanel", go.transform);
			w.upgradePanel = Obj("UpgradePanel", go.transform);
			w.progressBar = Add<UISlider>("Progress", go.transform);
			w.timeLabel = Add<UILabel>("TimeLeft", go.transform);
			w.resLabel = Add<UILabel>("ResLabel", go.transform);
			go.SetActive(true);
			return w;
		}

		public static GameObject Obj(string name, Transform parent)
		{
			GameObject go = new GameObject(name);
			// A null parent leaves the object at the scene root.
			go.transform.parent = parent;
			return go;
		}

		public static T Add<T>(string name, Transform parent, params Type[] more) where T : Component
		{
			// The extra components go on before T, so on an active object T finds them as it is
			// added.
			GameObject go = Obj(name, parent);
			foreach (Type t in more)
				go.AddComponent(t);
			return go.AddComponent<T>();
		}
	}

	static RoomData StandardRoom()
	{
		// A test room kind. The cleaning test expects 2 soap and 4 clean XP for each mess level,
		// and painting it needs 3 paint.
		return new RoomData { key = "standard", title = "Standard Room", rateMultiplier = 1, happiness = 5, paintNeeded = 3, cleanXp = 4, soap = 2 };
	}

	static HotelFurniture Piece(HotelRoom room, string key)
	{
		// A copy of the HotelFurniture prefab under the room's Furniture object, given its key and
		// refreshed.
		HotelFurniture f = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("HotelFurniture")).GetComponent<HotelFurniture>();
		f.transform.parent = room.transform.Find("Furniture");
		f.key = key;
		f.Refresh();
		return f;
	}

	// A guest in its room: only what the meal menu reads of it is set.
	static HotelMonster Guest()
	{
		GameObject go = new GameObject("Guest");
		// Inactive while its data is set; only a custom monster key and a breakfast kitchen menu
		// are given.
		go.SetActive(false);
		HotelMonster m = go.AddComponent<HotelMonster>();
		m.data = new MonsterData { key = "guest", custom = true };
		m.kitchenMenu = "breakfast";
		go.SetActive(true);
		return m;
	}

	[Fact]
	public void Furniture_PlacingAFullThemeLowersStockAndMatchesTheRoom()
	{
		Hotel h = Hotel.Start("Rarities", "Themes", "Furniture", "PaintColours");
		HotelRoom room = h.Room(StandardRoom(), "bed", "chair");
		FurnitureMenu menu = h.DecorateMenu("bed", "chair");
		h.Listen("RoomMatched");

		Messenger.Broadcast("OpenDecorate");
		// The first item listed is classicBed.
		Assert.Equal("classicBed", menu.itemGrid.transform.GetChild(0).name);

		Piece(room, "classicBed").SnapToSlot(room.furnitureSlots[0], true);
		// Nothing matches yet with only the bed placed.
		Assert.Empty(h.sent);
		Piece(room, "classicChair").SnapToSlot(room.furnitureSlots[1], true);

		// Placing the chair used its last stock, leaving 0. The match message comes once, and
		// every piece shares a theme.
		Assert.Equal(0, DatabaseAsset<FurnitureData>.Get("classicChair").Quantity);
		Assert.True(room.furnitureSlots[1].isFilled);
		Assert.Equal(new[] { "RoomMatched" }, h.sent);
		Assert.True(room.AllFurnitureSameTheme);
	}

	[Fact]
	public void Paint_AShortfallIsBoughtWithSoftThenTheRoomIsRepainted()
	{
		Hotel h = Hotel.Start("Rarities", "Themes", "Furniture", "PaintColours");
		HotelRoom room = h.Room(StandardRoom(), "bed", "chair");
		// A grey room is to be repainted red, for which the test expects too little stock at
		// first.
		room.paintColour = "grey";
		PaintingUI ui = h.Paint("red");
		Hotel.Layer("Paint");
		ConfirmWindow confirm = Hotel.Confirm();

		Messenger.Broadcast("OpenPaint");
		Messenger.Broadcast<OccupiableRoom>("SetPaintingInfo", room);
		UICamera.Click(GameObject.Find("redButton"));
		// Confirming buys the shortfall. 4 soft leaves 996 of the starting 1000, and the red stock
		// becomes 3, the room's paintNeeded.
		confirm.Confirm();
		Assert.Equal(1000 - 4, h.save.Get<int>("SoftCurrency"));
		Assert.Equal(3, DatabaseAsset<PaintColourData>.Get("red").Quantity);

		// The required strokes use the 3 red, leaving 0.
		Hotel.Swipe(ui, ui.requiredStrokes);

		Assert.Equal("red", room.paintColour);
		Assert.Equal(0, DatabaseAsset<PaintColourData>.Get("red").Quantity);
	}

	[Fact]
	public void Furniture_APieceForAnotherSlotIsThrownAwayAndKeepsItsStock()
	{
		Hotel h = Hotel.Start("Rarities", "Themes", "Furniture", "PaintColours");
		HotelRoom room = h.Room(StandardRoom(), "bed");
		h.DecorateMenu("bed");
		Messenger.Broadcast("OpenDecorate");

		HotelFurniture lamp = Piece(room, "classicLamp");
		lamp.SnapToSlot(room.furnitureSlots[0], true);
		// A step lets the thrown-away piece's destroy take effect. Unity destroys objects at the
		// end of the frame, and a destroyed object then tests false.
		Engine.Step(0.02f);

		Assert.False(lamp);
		Assert.False(room.furnitureSlots[0].isFilled);
		// Its stock of 1 is unchanged.
		Assert.Equal(1, DatabaseAsset<FurnitureData>.Get("classicLamp").Quantity);
	}

	[Fact]
	public void Paint_WithEnoughPaintNoPurchaseIsOffered()
	{
		Hotel h = Hotel.Start("Rarities", "Themes", "Furniture", "PaintColours");
		HotelRoom room = h.Room(StandardRoom(), "bed", "chair");
		// The room is already red and grey is chosen: no confirm opens, the brush collider is on
		// at once, and no soft is spent.
		room.paintColour = "red";
		PaintingUI ui = h.Paint("grey");
		Hotel.Layer("Paint");
		h.Listen("OpenConfirm");

		Messenger.Broadcast("OpenPaint");
		Messenger.Broadcast<OccupiableRoom>("SetPaintingInfo", room);
		UICamera.Click(GameObject.Find("greyButton"));

		Assert.Empty(h.sent);
		Assert.True(ui.dragDropTool.GetComponent<BoxCollider>().enabled);
		Assert.Equal(1000, h.save.Get<int>("SoftCurrency"));
	}

	[Fact]
	public void Housekeeping_CleaningADirtyRoomUsesSoapAndGivesCleanXp()
	{
		Hotel h = Hotel.Start("Rarities", "Themes", "Furniture", "PaintColours", "AmenityResources");
		HotelRoom room = h.Room(StandardRoom(), "bed", "chair");
		// Mess level 2.
		room.SetMess(2);
		CleaningUI ui = h.Clean();
		Hotel.Layer("Clean");
		List<int> xp = new List<int>();
		Messenger.AddListener<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", (t, n, icon, o) => { if (t == FloatToUI.Type.XP) xp.Add(n); });

		Messenger.Broadcast("OpenClean");
		// BeginClean reaches the room before the cleaning UI gets it.
		room.SendMessage("BeginClean");
		Messenger.Broadcast<OccupiableRoom>("SetCleaningInfo", room);
		// Two rounds of the required strokes clear two levels: soap goes to 10 - 2 * 2 = 6, and
		// two XP floaters of 4 each are spawned.
		Hotel.Swipe(ui, ui.requiredStrokes * 2);

		Assert.Equal(0, room.dirtiness);
		Assert.Equal(10 - 2 * 2, DatabaseAsset<AmenityResourceData>.Get("soap").Quantity);
		Assert.Equal(new[] { 4, 4 }, xp);
	}

	[Fact]
	public void Kitchen_ADroppedMealCooksOverItsMinutes()
	{
		Hotel h = Hotel.Start("Rarities", "Themes", "Furniture", "PaintColours", "Meals", "MealCategories");
		// The room gets a guest for the meal menu to read.
		h.Room(StandardRoom(), "bed", "chair").Occupant = Guest();
		MealMenu menu = h.Kitchen(1);
		CookSlot slot = menu.slots[0];
		MealData pancakes = DatabaseAsset<MealData>.Get("pancakes");
		h.Listen("StartedCooking", "FinishedCooking");

		Messenger.Broadcast("DropMeal", pancakes);
		// One minute short of the meal's cooking time, the slot still cooks; the last minute
		// finishes it.
		Messenger.Broadcast("SkipAhead", pancakes.minutes * 60 - 60);
		Engine.Step(0.1f);
		Assert.True(slot.TestState(CookState.COOKING));
		Messenger.Broadcast("SkipAhead", 60);
		Engine.Step(0.1f);

		Assert.True(slot.TestState(CookState.COOKED));
		// The cooked meal's quantity is 1, and both messages came in order.
		Assert.Equal(1, pancakes.Quantity);
		Assert.Equal(new[] { "StartedCooking", "FinishedCooking" }, h.sent);
	}

	// Speeding up a two-hour stew costs one hard currency per started five minutes of the whole time left, and a
	// sped-up meal once served stays served when its cook time later runs out.
	[Fact]
	public void Kitchen_SpeedingUpAMealOfHoursChargesItsWholeTimeLeft()
	{
		Hotel h = Hotel.Start("Rarities", "Themes", "Furniture", "PaintColours", "Meals", "MealCategories");
		h.Room(StandardRoom(), "bed", "chair").Occupant = Guest();
		MealMenu menu = h.Kitchen(1);
		ConfirmWindow confirm = Hotel.Confirm();
		CookSlot slot = menu.slots[0];
		MealData stew = DatabaseAsset<MealData>.Get("stew");
		// One stew in stock so it can be dropped, and 100 hard currency.
		stew.Quantity = 1;
		h.save.Set("HardCurrency", 100);

		Messenger.Broadcast("DropMeal", stew);
		// Clicking the cooking slot offers the speed-up through the confirm window.
		slot.SendMessage("OnClick");
		confirm.Confirm();
		// 119 minutes left at the click cost 119 / 5 + 1 = 23 + 1 = 24 hard currency, leaving 76.
		Assert.Equal(100 - (119 / 5 + 1), h.save.Get<int>("HardCurrency"));
		Assert.True(slot.TestState(CookState.COOKED));

		// The meal is served now; when its cook time later runs out, the slot goes back to EMPTY
		// and its save entry becomes "".
		slot.Served();
		Messenger.Broadcast("SkipAhead", stew.minutes * 60);
		Engine.Step(0.1f);
		Assert.True(slot.TestState(CookState.EMPTY));
		Assert.Equal("", h.save.Get<string>("CookSlot0"));
	}

	// The player orders a first batch of basic lunches from the kitchen window and drops pancakes into the cook slot;
	// after a reload the kitchen still cooks the lunches and the slot the pancakes.
	[Fact]
	public void Kitchen_ABatchOrderAndACookSlotSurviveAReload()
	{
		Hotel h = Hotel.Start("Rarities", "Themes", "Furniture", "PaintColours", "Meals", "MealCategories", "AmenityResources");
		h.Room(StandardRoom(), "bed", "chair").Occupant = Guest();
		h.save.Set("Kitchen", "1,2,y,_,-1,-1,y");
		Hotel.Confirm();
		KitchenWindow window = Hotel.KitchenOrders();
		h.Kitchen(1);
		MealData pancakes = DatabaseAsset<MealData>.Get("pancakes");

		Messenger.Broadcast("OpenKitchen");
		// The window shows 500 as the kitchen's upgrade cost.
		Assert.Equal("500", window.upgradeCost.text);
		window.SelectCategory(window.categories.transform.Find("lunch").gameObject);
		// The first basic lunch batch costs 50 soft.
		window.SelectMake(window.makeCosts[0]);
		Messenger.Broadcast("DropMeal", pancakes);
		Assert.Equal(1000 - 50, h.save.Get<int>("SoftCurrency"));
		// One minute passes before the reload.
		Messenger.Broadcast("SkipAhead", 60);

		// The guest room is not built again. The kitchen window and meal menu are, after the
		// notification listener is added, so the kitchen's scheduling is caught.
		h.Reload();
		List<float> due = new List<float>();
		// The listener answers 0 and records each notification's delay in seconds.
		Messenger.AddListener<int, string, float, bool>("ScheduleLocalNotification", (text, s, always) => { due.Add(s); return 0; });
		KitchenRoom kitchen = Hotel.KitchenOrders().kitchen;
		MealMenu menu = h.Kitchen(1);

		Assert.True(kitchen.IsBuildingResource());
		Assert.Equal("lunch", kitchen.category.key);
		// A basic lunch batch makes 3.
		Assert.Equal(3, kitchen.currentMake.amount);
		// The lunches' ready notification counts the minute they cooked before the reload.
		Assert.InRange(Assert.Single(due), kitchen.currentMake.time - 62f, kitchen.currentMake.time - 60f);
		Assert.True(menu.slots[0].TestState(CookState.COOKING));
		// After the reload the slot cooks the same pancakes.
		Assert.Same(pancakes, menu.slots[0].meal);
	}

	// The day's free arcade play was used earlier today: the arcade's button shows no free play, and playing again
	// from the arcade window asks for the play's hard cost before the board starts as a paid play.
	[Fact]
	public void Arcade_ASecondPlayOnOneDayIsPaid()
	{
		Hotel h = Hotel.Start("Rarities", "AmenityResources");
		Hotel.Init();
		// The arcade is saved as built, and PlinkoLastPlayed is now, so today's free play is
		// already used.
		h.save.Set("Arcade", "1,2,y,_,-1");
		h.save.Set("PlinkoLastPlayed", DateTimeOffset.Now.ToString());
		ArcadeRoom room = Hotel.Service<ArcadeRoom>("arcade", "Arcade");
		ConfirmWindow confirm = Hotel.Confirm();
		// A service button on the UI layer, with its icon and notification.
		ServiceButton button = Hotel.Add<ServiceButton>("ServiceButton", null, typeof(BoxCollider));
		button.gameObject.layer = LayerMask.NameToLayer("UI");
		button.buttonIcon = Hotel.Add<UISprite>("Icon", button.transform);
		button.notification = Hotel.Obj("Notification", button.transform);
		button.notificationLabel = Hotel.Add<UILabel>("Label", button.notification.transform);
		GameObject go = Hotel.Obj("ArcadeWindow", null);
		go.SetActive(false);
		ArcadeWindow window = DetectiveJobsTests.Fill(go.AddComponent<ArcadeWindow>());
		window.boardsOfTheDay = Resources.Load<TextAsset>("Tables/BoardsOfTheDay");
		window.playAd.AddComponent<BoxCollider>();
		window.playAd.AddComponent<UIButton>();
		go.SetActive(true);
		Engine.Step(0.02f);
		// From here the clicks happen in the UIEnabled state.
		Messenger.AddListener<HotelState>("GetCurrentState", () => HotelState.UIEnabled);
		int opened = 0;
		Messenger.AddListener("OpenArcade", () => { opened++; });

		// Clicking the arcade shows no free-play notification on the button; clicking the button
		// then sends OpenArcade once.
		UICamera.Click(room.gameObject);
		Assert.False(button.notification.activeSelf);
		UICamera.Click(button.gameObject);
		Assert.Equal(1, opened);
		// Choosing a board asks for the paid play's cost: 5 of the 20 hard currency the save
		// starts with.
		window.SelectBoard(null);
		confirm.Confirm();

		Assert.Equal(20 - 5, h.save.Get<int>("HardCurrency"));
		Assert.False(Plinko.Manager.IsFreePlay);
	}

	[Fact]
	public void Housekeeping_TooLittleSoapIsBoughtWithHardCurrency()
	{
		Hotel h = Hotel.Start("Rarities", "Themes", "Furniture", "PaintColours", "AmenityResources");
		RoomData data = StandardRoom();
		// 3 soap per mess level, with the room at the highest level.
		data.soap = 3;
		HotelRoom room = h.Room(data, "bed", "chair");
		room.SetMess(OccupiableRoom.MAX_DIRTINESS);
		CleaningUI ui = h.Clean();
		Hotel.Layer("Clean");
		ConfirmWindow confirm = Hotel.Confirm();

		Messenger.Broadcast("OpenClean");
		Messenger.Broadcast<OccupiableRoom>("SetCleaningInfo", room);
		// The mop stays off until the shortfall is bought.
		Assert.False(ui.dragDropTool.GetComponent<BoxCollider>().enabled);
		confirm.Confirm();

		// The purchase brings soap to 3 * MAX_DIRTINESS, exactly what the cleaning needs, for 1 of
		// the 20 hard currency.
		Assert.Equal(3 * OccupiableRoom.MAX_DIRTINESS, DatabaseAsset<AmenityResourceData>.Get("soap").Quantity);
		Assert.Equal(20 - 1, h.save.Get<int>("HardCurrency"));
	}

	[Fact]
	public void Kitchen_AnOutOfStockMealIsRefilledWithSoftCurrency()
	{
		Hotel h = Hotel.Start("Rarities", "Themes", "Furniture", "PaintColours", "Meals", "MealCategories");
		h.Room(StandardRoom(), "bed", "chair").Occupant = Guest();
		MealMenu menu = h.Kitchen(1);
		ConfirmWindow confirm = Hotel.Confirm();
		MealData omelette = DatabaseAsset<MealData>.Get("omelette");

		// The omelette is out of stock, so the drop opens the refill confirm. The slot stays
		// empty, and the stock becomes refillQuantity for refillCost soft.
		Messenger.Broadcast("DropMeal", omelette);
		confirm.Confirm();

		Assert.True(menu.slots[0].TestState(CookState.EMPTY));
		Assert.Equal(omelette.refillQuantity, omelette.Quantity);
		Assert.Equal(1000 - omelette.refillCost, h.save.Get<int>("SoftCurrency"));
	}

	[Fact]
	public void Amenity_AGuestWearsItDownARepairRestoresItAndAnUpgradeRaisesItsLevel()
	{
		Hotel h = Hotel.Start("Rarities", "AmenityResources");
		Hotel.Init();
		Hotel.Confirm();
		// The gym is saved with 100 in the fifth field and the current time; the worn-out test
		// saves 0 there instead.
		h.save.Set("Gym", "1,2,n,_,100," + DateTimeOffset.Now + ",y,0");
		AmenityRoom gym = h.Gym();

		Assert.True(Messenger.Request<bool>("CanEnterGym"));
		Messenger.Broadcast("MonsterEnterGym", Guest());
		// One guest over drainTime lowers maintenance from 1 to 0.9.
		Messenger.Broadcast("SkipAhead", gym.drainTime);
		Engine.Step(0.1f);
		Assert.Equal(0.9f, Messenger.Request<float>("GetGymMaintenance"));

		Messenger.Broadcast("OpenRepair", "gym");
		// Repairing the first shown point restores maintenance to 1 for 20 soft.
		gym.RepairPoint(gym.repairPoints.First(p => p.activeSelf));
		Assert.Equal(1f, gym.MaintenancePercent);
		Assert.Equal(1000 - 20, h.save.Get<int>("SoftCurrency"));

		// The upgrade saves "1,1,y,". After its time, the test expects the doonies to show; the
		// first click hides them and the second brings level 2.
		gym.Upgrade();
		Assert.StartsWith("1,1,y,", h.save.Get<string>("Gym"));
		Messenger.Broadcast("SkipAhead", gym.NextLevelInfo.time);
		Engine.Step(0.1f);
		// From here the clicks happen in the UIEnabled state.
		Messenger.AddListener<HotelState>("GetCurrentState", () => HotelState.UIEnabled);
		Assert.True(gym.doonies.gameObject.activeSelf);
		UICamera.Click(gym.gameObject);
		Assert.False(gym.doonies.gameObject.activeSelf);
		UICamera.Click(gym.gameObject);
		GameSession.Step(1f);

		Assert.Equal(2, gym.Level);
		Assert.StartsWith("2,2,n,", h.save.Get<string>("Gym"));
	}

	[Fact]
	public void Amenity_AWornOutAmenityTurnsGuestsAway()
	{
		Hotel h = Hotel.Start("Rarities", "AmenityResources");
		Hotel.Init();
		h.save.Set("Gym", "1,2,n,_,0," + DateTimeOffset.Now + ",y,0");
		h.Gym();

		// With that field at 0, the gym turns guests away.
		Assert.False(Messenger.Request<bool>("CanEnterGym"));
	}

	[Fact]
	public void Housekeeping_SoapOrderedFromTheResourceWindowIsCollectedWhenReady()
	{
		Hotel h = Hotel.Start("Rarities", "AmenityResources");
		// Level 3, and a built, open housekeeping room.
		h.save.Set("Level", 3);
		h.save.Set("HouseKeeping", "1,2,y,_,-1");
		HouseKeepingRoom room = Hotel.Service<HouseKeepingRoom>("houseKeeping", "HouseKeeping");
		ResourceWindow window = Hotel.Supplies();
		Hotel.Confirm();
		AmenityResourceData soap = DatabaseAsset<AmenityResourceData>.Get("soap");

		Messenger.Broadcast("SetResourceWindow", (BuildableServiceRoom)room);
		// The first soap bundle costs 50 soft and is ready after its bundle seconds.
		window.SelectSoap(soap.bundles[0]);
		Assert.Equal(1000 - 50, h.save.Get<int>("SoftCurrency"));
		Messenger.Broadcast("SkipAhead", soap.bundles[0].seconds);
		Engine.Step(0.1f);
		Messenger.AddListener<HotelState>("GetCurrentState", () => HotelState.UIEnabled);
		UICamera.Click(room.gameObject);

		// The soap stock of 10 gains 10 when the order is collected, and the room stops building.
		Assert.Equal(10 + 10, soap.Quantity);
		Assert.False(room.IsBuildingResource());
	}

	// After a restart partway through a soap order, its ready notification is due when the order is.
	[Fact]
	public void Housekeeping_ASoapOrderRestartedHalfwayIsNotifiedWhenItIsReady()
	{
		Hotel h = Hotel.Start("Rarities", "AmenityResources");
		int seconds = DatabaseAsset<AmenityResourceData>.Get("soap").bundles[0].seconds;
		// Saved as started half the bundle's seconds ago; for a 600-second bundle that is 300
		// seconds.
		h.save.Set("HouseKeeping", "1,4,y," + DateTimeOffset.Now.AddSeconds(-seconds / 2) + ",0");
		List<float> due = new List<float>();
		// Recorded before the room is built, because the room schedules while it loads its save.
		Messenger.AddListener<int, string, float, bool>("ScheduleLocalNotification", (text, s, always) => { due.Add(s); return 0; });

		HouseKeepingRoom room = Hotel.Service<HouseKeepingRoom>("houseKeeping", "HouseKeeping");

		Assert.True(room.IsBuildingResource());
		// The saved start is in whole seconds.
		Assert.InRange(Assert.Single(due), seconds / 2f - 2f, seconds / 2f);
	}

	// Set to charge gems, the upgrade's confirm takes gems and no coins.
	[Fact]
	public void Housekeeping_AnUpgradeOnAGemWindowIsPaidInGems()
	{
		Hotel h = Hotel.Start("Rarities", "AmenityResources");
		h.save.Set("Level", 3);
		h.save.Set("HardCurrency", 500);
		h.save.Set("HouseKeeping", "1,2,y,_,-1");
		HouseKeepingRoom room = Hotel.Service<HouseKeepingRoom>("houseKeeping", "HouseKeeping");
		ResourceWindow window = Hotel.Supplies();
		// This window charges hard currency.
		window.usesHardCurrency = true;
		ConfirmWindow confirm = Hotel.Confirm();

		Messenger.Broadcast("SetResourceWindow", (BuildableServiceRoom)room);
		window.TryUpgrade();
		confirm.Confirm();

		Assert.Equal(1000, h.save.Get<int>("SoftCurrency"));
		// The upgrade takes 200 gems and leaves soft at 1000.
		Assert.Equal(500 - 200, h.save.Get<int>("HardCurrency"));
	}

	[Fact]
	public void Housekeeping_AnUpgradeRaisesItsLevelUnderTheHouseKeepingLevelKey()
	{
		Hotel h = Hotel.Start("Rarities", "AmenityResources");
		h.save.Set("Level", 3);
		h.save.Set("HouseKeeping", "1,2,y,_,-1");
		HouseKeepingRoom room = Hotel.Service<HouseKeepingRoom>("houseKeeping", "HouseKeeping");
		ResourceWindow window = Hotel.Supplies();
		ConfirmWindow confirm = Hotel.Confirm();

		Messenger.Broadcast("SetResourceWindow", (BuildableServiceRoom)room);
		window.TryUpgrade();
		confirm.Confirm();
		// The soft-currency upgrade costs 200; after 120 seconds, a click on the room collects it.
		Assert.Equal(1000 - 200, h.save.Get<int>("SoftCurrency"));
		Messenger.Broadcast("SkipAhead", 120);
		Engine.Step(0.1f);
		Messenger.AddListener<HotelState>("GetCurrentState", () => HotelState.UIEnabled);
		UICamera.Click(room.gameObject);
		GameSession.Step(1f);

		Assert.Equal(2, room.Level);
		// The new level 2 is saved under HouseKeepingLevel.
		Assert.Equal(2, h.save.Get<int>("HouseKeepingLevel"));
	}
}
