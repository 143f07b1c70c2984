/*
 * Sends a hotel monster on a trip. Open sets up the window for the monster and shows which of the
 * four TravelMonster slots are free, in use or locked. PopulateButtons builds vehicle cards sorted
 * by cost and selects the cheapest. Accept finds the first free slot and requests a purchase of
 * the chosen vehicle. The purchase callback StartTour writes a comma-separated tour record into
 * that slot with random destinations that home and other tours do not already use, saves, and
 * removes the monster from the hotel. travelMonster carries the slot from Accept to StartTour.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class TravelWindow : MonoBehaviour
{
    public SlideUI slide;
    public SkeletonAnimation monsterAnim;
    public UIGrid vehicleGrid;
    public UIScrollView scrollView;
    public GameObject[] slots;
    public SkeletonDataAsset daphneSkeleton;

    private HotelMonster currentMonster;
    private VehicleData vehicle;
    private MissionData mission;
    private int travelMonster;
    private List<VehicleCard> cards;
    private bool firstTravel;

    void Start()
    {
        Messenger.AddListener<HotelMonster>("OpenTravelWindow", Open);
        Messenger.AddListener<VehicleData>("VehicleSelected", SetVehicle);
        Messenger.AddListener("UnlockTravel", UnlockTravel);

        Messenger.AddListener<int>("Set_Level", PopulateButtons);

        cards = new List<VehicleCard>();

        PopulateButtons(Messenger.Request<int>("Get_Level"));
    }

    private void Open(HotelMonster monster)
    {
        slide.OnOpen();
        currentMonster = monster;
        mission = monster.mission;

        monsterAnim.skeletonDataAsset = monster.data.skeleton;
        monsterAnim.Reset();
        monsterAnim.AnimationName = monster.anim.AnimationName;

        DialogueCharacter.Options daphneDialogue = new DialogueCharacter.Options 
        {
            character = "daphne",
            messages = null,
            allowOverUI = true,
            skeletonData = daphneSkeleton
        }
        ;

        Messenger.Broadcast("DisableDrag");

        //Load slots
        for (int i = 0; i < 4; i++)
        {
            // Slot strings: empty means free, "locked" hides the slot, and anything else is a tour
            // in progress shown with its icon.
            string tourString = Messenger.Request<string, string>("GetString", string.Format("TravelMonster{0}", i));

            if (string.IsNullOrEmpty(tourString))
            {
                slots[i].SetActive(true);
                slots[i].transform.FindChild("icon").gameObject.SetActive(false);
            }
            else if (tourString == "locked")
            {
                slots[i].SetActive(false);
            }
            else
            {
                slots[i].SetActive(true);
                slots[i].transform.FindChild("icon").gameObject.SetActive(true);
            }
        }

        Messenger.Broadcast("DisableDrag");
    }

    public void Accept()
    {
        // -1 marks that no free slot was found.
        travelMonster = -1;

        for (int i = 0; i < 4; i++)
        {
           string tourString = Messenger.Request<string, string>("GetString", string.Format("TravelMonster{0}", i));

           if (string.IsNullOrEmpty(tourString))
           {
               travelMonster = i;
               break;
           }
        }

        if (travelMonster > -1)
        {
            // StartTour is handed over as the callback together with the vehicle's soft-currency
            // cost.
            Messenger.Broadcast<ConfirmInfo>("MakePurchase", new ConfirmInfo 
                {
                    soft = vehicle.cost,
                    callback = StartTour
                });

            if (firstTravel)
                Messenger.Broadcast("FirstTravel");
        }
        else
            Messenger.Broadcast("AlertPopup", "No Slots", "All your travel slots are filled. Wait until a monster returns home to send out more.", "Globe_icon");
    }

    private void StartTour()
    {
        // Record fields: 0 monster key, 1 home, 3 IDLE, 6 "0", 8 vehicle key, 9 destination limit,
        // 10 destinations, 12 suitcase capacity; fields 2, 4, 5, 7 and 11 are empty.
        StringBuilder sb = new StringBuilder();
        sb.AppendFormat("{0},", currentMonster.data.key);
        string home = Messenger.Request<string, string>("GetString", "Home");
        sb.AppendFormat("{0},,", home);
        sb.AppendFormat("IDLE,,,0,,", new object[0]);
        sb.AppendFormat("{0},", vehicle.key);
        sb.AppendFormat("{0},", vehicle.maxDestinations);
       
        //Check other monsters are not going to the same place
        List<string> invalidCountries = new List<string>();
        invalidCountries.Add(home);
        for (int i = 0; i < 4; i++)
        {
            if (i == travelMonster)
                continue;
    
            string tourString = Messenger.Request<string, string>("GetString", string.Format("TravelMonster{0}", i));
            string[] split = tourString.Split(',');
            // Empty or locked slots split into a single field and are skipped.
            if (split.Length > 1)
            {
                // Field 10 of another tour holds one character per destination, matching the
                // layout written below.
                int idEnd = int.Parse(split[9]);
                foreach (char c in split[10])
                {
                    // Each destination character's code is the location index it is looked up by;
                    // those locations join home in the exclusion list.
                    int ch = c;
                    invalidCountries.Add(DatabaseAsset<LocationData>.Get(ch).key);
                }
            }
        }

        var locations = DatabaseAsset<LocationData>.Where(c => !invalidCountries.Contains(c.key)).ToList();
        Utils.Shuffle(locations);

        //Choose random locations available
        for (int i = 0; i < vehicle.maxDestinations && i < locations.Count; i++)
        {
            sb.AppendFormat("{0}", (char) locations[i].index);
        }

        //Empty suitcase location, suitcase capacity
        sb.AppendFormat(",,{0}", vehicle.suitcaseCapacity);
        
        Messenger.Broadcast<string, string>("SetString", string.Format("TravelMonster{0}", travelMonster), sb.ToString());
		Messenger.Broadcast("SaveData");
        Messenger.Broadcast("RemoveFromQueue");
        Messenger.Broadcast("PopUI");
        // The monster leaves the hotel only after its tour record is stored and saved.
        currentMonster.transform.parent = null;
        currentMonster.SetState(new HotelMonsterState.Idle());
        currentMonster.Recycle();

        Messenger.Broadcast("SaveQueue");

        Messenger.Broadcast("TravelNotification");

		OnClose();
	}
	
    public void SetVehicle(VehicleData data)
    {
        vehicle = data;

        foreach (VehicleCard card in cards)
        {
            if (card.Vehicle == data)
                card.ShowBorder();
            else
                card.HideBorder();
        }
    }

    public void OnClose()
    {
        Messenger.Broadcast("EnableDrag");
    }

    private void PopulateButtons(int level)
    {
        // The detective vehicle is left out, and cost ordering makes the first card the cheapest.
        var vehicles = DatabaseAsset<VehicleData>.Where(v => v.key != "detective").OrderBy(d => d.cost);

        Utils.PopulateGrid<VehicleData>(vehicles, vehicleGrid, (data, t) =>
            {
                VehicleCard card = t.GetComponent<VehicleCard>();
                card.Set(data);
                cards.Add(card);

                UIDragScrollView dsv = t.GetComponent<UIDragScrollView>();
                dsv.scrollView = scrollView;
            });

        if (vehicles.Any())
            SetVehicle(vehicles.FirstOrDefault());
    }
        
    void UnlockTravel()
    {
        // After this, every Accept that finds a free slot also broadcasts FirstTravel.
        firstTravel = true;
    }

    void OnDestroy()
    {
        // Only Set_Level is unsubscribed here.
        Messenger.RemoveListener<int>("Set_Level", PopulateButtons);
    }
}
