/*
 * Splits happiness awards into food, amenity and clean totals, kept here and mirrored to stored
 * values through Set_ broadcasts, and keeps the shared total within the bar's next level. Anything
 * the bar cannot take is held in hOverflow until ResetHappiness clears the totals and applies it
 * again. Each instance subscribes to AddHappiness, ResetHappiness and GetHappinessStat when
 * constructed.
 */
using UnityEngine;
using DisableLogging;

/// <summary>
/// Handles rules for happiness awards to the bar.
/// </summary>
public class HappinessManager 
{
	private class HappinessOverflow
	{
		public int amount;
		public HappinessType type;
	}

	private int food;
    private int amenity;
    private int clean;

	private int overflow;
	/// <summary>
	/// Held-over amount; it keeps the type of the first award that overflowed, and later overflow
	/// is added to it whatever its type.
	/// </summary>
	private HappinessOverflow hOverflow;

    BarFill fill;

	public HappinessManager()
	{
		food    = Messenger.Request<int>("Get_Happiness_Food");
        amenity = Messenger.Request<int>("Get_Happiness_Amenity");
        clean   = Messenger.Request<int>("Get_Happiness_Clean");
		Messenger.AddListener<HappinessType, int>("AddHappiness", ModHappiness);
		Messenger.AddListener("ResetHappiness", ResetHappiness);
		Messenger.AddListener<int, HappinessType>("GetHappinessStat", GetHappinessStat);

        fill = Messenger.Request<BarFill>("GetBarFill");
	}

	/// <summary>
	/// Resets happiness back to zero, fixes overflow data
	/// </summary>
	public void ResetHappiness()
	{
		Messenger.Broadcast<int>("Set_Happiness", 0);
		Messenger.Broadcast<int>("Set_Happiness_Food", 0);
		Messenger.Broadcast<int>("Set_Happiness_Amenity", 0);
		Messenger.Broadcast<int>("Set_Happiness_Clean", 0);

		food = 0;
		amenity = 0;
		clean = 0;

		if (hOverflow != null)
		{
            // Applied after the totals are zeroed, so the held amount starts the new bar under its
            // recorded type.
            ModHappiness(hOverflow.type, hOverflow.amount);
        }

		hOverflow = null;
	}

    public int GetHappinessStat(HappinessType type)
    {
        // -1 marks a type the switch does not cover and leads to the logged error.
        int val = -1;
        switch (type)
        {
            case HappinessType.RoomService: val = food; break;
            case HappinessType.Amenity: val = amenity; break;
            case HappinessType.Clean: val = clean; break;
            case HappinessType.Total: val = food + amenity + clean; break;
        }

        if(val == -1)
        {
            DisableLogging.Logger.LogError("The value for the type of Happiness stat specified could not be found.");
        }

        return val;
    }

    public void ModHappiness(HappinessType type, int amount)
    {
        int happiness = Messenger.Request<int>("Get_Happiness");

        // What the bar cannot take (all of it while a full bar waits for its gift) is held over
        // and re-applied by ResetHappiness once the gift is tapped.
        overflow = Messenger.Request<int>("Get_HappinessOverflow") != 0 ? amount : Mathf.Max(0, happiness + amount - fill.GetNextLevel());
        // With happiness 90, an award of 20 and a next level of 100, overflow is 10, so 10 is
        // applied and 10 held over.
        if (overflow > 0)
        {
            if (hOverflow == null)
            {
                hOverflow = new HappinessOverflow() { type = type };
            }
            hOverflow.amount += overflow;
            amount -= overflow;
        }

        switch (type)
        {
            case HappinessType.RoomService: food += amount; Messenger.Broadcast<int>("Set_Happiness_Food", food); break;
            case HappinessType.Amenity: amenity += amount; Messenger.Broadcast<int>("Set_Happiness_Amenity", amenity); break;
            case HappinessType.Clean: clean += amount; Messenger.Broadcast<int>("Set_Happiness_Clean", clean); break;
        }

        // The overall total grows by the amount after the overflow was taken out.
        Messenger.Broadcast<int>("Set_Happiness", happiness + amount);
    }
}
