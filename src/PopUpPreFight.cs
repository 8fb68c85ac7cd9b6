/*
 * Pre-battle screen that pairs one team hero against the enemy selected in the galaxy form. Open
 * plays the form tween and calls Refresh. Refresh reads the enemy, team health and consumables
 * from the save data into the hero buttons, shows the enemy portrait, and fills the consumable
 * list and booster icons. It then calls OnChooseHero, which applies a ±10% class bonus, shows
 * adjusted power ratings and health, and enables the start button only for a living hero.
 * OnClickConsumable spends an item on the selected hero or as a booster, saves, and calls
 * Refresh(true) to redraw without replaying tweens.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using System;

public class PopUpPreFight : PopUpBase
{
    public UITweener[] twnProgHP1, twnProgHP2;
    public ProgressBar progHP1, progHP2;
    public Text txtHP1, txtHP2;
    public Text txtAwaken_P1, txtAwaken_P2;
    public Outline olnAwaken1, olnAwaken2;
    public Image imgExpBooster,imgDmgBooster, imgTfBooster;
    public Sprite spriteHeal, spriteRevive;
    public Text txtName_P1, txtName_P2;
    public Outline oln1, oln2;
    public Color colorBtnDead, colorBtnAlive, colorBtnWounded;
    public TweenPosition twnPos_P1_text, twnPos_P1;
    public TweenAlpha twnAlpha_P1;
    public TweenPosition twnPos_P2_text, twnPos_P2;
    public TweenAlpha twnAlpha_P2;
    public TweenScale twnScale_form;
    public Color cEqual = new Color(0f, 0f, 0f, 0.5f);
    public Color cUp, cDown;
    public Outline ol1, ol2, ols1, ols2;
    /// <summary>
    /// -1 means no hero has been chosen yet; Refresh then picks button 0.
    /// </summary>
    public int selectedHeroIndex = -1;
    public int enemyPowerRating;
    public string enemyId;
    public int enemyType;
    public Text txtBonus1, txtBonus2;
    public Image imgH1, imgH2;
    public Text txtPR1, txtPR2;
    public PreFightHeroButton[] heroButtons;
    
    protected override void Awake()
    {
        base.Awake();
        // GetComponentsInChildren also returns the text's own components; these are the tweens
        // OnClickConsumable plays when a heal lands.
        twnProgHP1 = txtHP1.GetComponentsInChildren<UITweener>();
        twnProgHP2 = txtHP2.GetComponentsInChildren<UITweener>();
    }

    public void OnChooseHero(int index, bool isInstant = false)
    {
        string s = heroButtons[index].heroId;
        // Locked and Empty slots can't be chosen, and the previous selection stays as it was.
        if (s.In("Locked", "Empty")) return;
        // The previously chosen button is dimmed to half alpha and its top button hidden before
        // the new one is lit.
        if (selectedHeroIndex >= 0)
        {
            heroButtons[selectedHeroIndex].GetComponent<Image>().SetAlpha(0.5f);
            heroButtons[selectedHeroIndex].ShowBtnTop(false);
        }
        selectedHeroIndex = index;
        if (selectedHeroIndex >= 0) heroButtons[selectedHeroIndex].GetComponent<Image>().SetAlpha(1f);
        imgH1.sprite = Resources.Load<Sprite>("Prefabs/GUI/Avatar/Full/" + s);
        if (!isInstant)
        {
            twnAlpha_P1.PlayFromStart();
            twnPos_P1.PlayFromStart();
            twnPos_P1_text.PlayFromStart();
        }
        imgH1.SetNativeSize();
        float modifier = 0.1f;
        // Class advantage becomes a signed ten percent: compareClasses 1 gives modifier -0.1, -1
        // gives +0.1, and 0 gives 0. A negative modifier favours the hero, shown as "+10%" on side
        // one and "-10%" on side two, with cUp and cDown outlines.
        modifier *= -ConfigManager.compareClasses(heroButtons[index].heroType, enemyType);
        if (modifier != 0)
        {
            txtBonus1.gameObject.SetActive(true);
            txtBonus2.gameObject.SetActive(true);
            txtBonus1.text = ((modifier < 0)?"+":"-") + Mathf.RoundToInt(Mathf.Abs(modifier) * 100) + "%";
            txtBonus2.text = ((modifier > 0)?"+":"-") + Mathf.RoundToInt(Mathf.Abs(modifier) * 100) + "%";
            ol1.effectColor = (modifier < 0) ? cUp : cDown;
            ol2.effectColor = (modifier > 0) ? cUp : cDown;
            ols1.effectColor = ol1.effectColor;
            ols2.effectColor = ol2.effectColor;
            oln1.effectColor = ol1.effectColor;
            oln2.effectColor = ol2.effectColor;
            olnAwaken1.effectColor = ol1.effectColor;
            olnAwaken2.effectColor = ol2.effectColor;
        }
        else
        {
            txtBonus1.gameObject.SetActive(false);
            txtBonus2.gameObject.SetActive(false);
            ol1.effectColor = cEqual;
            ol2.effectColor = cEqual;
            ols1.effectColor = ol1.effectColor;
            ols2.effectColor = ol2.effectColor;
            oln1.effectColor = ol1.effectColor;
            oln2.effectColor = ol2.effectColor;
            olnAwaken1.effectColor = ol1.effectColor;
            olnAwaken2.effectColor = ol2.effectColor;
        }
        // With modifier -0.1, a hero rating of 1000 shows 1100 and an enemy rating of 2000 shows
        // 1800. The stored ratings stay unchanged.
        txtPR1.text = Mathf.RoundToInt(heroButtons[index].powerRating * (1f - modifier)).ToString();
        txtPR2.text = Mathf.RoundToInt(enemyPowerRating * (1f + modifier)).ToString();

        txtName_P1.text = ConfigManager.CONFIG_CHARACTERS[heroButtons[index].heroId]["name"].ToString().ToUpper();
        txtName_P2.text = ConfigManager.CONFIG_CHARACTERS[enemyId]["name"].ToString().ToUpper();

        // The hero's awakening flag comes from the save's boss record for that id; the enemy's
        // comes from the galaxy form's enemy entry.
        txtAwaken_P1.gameObject.SetActive((ConfigManager.DATA_GAMESAVE ["bosses"][heroButtons[index].heroId]["isTransUnlocked"]).ToBool());
        txtAwaken_P2.gameObject.SetActive((GUIManager.instance.formGalaxy.enemies[GUIManager.instance.formGalaxy.selectedEnemyIndex].isAwaken));

        progHP1.progress = heroButtons[index].prog.progress;
        // Enemy health is a 0..1 fraction from the save, shown as a rounded percent like the
        // hero's bar, so 0.456 shows "HP 46%".
        progHP2.progress = ConfigManager.DATA_GAMESAVE["currentEnemyHealth"].ToFloat();

        txtHP1.text = "HP " + Mathf.RoundToInt(progHP1.progress * 100f) + "%";
        txtHP2.text = "HP " + Mathf.RoundToInt(progHP2.progress * 100f) + "%";
        // The quick-use top button appears only for a wounded or dead hero for whom Refresh found
        // a stocked consumable.
        heroButtons[index].ShowBtnTop(heroButtons[index].prog.progress < 1f && !string.IsNullOrEmpty(heroButtons[index].consumableId));
        // A dead hero blocks the start button and is drawn as a dark, translucent silhouette.
        if (progHP1.progress <= 0f)
        {
            GUIManager.instance.DisableStartButton();
            imgH1.color = Color.black;
            imgH1.SetAlpha(0.75f);
        }
        else
        {
            GUIManager.instance.EnableStartButton();
            imgH1.color = Color.white;
            imgH1.SetAlpha(1f);
        }
    }

    public override void Open()
    {
        base.Open();
        // Refresh runs with isInstant false, so both portraits animate in on open.
        twnScale_form.PlayFromStart();
        Refresh();
        GUIManager.instance.imgBtnStartText.sprite = GUIManager.instance.spriteBtnFight;
    }

    /// <summary>
    /// OnChooseHero hides the top button on the old selection, so only the selected hero shows one.
    /// index therefore matches selectedHeroIndex here, and OnClickConsumable acts on
    /// selectedHeroIndex.
    /// </summary>
    public void OnClickTop(int index)
    {
        ConsumeItem(index);
    }

    public void ConsumeItem(int index)
    {
        itemId = heroButtons[index].consumableId;
        // The glow plays only when the item was actually spent.
        if (OnClickConsumable(itemId)) heroButtons[index].ShowGlow();
    }

    void OnAnswerBuyItem(bool answer)
    {
        if (answer)
        {
            OnBuyItem();
        }
    }

    public void OnBuyItem()
    {
    }

    public override void Close()
    {
        base.Close();
        // Reverses the consumable list tweens that Refresh plays forward.
        twnAlpha_itemList.PlayReverse();
        twnPos_itemList.PlayReverse();
    }

    void answerDiamond(bool answer)
    {
        if (answer)
        {
            GUIManager.instance.formDiamond.Open();
        }
    }

    public void Refresh(bool isInstant = false)
    {
        enemyId = GUIManager.instance.formGalaxy.enemies[GUIManager.instance.formGalaxy.selectedEnemyIndex].heroId;
        enemyPowerRating = GUIManager.instance.formGalaxy.enemies[GUIManager.instance.formGalaxy.selectedEnemyIndex].powerRating;
        // Planet index 0 applies a system boss buff: a positive status multiplies by the
        // strengthen rate and a negative one divides by it. With rate 1.5, 1000 becomes 1500 or
        // 667 (1000/1.5 rounded).
        if (GUIManager.instance.formGalaxy.selectedPlanetIndex == 0 && GUIManager.instance.formGalaxy.systemBossBuffStatus != 0)
        {
            enemyPowerRating = Mathf.RoundToInt(enemyPowerRating * (GUIManager.instance.formGalaxy.systemBossBuffStatus > 0 ? ConfigManager.systemBossStrengthenRate : 1f / ConfigManager.systemBossStrengthenRate));
        }
        enemyType = ConfigManager.CONFIG_CHARACTERS[enemyId]["type"].ToInt();
        for (int i = 0; i < heroButtons.Length; i++)
        {
            // Each button is rebuilt from the save's teamHeroes and teamHealth arrays at the same
            // index, so both arrays need at least as many entries as there are buttons.
            heroButtons[i].heroId = ConfigManager.DATA_GAMESAVE["teamHeroes"][i].ToString();
            heroButtons[i].index = i;
            // Cleared first so a hero who no longer needs an item, or has none left, keeps no
            // stale id from the last refresh.
            heroButtons[i].consumableId = null;
            // Real heroes show the first word of their configured name; Locked and Empty slots
            // show their own id in capitals.
            heroButtons[i].txtName.text = !heroButtons[i].heroId.In("Locked", "Empty") ? ConfigManager.CONFIG_CHARACTERS[heroButtons[i].heroId]["name"].ToString().Split(' ')[0].ToUpper() : heroButtons[i].heroId.ToUpper();
            if (!heroButtons[i].heroId.In("Locked", "Empty"))
            {
                heroButtons[i].heroType = ConfigManager.CONFIG_CHARACTERS[heroButtons[i].heroId]["type"].ToInt();
                heroButtons[i].powerRating = ConfigManager.GetPowerRating(heroButtons[i].heroId);
                int tempCompareClass = ConfigManager.compareClasses(heroButtons[i].heroType, enemyType);
                // The arrow is red and upright for a class disadvantage (-1), green and flipped
                // for an advantage (1), and hidden when even.
                switch (tempCompareClass)
                {
                    case -1:
                        heroButtons[i].imgArrow.gameObject.SetActive(true);
                        heroButtons[i].imgArrow.transform.localScale = new Vector3(1f, 1f, 1f);
                        heroButtons[i].imgArrow.color = Color.red;
                        break;
                    case 1:
                        heroButtons[i].imgArrow.gameObject.SetActive(true);
                        heroButtons[i].imgArrow.transform.localScale = new Vector3(1f, -1f, 1f);
                        heroButtons[i].imgArrow.color = Color.green;
                        break;
                    case 0:
                        heroButtons[i].imgArrow.gameObject.SetActive(false);
                        break;
                }
                heroButtons[i].cg.alpha = 1f;
                heroButtons[i].prog.gameObject.SetActive(true);
                heroButtons[i].prog.progress = ConfigManager.DATA_GAMESAVE["teamHealth"][i].ToFloat();
                // Health of 0 or less means dead and offers revive; below 1 means wounded and
                // offers heal; full health offers nothing.
                if (heroButtons[i].prog.progress <= 0f)
                {
                    heroButtons[i].GetComponent<Image>().color = colorBtnDead;
                    heroButtons[i].txtTop.text = "REVIVE";
                    // Takes the first revive item in save order with a positive count. If none is
                    // stocked, consumableId stays null and the top button stays hidden.
                    string keyName = ConfigManager.DATA_GAMESAVE["consumable"]["revive"].GetKeyByIndex(0);
                    for (int j = 0; j < ConfigManager.DATA_GAMESAVE["consumable"]["revive"].Count; j++)
                    {
                        int tempInt = ConfigManager.DATA_GAMESAVE ["consumable"] ["revive"] [j].ToInt();
                        if (tempInt > 0)
                        {
                            keyName = ConfigManager.DATA_GAMESAVE["consumable"]["revive"].GetKeyByIndex(j);
                            heroButtons[i].txtTopQuantity.text = tempInt.ToString();
                            heroButtons[i].icon.sprite = Resources.Load<Sprite>("Prefabs/GUI/Equip/Consumable/"+keyName);
                            heroButtons[i].icon.gameObject.SetActive(true);
                            heroButtons[i].consumableId = keyName;
                            break;
                        }
                    }
                }
                else if (heroButtons[i].prog.progress < 1f)
                {
                    heroButtons[i].txtTop.text = "HEAL";
                    heroButtons[i].GetComponent<Image>().color = colorBtnWounded;
                    string keyName = ConfigManager.DATA_GAMESAVE["consumable"]["heal"].GetKeyByIndex(0);
                    for (int j = 0; j < ConfigManager.DATA_GAMESAVE["consumable"]["heal"].Count; j++)
                    {
                        int tempInt = ConfigManager.DATA_GAMESAVE ["consumable"] ["heal"] [j].ToInt();
                        if (tempInt > 0)
                        {
                            keyName = ConfigManager.DATA_GAMESAVE["consumable"]["heal"].GetKeyByIndex(j);
                            heroButtons[i].txtTopQuantity.text = tempInt.ToString();
                            heroButtons[i].icon.sprite = Resources.Load<Sprite>("Prefabs/GUI/Equip/Consumable/"+keyName);
                            heroButtons[i].icon.gameObject.SetActive(true);
                            heroButtons[i].consumableId = keyName;
                            break;
                        }
                    }
                }
                else
                {
                    heroButtons[i].GetComponent<Image>().color = colorBtnAlive;
                }
            }
            else
            {
                heroButtons[i].imgArrow.gameObject.SetActive(false);
                heroButtons[i].cg.alpha = 0.5f;
                heroButtons[i].prog.gameObject.SetActive(false);
            }
        }
        imgH2.sprite = Resources.Load<Sprite>("Prefabs/GUI/Avatar/Full/" + enemyId);
        imgH2.SetNativeSize();
        if (!isInstant)
        {
            twnAlpha_P2.PlayFromStart();
            twnPos_P2.PlayFromStart();
            twnPos_P2_text.PlayFromStart();
        }
        // The first refresh chooses button 0 with animation; later ones keep the current hero and
        // pass isInstant through. If button 0 is Locked or Empty, the first choice returns early
        // and the index stays -1.
        if (selectedHeroIndex < 0) OnChooseHero(0);
        else OnChooseHero(selectedHeroIndex, isInstant);
        JsonData cdata = JsonMapper.ToObject("[]");
        // Builds list rows from the first five consumable groups, each with its key as id and its
        // items object, so the save needs at least five groups. Each row is then told its
        // position.
        for (int i = 0; i < 5; i++)
        {
            JsonData consumableData = new JsonData();
            consumableData["id"] = ConfigManager.DATA_GAMESAVE["consumable"].GetKeyByIndex(i);
            consumableData["items"] = ConfigManager.DATA_GAMESAVE["consumable"][i];
            cdata.Add(consumableData);
        }
        listItems.RenderList(cdata);
        for (int i = 0; i < listItems.items.Count; i++)
        {
            listItems.items[i].GetComponent<ListItemConsumable>().index = i;
        }
        twnAlpha_itemList.PlayForward();
        twnPos_itemList.PlayForward();
        // Each booster icon shows the save's chosen booster id for that type and is hidden when
        // the field is empty.
        string tfBooster = ConfigManager.DATA_GAMESAVE["tfBooster"].ToString();
        if (!string.IsNullOrEmpty(tfBooster))
        {
            imgTfBooster.gameObject.SetActive(true);
            imgTfBooster.sprite = Resources.Load<Sprite>("Prefabs/GUI/Equip/Consumable/" + tfBooster);
        }
        else if (imgTfBooster.gameObject.activeSelf) imgTfBooster.gameObject.SetActive(false);
        string dmgBooster = ConfigManager.DATA_GAMESAVE["dmgBooster"].ToString();
        if (!string.IsNullOrEmpty(dmgBooster))
        {
            imgDmgBooster.gameObject.SetActive(true);
            imgDmgBooster.sprite = Resources.Load<Sprite>("Prefabs/GUI/Equip/Consumable/" + dmgBooster);
        }
        else if (imgDmgBooster.gameObject.activeSelf) imgDmgBooster.gameObject.SetActive(false);
        string expBooster = ConfigManager.DATA_GAMESAVE["expBooster"].ToString();
        if (!string.IsNullOrEmpty(expBooster))
        {
            imgExpBooster.gameObject.SetActive(true);
            imgExpBooster.sprite = Resources.Load<Sprite>("Prefabs/GUI/Equip/Consumable/" + expBooster);
        }
        else if (imgExpBooster.gameObject.activeSelf) imgExpBooster.gameObject.SetActive(false);
    }

    private int diamondCost = 0;
    private string itemId = null;
    public ListBase listItems;
    public TweenAlpha twnAlpha_itemList;
    public TweenPosition twnPos_itemList;

    /// <summary>
    /// Returns whether an item was spent. The part of id before the first underscore names the
    /// group, so "heal_x" is looked up in consumable.heal, and an id without an underscore makes
    /// Substring throw. Nothing happens when the stock is zero or less.
    /// </summary>
    public bool OnClickConsumable(string id)
    {
        bool isConsumableUsed = false;
        string typeId = id.Substring(0, id.IndexOf("_"));
        if (ConfigManager.DATA_GAMESAVE["consumable"][typeId][id].ToInt() <= 0) return false;
        JsonData item = ConfigManager.CONFIG_Equips["consumable"][id];

        // Revive works only on a dead hero and only once per mission per slot, as tracked in
        // teamRevived. Health is set to 0.001 so the heal step below sees a living hero.
        if (item.ContainsKey("revive") && item["revive"].ToBool() && ConfigManager.DATA_GAMESAVE ["teamHealth"] [selectedHeroIndex].ToFloat() <= 0f)
        {
            if (ConfigManager.DATA_GAMESAVE["teamRevived"][selectedHeroIndex].ToInt() > 0)
            {
                GUIManager.instance.popUpMisc.ShowPopUp("UNAVAILABLE", "Each hero can be revived only <color=yellow>once</color> per mission.", null, true);
                return false;
            }
            ConfigManager.DATA_GAMESAVE ["teamRevived"][selectedHeroIndex] = 1;
            ConfigManager.DATA_GAMESAVE ["teamHealth"] [selectedHeroIndex] = 0.001f;
            isConsumableUsed = true;
        }

        if (item.ContainsKey("healthPerc") && ConfigManager.DATA_GAMESAVE ["teamHealth"] [selectedHeroIndex].ToFloat() > 0f && ConfigManager.DATA_GAMESAVE ["teamHealth"] [selectedHeroIndex].ToFloat() < 1f)
        {
            // Revive items heal only a hero they just revived, whose health is still under 0.0011;
            // plain heal items heal any wounded hero. For example, health 0.4 plus healthPerc 0.8
            // clamps to 1.
            if (!item.ContainsKey("revive") || ConfigManager.DATA_GAMESAVE ["teamHealth"] [selectedHeroIndex].ToFloat() < 0.0011f)
            {
                ConfigManager.DATA_GAMESAVE ["teamHealth"] [selectedHeroIndex] = Mathf.Clamp(ConfigManager.DATA_GAMESAVE ["teamHealth"] [selectedHeroIndex].ToFloat() + item ["healthPerc"].ToFloat(), 0f, 1f);
                isConsumableUsed = true;
                Utils.PlayTweens(twnProgHP1);
            }
        }

        if (typeId.In("dmg", "tf", "exp"))
        {
            string chosenBooster = ConfigManager.DATA_GAMESAVE [typeId + "Booster"].ToString();
            // A booster replaces the current one only if its id sorts after it by string.Compare,
            // so "dmg_2" replaces "dmg_1" but not the reverse.
            if (string.IsNullOrEmpty(chosenBooster) || string.Compare(id, chosenBooster) > 0)
            {
                ConfigManager.DATA_GAMESAVE [typeId + "Booster"] = id;
                isConsumableUsed = true;
            }
        }

        if (isConsumableUsed)
        {
            // One unit is taken from stock, the save is written, and the screen redraws without
            // tweens.
            ConfigManager.DATA_GAMESAVE ["consumable"][typeId] [id] = ConfigManager.DATA_GAMESAVE ["consumable"][typeId] [id].ToInt() - 1;
            ConfigManager.SaveGame();
            Refresh(true);
        }
        return isConsumableUsed;
    }
}
