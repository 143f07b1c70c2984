/*
 * Lists a clue's candidate countries in a grid and dims the ones ruled out by the leads the status
 * marks as found. The grid is redrawn when the SetPossibleCountries or RefreshPossibleCountries
 * messages arrive.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class PossibleCountries : MonoBehaviour
{
    public UIGrid grid;

    private ClueStatus status;
    private Clue clue;

    private void Start()
    {
        Messenger.AddListener<ClueStatus, Clue>("SetPossibleCountries", Set);
        Messenger.AddListener("RefreshPossibleCountries", Refresh);
    }

    /// <summary>
    /// Redraws with the status and clue kept by the last Set call.
    /// </summary>
    private void Refresh()
    {
        Set(status, clue);
    }

    public void Set(ClueStatus _status, Clue _clue)
    {
        status = _status;
        clue = _clue;

        ClueData data = status.clue;

        // Keys are looked up in the clue data's order, so the grid follows that order.
        List<LocationData> locations = data.countries.Select(k => DatabaseAsset<LocationData>.Get(k)).ToList();

        List<string> exclude = new List<string>();

        if (status.clueometerLead)
        {
            // Each active lead adds the exclusions of the first lead of its type; repeated keys do
            // no harm, since only membership is checked.
            exclude.AddRange(clue.leadsList.Where(c=>c.type == Clue.LeadType.Clueometer).FirstOrDefault().excludeCountries.ToList<string>());
        }

        if (status.magnifyLead)
        {
            exclude.AddRange(clue.leadsList.Where(c=>c.type == Clue.LeadType.Magnify).FirstOrDefault().excludeCountries.ToList<string>());
        }

        if (status.robotLead)
        {
            exclude.AddRange(clue.leadsList.Where(c=>c.type == Clue.LeadType.Robot).FirstOrDefault().excludeCountries.ToList<string>());
        }

        Utils.PopulateGrid(locations, grid, (LocationData d, Transform t)=> {
            UILabel label = t.GetComponent<UILabel>();
            label.text = Utils.Localize(d.title);
            if (exclude.Contains(d.key))
            {
                label.alpha = 0.35f;
            }
            else
            {
                label.alpha = 1;
            }
        });
    }
}
