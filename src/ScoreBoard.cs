/*
 * Drives the end-of-fight results panel. Show sets the buttons by game type, records a story high
 * score, plays the outcome sound and title, builds a JsonData row per reward and renders them
 * hidden, then starts the container width tween. OnTwnWUFinished fades in the sub-container and
 * runs PlaySequenceStats, which shows the background title and reveals the rows one at a time. A
 * dropped emblem or item appears two seconds after Show. Update jitters the background title while
 * it is active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class ScoreBoard:MonoBehaviour
{
	public ProgressBar progExp;
	public Image[] stars;
	public Text txtEmblemLevel;
	public Text txtItem;
	public Image imgItem;
	public TweenScale twnScale_item;
	public TweenAlpha twnAlpha_item;
	public GameObject crossAds;
	public GameObject btnUpgradeContainer;
	public Text txtBtnMainMenu;
	public GameObject containerScore;//when galaxy:activate this for npc, not for player
	public GameObject containerCredit;//when galaxy:activate this for player, not for npc
	
	public Button btnRestart;//disable this if boss is killed
	public Button btnContinue;//galaxy: disabled if not visitied new planet
	public Button btnQuit;//galaxy: disabled if not visitied new planet
	
	public AudioSource asVictory;
	public AudioClip acVictory;
	public AudioClip acDefeated;
	
	public Image imgEmblemGlow2;
	public TweenAlpha twnAlpha_showEmblemS;
	public Image imgEmblemGlow;
	public TweenScale twnScale_emblemGlow;
	public TweenAlpha twnAlpha_emblemGlow;
	public TweenPosition twnPos_showEmblem;
	public TweenScale twnScale_showEmblem;
	public TweenAlpha twnAlpha_showEmblem;//to fade the emblem sprite and animate scaling it
	public TweenAlpha twnAlpha_emblemFlash;//to animate flash and scale
	public TweenScale twnScale_emblemFlash;//to animate flash and scale
	public CanvasGroup cg_emblem;
	public Image imgEmblem;
	
	public TweenWidthU twnWU_container;
	public TweenAlpha twnAlpha_subContainer;
	public CanvasGroup cg_subContainer;
	
	public Text txtWinBG;
	public Image bg;
	
	public void OnClickUpgrade() {
		// The form name is stored before CloseScoreBoard runs, so it is already set when the
		// scoreboard closes.
		GUIManager.lastFormName="FormStats";
		GameManager.instance.CloseScoreBoard(true);
	}
	
	public void OnClickContinue() {
		
	}
	
	/// <summary>
	/// currentShakeDelay counts down from shakeDelay. Each time it runs out, the background title
	/// is offset by up to shakeAmount on x and y.
	/// </summary>
	private float shakeDelay=0.005f;
	private float shakeAmount=5f;
	private float currentShakeDelay;
	
	public Text txtWin;
	
	public ListBase listStats;
	public Color cWin;
	public Color cLose;
	
	/// <summary>
	/// Each shake step is offset from this rest position rather than from the current one, so the
	/// offsets never add up.
	/// </summary>
	public Vector3 oriTextPos;
	
	/// <summary>
	/// Puts the reward slot in emblem mode. When the drop was a duplicate (emblemDupGold above
	/// zero), the label shows that gold instead of the emblem name, e.g. 150 gives "150 GOLD
	/// (DUP)".
	/// </summary>
	public void ShowEmblem(string emblemId) {
		imgEmblem.gameObject.SetActive(true);
		imgEmblemGlow.gameObject.SetActive(true);
		imgItem.gameObject.SetActive(false);
		txtItem.text=GameManager.instance.emblemDupGold>0?(GameManager.instance.emblemDupGold+" GOLD (DUP)"):ConfigManager.CONFIG_Equips["emblem"][emblemId]["name"].ToString().ToUpper();
		txtEmblemLevel.text=GameManager.instance.char1.emblemLevel.ToString();
		txtEmblemLevel.transform.parent.gameObject.SetActive(true);
		
		// Enabled here and disabled again in OnDisable.
		cg_emblem.GetComponent<AutoAudio>().enabled=true;
		
		imgEmblem.sprite=Resources.Load<Sprite>("Prefabs/GUI/Equip/Emblem/"+emblemId) as Sprite;//must not cache the sprite, since we need to modify its texture at runtime in game
		// Both glow images reuse the emblem sprite, so the glow takes the emblem's shape.
		imgEmblemGlow.sprite=imgEmblem.sprite;
		imgEmblemGlow2.sprite=imgEmblem.sprite;
		
		twnAlpha_showEmblemS.PlayFromStart();
		twnPos_showEmblem.PlayFromStart();
		twnScale_showEmblem.PlayFromStart();
		twnAlpha_showEmblem.PlayFromStart();
		twnAlpha_emblemFlash.PlayFromStart();
		twnScale_emblemFlash.PlayFromStart();
		
		twnScale_emblemGlow.PlayFromStart();
		twnAlpha_emblemGlow.PlayFromStart();
	}
	
	/// <summary>
	/// Consumable counterpart of ShowEmblem: the emblem, its glow and the level badge are hidden.
	/// It reuses the emblem position and flash tweens but has its own alpha and scale tweens, and
	/// no glow tweens.
	/// </summary>
	public void ShowItem(string itemId) {
		imgEmblem.gameObject.SetActive(false);
		imgEmblemGlow.gameObject.SetActive(false);
		imgItem.gameObject.SetActive(true);
		txtItem.text="<size=45>"+ConfigManager.CONFIG_Equips["consumable"][itemId]["name"].ToString()+"</size>";
		txtEmblemLevel.transform.parent.gameObject.SetActive(false);
		
		cg_emblem.GetComponent<AutoAudio>().enabled=true;
		
		imgItem.sprite=Resources.Load<Sprite>("Prefabs/GUI/Equip/Consumable/"+itemId) as Sprite;//must not cache the sprite, since we need to modify its texture at runtime in game
		
		twnAlpha_item.PlayFromStart();
		twnPos_showEmblem.PlayFromStart();
		twnScale_item.PlayFromStart();
		
		twnAlpha_showEmblem.PlayFromStart();
		twnAlpha_emblemFlash.PlayFromStart();
		twnScale_emblemFlash.PlayFromStart();
	}
	
	void Start() {
	
	}

	void Update() {
		// It counts down while positive. At zero or below, but above -1, it reloads shakeDelay and
		// moves the text, so the shake runs from the first frame. A value of -1 or lower stops it.
		if (currentShakeDelay>0) {
			currentShakeDelay-=Time.deltaTime;
		} else if (currentShakeDelay>-1) {
			currentShakeDelay=shakeDelay;
			if (txtWinBG.gameObject.activeSelf) {
				txtWinBG.transform.localPosition=oriTextPos+new Vector3(Random.Range(-shakeAmount,shakeAmount),Random.Range(-shakeAmount,shakeAmount),0);
			}
		}
	}
	
	public void Show(bool isWin,float score,int maxCombo,float rewardGold,string droppedEmblem,float rewardRep,float rewardGoldLastHit,float rewardGoldTime,float rewardGoldWin,int rewardTickets,string droppedItem,float rewardExp) {
		gameObject.SetActive(true);
		
		// In galaxy mode the upgrade button is hidden and the main-menu button is relabelled
		// CONTINUE.
		if (GameManager.gameType==GameType.Galaxy) {
			btnUpgradeContainer.SetActive(false);
			txtBtnMainMenu.text="CONTINUE";
		}
		crossAds.SetActive(ConfigManager.isAdsEnabled);
		
		bool isHighScore=false;
		
		if (GameManager.gameType==GameType.Story) {
			// In story mode restart shows only on a loss and continue only on a win. Quit is
			// hidden after winning the last stage.
			btnRestart.gameObject.SetActive(!isWin);
			btnContinue.gameObject.SetActive(isWin);
			
			if (GameManager.stageLevel>=ConfigManager.maxStageLevel && isWin) {
				btnQuit.gameObject.SetActive(false);
			}
			
			// Pads the saved score list with zeros so stageLevel can index it. Example: Count 2
			// and stageLevel 4 give add 3, so indices 0 to 4 exist.
			if (ConfigManager.DATA_GAMESAVE["story"]["score"].Count<GameManager.stageLevel+1) {
				int add=((int)GameManager.stageLevel+1)-ConfigManager.DATA_GAMESAVE["story"]["score"].Count;
				for (int i=0;i<add;i++) ConfigManager.DATA_GAMESAVE["story"]["score"].Add(0);
			}
			
			// Compares the truncated score. A new best is saved and submitted at once.
			if ((int)score>ConfigManager.DATA_GAMESAVE["story"]["score"][(int)GameManager.stageLevel].ToInt()) {
				Debug.Log("HIGH SCORE: "+((int)score)+"; stage: "+GameManager.stageLevel);
				ConfigManager.DATA_GAMESAVE["story"]["score"][(int)GameManager.stageLevel]=(int)score;
				ConfigManager.SaveGame();
				isHighScore=true;
				
				SingletonGame<GPSManager>.Instance.PutStoryScore();//PlayStore: Add score
			}
		} else {
			btnRestart.gameObject.SetActive(false);
			// In other modes continue shows only on a single-player win outside galaxy mode.
			btnContinue.gameObject.SetActive(isWin && !GameManager.isMultiplayer && GameManager.gameType!=GameType.Galaxy);
		}
		
		// Resets the emblem glow, position and alpha so the previous reward stays hidden until
		// ShowEmblem or ShowItem plays its tweens again.
		twnScale_emblemGlow.enabled=twnAlpha_emblemGlow.enabled=false;
		
		twnPos_showEmblem.transform.localPosition=twnPos_showEmblem.from;
		cg_emblem.alpha=0;
		
		if (isWin) {
			// The victory source is kept so the delayed reward coroutines can fade it out.
			asVictory=AudioManager.instance.Play(acVictory);
		} else {
			AudioManager.instance.Play(acDefeated);
		}
		
		bg.GetComponent<TweenAlpha>().ResetToBeginning();
		bg.GetComponent<TweenAlpha>().PlayForward();
		
		txtWin.text=isWin?(GameManager.gameType==GameType.Galaxy && GameManager.isPlanetBoss?"BOSS KILL":"VICTORY"):"DEFEATED";
		if (isWin) {
			// Later checks override earlier ones: SYSTEM BOSS beats ALL BOSSES KILLED, which beats
			// SYSTEM CONQUERED, then PLANET COMPLETE.
			if (GameManager.gameType==GameType.Galaxy) {
				txtWin.fontSize=80;
				if (GameManager.instance.isPlanetConquered) txtWin.text="PLANET COMPLETE";
				if (GameManager.instance.isSystemConquered) txtWin.text="SYSTEM CONQUERED";
				if (GameManager.instance.isAllBossesKilled) txtWin.text="ALL BOSSES KILLED";
				if (GameManager.isSystemBoss) txtWin.text="SYSTEM BOSS";
			} else if (GameManager.gameType==GameType.Versus){
				txtWin.fontSize=100;
				// Example: versusGameIndex 3 shows "ROUND 2 WIN".
				txtWin.text="ROUND "+(GameManager.versusGameIndex-1)+" WIN";
			}
		}
		// The background copy shares the text and size and is tinted by outcome. It stays hidden
		// until PlaySequenceStats.
		txtWinBG.fontSize=txtWin.fontSize;
		txtWinBG.text=txtWin.text;
		txtWinBG.gameObject.SetActive(false);
		txtWinBG.color=isWin?cWin:cLose;
		txtWin.GetComponent<Outline>().effectColor=isWin?cWin:cLose;
		
		//produce JsonData
		float lv=ConfigManager.GetHeroLevel(GameManager.instance.charCtrl.targetBC.name);
		
		JsonData data=JsonMapper.ToObject("[]");
		
		// Labels and values pair up by position. Fractional rewards are rounded up.
		string[] infoLabels=new string[]{"EXP","MAX COMBO","RP","CUBE","GOLD"};
		string[] infoValues=new string[]{Mathf.CeilToInt(rewardExp).ToString(),maxCombo.ToString(),Mathf.CeilToInt(rewardRep).ToString(),rewardTickets.ToString(),Mathf.CeilToInt(rewardGold).ToString()};
		
		for (int i=0;i<infoLabels.Length;i++) {
			// The RP row is dropped on a versus win or in any multiplayer match, leaving four
			// rows.
			if (infoLabels[i]=="RP" && ((GameManager.gameType==GameType.Versus && isWin) || GameManager.isMultiplayer)) {
				continue;
			}
			
			JsonData d=new JsonData();
			d["label"]=infoLabels[i];
			d["value"]=infoValues[i];
			// Every row gets empty add lists. Only GOLD on a versus win gets an entry: the bonus
			// percent, rounded.
			d["add"]=JsonMapper.ToObject("[]");
			d["addVal"]=JsonMapper.ToObject("[]");
			switch (infoLabels[i]) {
				case "EXP":
				break;
				case "CUBE":
				break;
				case "GOLD":
				if (GameManager.gameType==GameType.Versus && isWin) {
					d["add"].Add("VERSUS BONUS");
					d["addVal"].Add(Mathf.RoundToInt(GameManager.instance.versusBonusPercent)+"%");
				}
				break;
			}
			data.Add(d);
		}
		
		listStats.RenderList(data,false);
		
		if (isHighScore) {//found new high score, show it
			// EXP is always the first label, so the highscore note lands on the EXP row.
			Text txtAdd=listStats.items[0].GetComponent<ListItemScoreboard>().txtAdd;
			txtAdd.text="NEW HIGHSCORE!";
			txtAdd.SetAlpha(1);
			
			TweenAlpha twn=txtAdd.GetComponent<TweenAlpha>();
			// Pulses the note's alpha between 1 and 0.5 every 0.25 s.
			twn.delay=0;
			twn.animationCurve=AnimationCurve.EaseInOut(0,0,1,1);
			twn.duration=0.25f;
			twn.to=0.5f;
			twn.style=TweenAlpha.Style.PingPong;
			twn.PlayFromStart();
		}
		
		for (int i=0;i<listStats.items.Count;i++) {
			// All rows start hidden; PlaySequenceStats reveals them.
			listStats.items[i].gameObject.SetActive(false);
			listStats.items[i].txtValue.GetComponent<Outline>().effectColor=isWin?cWin:cLose;
		}
		
		// Stays invisible until OnTwnWUFinished plays twnAlpha_subContainer.
		cg_subContainer.alpha=0;
		twnWU_container.PlayFromStart();
		
		// The emblem takes priority, so only one of the two rewards is shown.
		if (!string.IsNullOrEmpty(droppedEmblem)) {
			StartCoroutine(DelayShowEmblem(droppedEmblem));
		} else if (!string.IsNullOrEmpty(droppedItem)) {
			StartCoroutine(DelayShowItem(droppedItem));
		}
		
		Singleton<GoogleAnalyticManager>.Instance.ReportEvent(EventCategory.LevelScore,"gameId: "+GameManager.instance.gameId+"; isStory: "+(GameManager.gameType==GameType.Story)+"; stageLevel: "+(GameManager.stageLevel)+"; winner: "+(isWin?"P1":"P2")+"; P1: "+GameManager.char0Id+"; P2: "+GameManager.char1Id+"; score: "+score+"; combo: "+maxCombo+"; emblem: "+droppedEmblem+"; remainingTime: "+rewardGoldTime+"; lastHit: "+rewardGoldLastHit+"; average fps: "+GameManager.instance.fps_average+"; cubes: "+rewardTickets);
	}
	
	IEnumerator DelayShowEmblem(string emblemId) {
		// Waits two seconds, then fades the victory music over 0.2 s before the reward appears.
		yield return new WaitForSeconds(2);
		AudioManager.instance.FadeOut(asVictory,0.2f);
		ShowEmblem(emblemId);
	}
	
	IEnumerator DelayShowItem(string itemId) {
		yield return new WaitForSeconds(2);
		AudioManager.instance.FadeOut(asVictory,0.2f);
		ShowItem(itemId);
	}
	
	IEnumerator PlaySequenceStats() {
		// After a short pause and a camera shake, the background title appears, which lets Update
		// start jittering it. Rows then appear 0.15 s apart, so five rows take 0.75 s.
		yield return new WaitForSeconds(0.1f);
		
		CameraFollow.instance.ShakeCamera(0.35f,0.15f);
		yield return new WaitForSeconds(0.3f);
		txtWinBG.gameObject.SetActive(true);
		
		for (int i=0;i<listStats.items.Count;i++) {
			listStats.items[i].gameObject.SetActive(true);
			yield return new WaitForSeconds(0.15f);
		}
	}
	
	public void OnTwnWUFinished() {
		// Fades in the sub-container, scales the title and starts the reveal sequence.
		twnAlpha_subContainer.PlayFromStart();
		txtWin.GetComponent<TweenScale>().PlayFromStart();
		
		StartCoroutine(PlaySequenceStats());
	}
	
	public void OnShowEmblem() {
		CameraFollow.instance.ShakeCamera(0.35f,0.15f);
	}
	
	void OnDisable() {
		cg_emblem.GetComponent<AutoAudio>().enabled=false;
	}
	
	/// <summary>
	/// Lets other code run a coroutine on this component.
	/// </summary>
	public void StartCor(IEnumerator cor) {
		StartCoroutine(cor);
	}
}
