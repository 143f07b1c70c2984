/*
 * Shows the number of claimable goals received with "ClaimableGoals" as a badge, and hides the
 * badge when the count is zero or less.
 */
using UnityEngine;

public class GoalStockIndicator : StockIndicator {

    protected override void Start() {
        base.Start();
        Messenger.AddListener<int>("ClaimableGoals", RefreshNum);
    }

    private void RefreshNum(int amt) {
        if (amt > 0) {
            label.text = amt.ToString();
            root.SetActive(true);
        }
        else {
            root.SetActive(false);
        }
    }

}
