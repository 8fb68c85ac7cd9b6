/*
 * Energy refill popup that trades diamonds for missing energy. UpdateCost runs every FixedUpdate
 * to recompute the diamond price and the countdown to the next energy point. It also disables Yes
 * when energy is full. OnClickYes spends up to the diamonds owned, adds the matching energy and
 * saves. When the player has no diamonds, it offers the diamond shop instead.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopUpEnergy : PopUpBase {
    public Text txtDesc;

    private int cost;
    public Text txtTimer;
    public Text txtDiamond;
    public TweenColor twnColor_gold;

    void FixedUpdate() {
        UpdateCost();
    }

    public override void Open ()
	{
		base.Open ();

        Debug.Log("OPEN POP UP ENERGY");

        txtDesc.text = "<color=yellow>" + ConfigManager.CONFIG_Game["energy"]["winCostEnergy"].ToInt() + "</color> energy is required to fight. " +
            "Energy is fully restored for <color=yellow>free</color> daily. If you lose the game, <color=yellow>" + 
            ConfigManager.CONFIG_Game["energy"]["loseCostEnergy"].ToInt() + "</color> energy will be consumed.";
	}

    public void UpdateCost() {
        // Diamonds needed to cover the missing energy, rounded up with CeilToInt.
        cost = Mathf.CeilToInt((ConfigManager.maxEnergy - ConfigManager.currentEnergy) / ConfigManager.energyPerDiamond);
        txtDiamond.text = cost.ToString();

        if (ConfigManager.currentEnergy < ConfigManager.maxEnergy) {
            // Seconds until the next whole energy point: the fraction missing times minutes per
            // energy times 60. For example, with energy 7.25 and 4 minutes per energy, 0.75 × 4 ×
            // 60 = 180 seconds, shown as 00:03:00; the hours field is always 00.
            int _sec = Mathf.CeilToInt((Mathf.Ceil(ConfigManager.currentEnergy) - ConfigManager.currentEnergy) * ConfigManager.minsPerEnergy * 60);
            int _min = _sec / 60;
            _sec = _sec - (_min * 60);
            txtTimer.text = "Next energy in: <color=yellow>00:" + (_min < 10 ? "0" : string.Empty) + _min + ":" + (_sec < 10 ? "0" : string.Empty) + _sec + "</color>";
            btnYes.interactable = true;
        } else {
            txtTimer.text = "<color=yellow>Energy is full.</color>";
            btnYes.interactable = false;
        }
    }

    /// <summary>
    /// Does not call the base handler, so onAnswer is not invoked and the popup stays open after a
    /// refill.
    /// </summary>
    public override void OnClickYes() {
        UpdateCost();

        int _diamond = ConfigManager.DATA_GAMESAVE["diamond"].ToInt();
        if (_diamond > 0) {
            // Spends at most the diamonds owned: if the cost is 5 and the player has 3, it spends
            // 3 and shows the partial-refill message.
            int _cost = cost > _diamond ? _diamond : cost;
            float _energy = _cost * ConfigManager.energyPerDiamond;
            
            ConfigManager.AddDiamond(-_cost, false);
            ConfigManager.AddEnergy(_energy);
            ConfigManager.SaveGame();
            ConfigManager.SaveEnergy();

            if (_cost < cost)
                GUIManager.instance.popUpMisc.ShowPopUp("PARTIALLY REFILLED", "You don't have enough diamonds to fully refill, it is partially refilled.", null, false, 1f);
            else
                GUIManager.instance.popUpMisc.ShowPopUp("FULLY REFILLED", "Congratulations! Your energy is now fully refilled.", null, true, 1f);
        } else {
            AudioManager.instance.OnError();
            twnColor_gold.PlayFromStart();
            
            GUIManager.instance.popUpMisc.ShowPopUp("NOT ENOUGH DIAMOND", "Would you like to purchase more diamonds?", answerDiamond, true, 1f);
        }
    }

    /// <summary>
    /// Only a yes answer closes this popup and opens the diamond form.
    /// </summary>
    private void answerDiamond(bool obj) {
        if (obj){
            Close();
            GUIManager.instance.formDiamond.Open();
        }
    }
}
