/*
 * Holds one clue's decoded progress flags from CaseData.GetStatus. FoundRequiredLeads is true once
 * every lead the clue requires has been found.
 */
using UnityEngine;

public class ClueStatus
{
    public ClueData clue;
    public bool unlocked;
    public bool magnifyLead;
    public bool clueometerLead;
    public bool robotLead;
    public bool foundNextClue;
    public bool isNew;

    public bool FoundRequiredLeads
    {
        get
        {
            // A lead that the clue does not require is ignored, so a clue with no required leads
            // is always satisfied.
            if (clue.magnify && !magnifyLead) return false;
            if (clue.clueometer && !clueometerLead) return false;
            if (clue.robot && !robotLead) return false;
            return true;
        }
    }
}
