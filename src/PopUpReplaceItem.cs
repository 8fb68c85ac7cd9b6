/*
 * Asks whether a newly gained emblem should replace the one equipped in slot indexOld. Open shows
 * the new emblem's icon, level and per-level stats. Accept writes the new emblem into the slot,
 * zeroes the old emblem's entry and strips it from any boss; Cancel zeroes the new emblem's entry
 * instead. Both save, close and report to the team popup, and Close resets the ids and refreshes
 * the team views.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using System.Collections.Generic;
using System;

public class PopUpReplaceItem : PopUpBase
{
    public string emblemId;
    public string emblemIdOld;
    public int indexOld;
    public Text txtTooltip, txtTooltipOld;
    public Image imgIcon, imgIconOld;

    public void OnClickCancel()
    {
        // Setting the new emblem's entry in equipped.emblems to zero discards it; Open reads the
        // level from the same map.
        ConfigManager.DATA_GAMESAVE ["equipped"]["emblems"][emblemId] = 0;
        ConfigManager.SaveGame();
        Close();
        GUIManager.instance.formGalaxy.popUpTeam.OnClickCancelReplace();
    }

    public void OnClickAccept()
    {
        ConfigManager.DATA_GAMESAVE ["equipped"]["equipSlots"][indexOld] = emblemId;
        ConfigManager.DATA_GAMESAVE ["equipped"]["emblems"][emblemIdOld] = 0;

        for (int i = 0; i < ConfigManager.DATA_GAMESAVE["bosses"].Count; i++)
        {
            // Any boss still holding the old emblem is cleared, so no hero keeps a replaced
            // emblem.
            if (ConfigManager.DATA_GAMESAVE ["bosses"][i]["emblem"].ToString() == emblemIdOld) ConfigManager.DATA_GAMESAVE ["bosses"][i]["emblem"] = "";
        }

        ConfigManager.SaveGame();
        Close();
        GUIManager.instance.formGalaxy.popUpTeam.OnClickAcceptReplace();
    }

    public override void Open()
    {
        base.Open();
        imgIcon.sprite = Resources.Load<Sprite>("Prefabs/GUI/Equip/Emblem/" + emblemId);
        JsonData item = ConfigManager.CONFIG_Equips ["emblem"] [emblemId];
        int level = (int)ConfigManager.DATA_GAMESAVE ["equipped"]["emblems"][emblemId];
        Dictionary<string, int> stats = ConfigManager.GetEmblemStats(emblemId);
        string descBuilder = string.Empty;
        foreach (KeyValuePair<string, int> kvp in stats)
        {
            // Each stat grows by one point per level above 1, and Health by two, so base Health 10
            // at level 3 shows 14%. Crit Rate gets an extra tab so its value lines up.
            descBuilder += ((descBuilder.Length == 0) ? string.Empty : "\n") + kvp.Key.ToUpper() + ((kvp.Key == "Crit Rate") ? "\t" : string.Empty) + "\t<color=#00DDFF>" + (kvp.Value + (level - 1) * ((kvp.Key == "Health") ? 2 : 1)) + "%</color>";
        }
        // "D2" pads the level to two digits, so level 3 shows "LEVEL 03".
        txtTooltip.text = "<color=#00ffff>" + item ["name"].ToString ().ToUpper () + "</color>\n<size=35><color=yellow>LEVEL " + level.ToString ("D2") + "</color>\n" + descBuilder + "</size>";
        GUIManager.instance.formGalaxy.popUpTeam.OnClickTeamEquip (0);
    }

    public override void Close()
    {
        base.Close();
        emblemId = null;
        emblemIdOld = null;
        for (int i = 0; i < GUIManager.instance.formGalaxy.popUpTeam.itemSelectBGs.Length; i++)
        {
            GUIManager.instance.formGalaxy.popUpTeam.itemSelectBGs [i].SetActive (false);
        }
        GUIManager.instance.formGalaxy.popUpTeam.Refresh ();
        GUIManager.instance.formGalaxy.RefreshHeroSlots();
    }

    public override bool ProcessKey(KeyCode key)
    {
        // Escape is swallowed so the base handling never sees it, and the player must choose with
        // a button.
        if (key == KeyCode.Escape)
        {
            return true;
        }
        return base.ProcessKey(key);
    }
}
