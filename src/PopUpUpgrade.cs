/*
 * Popup for buying one stat upgrade for the current character: it shows a success chance and, on
 * confirm, charges the gold shown on the list item and rolls against that chance. Each failed roll
 * adds ConfigManager.upgradeAddedChance to a bonus for that upgrade in the static addedChance, and
 * a success resets the bonus to zero. A success also raises the saved level up to a cap, then
 * refreshes the power rating, the stats list row and achievements before saving.
 */
using UnityEngine;
using JsonFx.Json;
using UnityEngine.UI;

/// <summary>
/// Popup Upgrade widget
/// </summary>
public class PopUpUpgrade:PopUpBase {
	public Text txtSuccess;
	
	/// <summary>
	/// Indexed by the upgrade's position in CONFIG_Upgrades and sized for six. Being static,
	/// bonuses outlive each popup instance.
	/// </summary>
	public static float[] addedChance=new float[6];/// this is for chance improvement
	
	public TweenColor twnColor_gold;
	public ListItemUpgrade item;
	public GameObject singleButtonObj;
	
	public int index=-1;
	
	public override void Close() {
		base.Close();
		GUIManager.instance.ZoomTo(GUIManager.instance.formStats.zoomRect,0.2f);
	}
	
	public override void Open() {
		base.Open();
	}
	
	public void RefreshChance(int i) {
		if (i>=0) {
			// Example: chance 0.3 plus a bonus of 0.1 shows "Success: 40%". A negative index
			// clears the text instead.
			txtSuccess.text="Success: "+Mathf.RoundToInt((item.itemData["chance"].ToFloat()+(addedChance!=null?addedChance[i]:0f))*100)+"%";
			
		} else {
			txtSuccess.text=string.Empty;
		}
	}
	
	public override void OnClickYes() {
		// The cost comes from parsing the gold text displayed on the list item.
		float cost=float.Parse(item.txtGold.text);
		
		if (ConfigManager.DATA_GAMESAVE["gold"].ToFloat()>= cost) {//can afford
			string id=item.itemData["id"].ToString();
			index=ConfigManager.CONFIG_Upgrades.GetIndexByKey(id);
			
			if (Random.value <= item.itemData["chance"].ToFloat()+addedChance[index]) {//successed
				addedChance[index]=0;
				
				int temp=ConfigManager.DATA_GAMESAVE["bosses"][ConfigManager.charId]["upgrades"][id].ToInt()+1;
				
				// The cap is five levels per incr entry, so four entries give level 20. At the cap
				// this returns before any gold is spent or the popup is closed.
				if (temp <= ConfigManager.CONFIG_Upgrades[id]["incr"].Count*5) {
					ConfigManager.DATA_GAMESAVE["bosses"][ConfigManager.charId]["upgrades"][id]=temp;
					GUIManager.instance.UpdatePowerRating();
					SingletonGame<GPSManager>.Instance.PutPowerRating();//PlayStore: Add score
					
					if (temp==ConfigManager.CONFIG_Upgrades[id]["incr"].Count*5) {
						SingletonGame<GPSManager>.Instance.UnLockAchievement(Achievement.achievementMaxedOut);
						
						bool minMax=true;
						// Walks the saved upgrades by position and compares each one with the
						// config entry at the same position.
						for (int i=0;i<ConfigManager.DATA_GAMESAVE["bosses"][ConfigManager.charId]["upgrades"].Count;i++) {
							if (ConfigManager.DATA_GAMESAVE["bosses"][ConfigManager.charId]["upgrades"][i].ToInt()<ConfigManager.CONFIG_Upgrades[i]["incr"].Count*5){
								minMax=false;
								break;
							}
						}
						
						if (minMax) {
							SingletonGame<GPSManager>.Instance.UnLockAchievement(Achievement.achievementArmedToTheTeeth);
						}
					}
				} else {
					return;
				}
				
				base.OnClickYes();
				GUIManager.instance.formStats.list.UpdateItemAt(index,GUIManager.instance.formStats.GetItemDataAt(index));
				AudioManager.instance.OnUpgrade(temp==ConfigManager.CONFIG_Upgrades[id]["incr"].Count*5?2:1);
				
				Singleton<GoogleAnalyticManager>.Instance.ReportEvent(EventCategory.UpgradeStat,"stat: "+id+"; level: "+temp);
				SingletonGame<GPSManager>.Instance.UnLockAchievement(Achievement.achievementUpgraded);
			} else {//failed upgrade
				addedChance[index]+=ConfigManager.upgradeAddedChance;
				RefreshChance(index);
				GUIManager.instance.popUpMisc.ShowPopUp("UPGRADE FAILED","Unfortunately, the upgrade has failed.\n<color=#29DDFF>Success chance is improved by "+Mathf.RoundToInt(addedChance[index]*100)+"%.</color>",null,true,0.7f,transform.position);
				AudioManager.instance.OnUpgrade(0);
			}
			
			ConfigManager.AddGold(-cost);
			ConfigManager.SaveGame();
		} else {//not enough gold
			AudioManager.instance.OnError();
			twnColor_gold.PlayFromStart();
		}
	}
}
