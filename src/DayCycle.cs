/*
 * Drives a 24-hour lighting cycle from the device clock. Start sets the phase boundaries in
 * seconds of the day and seeds the current time from local time. Update advances that time by real
 * time, wraps it at midnight and steps a four-phase state machine. Each phase change broadcasts a
 * Start event, and the directional light is tinted during sunrise and sunset. The phase is static,
 * begins at SUNRISE, and State reports it to any caller.
 */
using UnityEngine;
using System;
using System.Text;

public class DayCycle : MonoBehaviour {
	public enum TimeOfDay {
		SUNRISE,
		MIDDAY,
		SUNSET,
		NIGHT
	}

	public Light sun; // The directional light

	public float dayNightPercent = .4f; // Percentage of the cycle that it is nightime
	public float sunChangePercent = .1f; // Percentage of the cycle that it is sunrise/sunset

	/// <summary>
	/// With 1440 minutes, Start sets cycleSec to 86400 seconds.
	/// </summary>
	int minPerDay = 1440;
	int cycleSec;
	float middayEnd;
	float sunriseEnd;
	float sunsetEnd;
	float nightEnd;
	float currentTime;
	StringBuilder sb;

	Color middayColor;
	Color nightColor;
	Color sunriseColor;
	Color sunsetColor;
	/// <summary>
	/// Shared by all instances; its default value is SUNRISE.
	/// </summary>
	static TimeOfDay state;

	public float ClockTime {
		// Hours into the cycle: a currentTime of 43200 out of 86400 gives 12.
		get { return 24f * currentTime / cycleSec; }
	}

	public static string MealTime {
		get {
			// Reads device local time directly, not the cycle clock: hours up to 10 give
			// breakfast, 11 to 15 lunch, 16 to 20 dinner, and 21 or later dessert.
			DateTimeOffset now = DateTimeOffset.Now;
			int hours = now.TimeOfDay.Hours;
			if (hours < 11) {
				return "breakfast";
			} else if (hours < 16) {
				return "lunch";
			} else if (hours < 21) {
				return "dinner";
			} else {
				return "dessert";
			}
		}
	}

	public string FormattedClockTime {
		get {
			string T;
			// Example: a ClockTime of 13.5 gives m = 30 and s = 0. h drops to 1.5 with PM, secs
			// gets a leading zero, and the text is 1:30:00 PM. Hour 0 shows as 12 AM.
			float h = ClockTime;
			float m = (h - (int)h)*60;
			float s = (m - (int)m)*60;
			string mins = string.Empty;
			string secs = string.Empty;
			if(h >= 12) {
				h -= 12;
				T = "PM";
			} else {
				T = "AM";
			}
			if((int)h == 0) {
				h = 12;
			}
			if(m < 10) {
				mins = "0";
			}
			if(s < 10) {
				secs = "0";
			}
			// Reuses the one StringBuilder created in Start, so Start must run before this
			// property is read.
			sb.Length = 0;
			sb.AppendFormat ("{0}:{1}{2}:{3}{4} {5}", (int)h, mins, (int)m, secs, (int)s, T);
			return sb.ToString();
		}
	}

	public static TimeOfDay State {
		get {
			return state;
		}
	}

	void Start () {
		sb = new StringBuilder ();
		middayColor = new Color32(255,255,255,255);
		nightColor = new Color32(49,104,142,255);
		sunriseColor = new Color32(158,156,97,255);
		sunsetColor = new Color32(142,109,49,255);
		
		cycleSec = minPerDay * 60;
		sunriseEnd = cycleSec * .35416666f;
		// The phases follow each other in turn. Midday and night each last dayNightPercent of the
		// cycle and sunset lasts sunChangePercent; with the defaults, midday spans 34560 seconds
		// and sunset 8640.
		middayEnd = sunriseEnd + cycleSec * dayNightPercent;
		sunsetEnd = middayEnd +  cycleSec * sunChangePercent;
		nightEnd = sunsetEnd + cycleSec * dayNightPercent;
		// Night can end past midnight, so its end is wrapped into the next day to compare with the
		// wrapped currentTime.
		if (nightEnd > cycleSec) {
			nightEnd -= cycleSec;
		}
		DateTimeOffset now = DateTimeOffset.Now;
		currentTime = (float)now.TimeOfDay.TotalSeconds;
		DisableLogging.Logger.Log(FormattedClockTime);
	}

	void Update () {
		currentTime += RealTime.deltaTime;
			currentTime %= cycleSec; // Causes a wrap when transitioning to a new day
		switch (state) {
		case TimeOfDay.SUNRISE:
			if (currentTime >= sunriseEnd) {
				state = TimeOfDay.MIDDAY;
				DisableLogging.Logger.Log ("Midday " + FormattedClockTime);
				Messenger.Broadcast ("StartMidday");
				sun.color = middayColor;
			} else {
				// t runs from 0 at the end of night. The first half lerps from the night colour to
				// the sunrise colour and the second half from sunrise to midday, each scaled by 2
				// to cover the full blend.
				float t = (currentTime - nightEnd) / (cycleSec * sunChangePercent);
				if(t <= .5f) {
					sun.color = Color.Lerp(nightColor, sunriseColor, t*2);	
				} else {
					t -= .5f;
					sun.color = Color.Lerp(sunriseColor, middayColor, t*2);
				}
			}
			break;
		case TimeOfDay.NIGHT:
			// The upper bound keeps the check correct when nightEnd wrapped past midnight:
			// late-evening times at or after sunsetEnd stay NIGHT.
			if (currentTime >= nightEnd && currentTime < sunsetEnd) {
				state = TimeOfDay.SUNRISE;
				DisableLogging.Logger.Log ("Sunrise " + FormattedClockTime);
				Messenger.Broadcast ("StartSunrise");
			}
			break;
		case TimeOfDay.SUNSET:
			if (currentTime >= sunsetEnd) {
				state = TimeOfDay.NIGHT;
				DisableLogging.Logger.Log ("Night " + FormattedClockTime);
				Messenger.Broadcast ("StartNight");
				sun.color = nightColor;
			} else {
				float t = (currentTime - middayEnd) / (cycleSec * sunChangePercent);
				if(t <= .5f) {
					sun.color = Color.Lerp(middayColor, sunsetColor, t*2);
				} else {
					t -= .5f;
					sun.color = Color.Lerp(sunsetColor, nightColor, t*2);
				}
			}
			break;
		case TimeOfDay.MIDDAY:
			if(currentTime >= middayEnd) {
				state = TimeOfDay.SUNSET;
				DisableLogging.Logger.Log ("Sunset " + FormattedClockTime);
				Messenger.Broadcast ("StartSunset");
			}
			break;
		}
	}
}
