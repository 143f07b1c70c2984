/*
 * Holds a hunger value with its minutes left, and snapshots a monster's RealTimer start and
 * duration so the time left can be read later from the system clock.
 */
using UnityEngine;

public class HungerState {
	public int value;
	public int remainingMinutes;
}

public class TimerInfo {
	public string name;
	public System.DateTimeOffset start;
	public System.TimeSpan duration;
	public int notificationKey;

	public HotelMonster monster;

	public TimerInfo( HotelMonster _monster ) {
		monster = _monster;
		name = _monster.data.name;
		var timer = _monster.GetComponent<RealTimer>();
		start = timer.startTime;
		duration = timer.Duration;
		notificationKey = -1;
	}

	public float RemainingSeconds {
		get {
			var now = System.DateTimeOffset.Now;
			var elapsed = now - start;
			// Goes negative once the duration has passed, so a 10-minute timer started 12 minutes
			// ago yields -120 seconds.
			var remaining = duration - elapsed;
			return (float) remaining.TotalSeconds;
		}
	}
}
