/*
 * Regenerates gumption at one point per period of minutes, kept in the save as Gumption,
 * GumptionMax and GumptionTime. Awake credits the points earned while away, counted from the saved
 * timestamp, then runs the RealTimer for what is left of the current period. OnTimeUp adds a point
 * through Mod_Gumption and restarts. OnGumption follows every Set_Gumption change, showing the bar
 * and restarting the period below max and hiding it when full.
 */
using UnityEngine;

public class GumptionRecharger : MonoBehaviour
{
    public GameObject progressBar;
    public RealTimer realTimer;
    public TimeLabel timeLabel;
    public int minutes;

    void Awake() {
        int current = MonoSingleton<SaveManager>.Instance.Get<int>("Gumption");
        int max = MonoSingleton<SaveManager>.Instance.Get<int>("GumptionMax");

        string timeStr = MonoSingleton<SaveManager>.Instance.Get<string>("GumptionTime");

        // With no timestamp or a full meter, a fresh full period starts.
        if (string.IsNullOrEmpty (timeStr) || current == max) {
            realTimer.Initialize(System.TimeSpan.FromMinutes(minutes), OnTimeUp, null, true);
            OnGumption(current);
        }
        else {
            System.DateTimeOffset time = System.DateTimeOffset.Parse(timeStr);

            System.TimeSpan timeGone = System.DateTimeOffset.Now - time;

            // Holds the period in seconds: minutes = 10 gives 600.
            float totalMinutes = minutes*60;
            // Whole periods elapsed, truncated: 1500 s / 600 gives 2 points.
            int newPoints = (int) (timeGone.TotalSeconds/totalMinutes);

            if (newPoints > 0) {
                // Points earned while away never raise the meter above max.
                current = Mathf.Min(max, current + newPoints);
                MonoSingleton<SaveManager>.Instance.Set<int>("Gumption", current);
            }

            // The remainder of the elapsed seconds is the time already passed within the period,
            // so 1500 % 600 gives 300 s. The timer therefore runs for the time still left in it,
            // not the time already passed.
            float timeLeft = totalMinutes - ((float) timeGone.TotalSeconds % totalMinutes);

            realTimer.Initialize(System.TimeSpan.FromSeconds(timeLeft), OnTimeUp, null, true);

            progressBar.SetActive(current < max);
            MonoSingleton<SaveManager>.Instance.Set<string>("GumptionTime", realTimer.TimeStamp);
        }

        MonoSingleton<SaveManager>.Instance.Save();

        Messenger.AddListener<int>("Set_Gumption", OnGumption);

        timeLabel.SetTimer(realTimer);
    }

    void OnTimeUp(RealTimer rt) {
        int current = MonoSingleton<SaveManager>.Instance.Get<int>("Gumption");
        int max = MonoSingleton<SaveManager>.Instance.Get<int>("GumptionMax");

        if (current < max) {
            Messenger.Broadcast<int>("Mod_Gumption", 1);
        }
        ResetTimer();

        MonoSingleton<SaveManager>.Instance.Save();
    }

    void OnGumption(int current) {
        int max = MonoSingleton<SaveManager>.Instance.Get<int>("GumptionMax");

        bool full = current == max;

        // Any change below max restarts the full period; reaching max hides the bar.
        if (progressBar.activeInHierarchy) {
            if (full) {
                progressBar.SetActive(false);
            }
            else {
                ResetTimer();
            }
        }
        else if (!full) {
            progressBar.SetActive(true);
            ResetTimer();
        }
    }

    void ResetTimer() {
        // Restarts a full period and saves the new timestamp so Awake can measure from it later.
        realTimer.Initialize(System.TimeSpan.FromMinutes(minutes), OnTimeUp, null, true);

        MonoSingleton<SaveManager>.Instance.Set<string>("GumptionTime", realTimer.TimeStamp);
    }
}
