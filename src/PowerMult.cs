using UnityEngine;
using UnityEngine.UI;

public class PowerMult:MonoBehaviour {
	public Image imgL1BG;
	public Text txt;
	public Image imgIcon;
	
	/// <summary>
	/// The level-1 bar width in pixels ranges from minL1 to maxL1 for throw skills.
	/// </summary>
	private float minL1=527f;
	private float maxL1=726f;
	
	public UITweener twnL1,twnL2,twnL3;
	public UITweener twnT1,twnT2,twnT3;
	public UITweener twnAll;//to hide
	
	/// <summary>
	/// -1 means no level is shown, so the next SetLevel call is never skipped.
	/// </summary>
	private int currentLevel=-1;
	
	public bool isShown;
	
	private string currentSkillType;
	
	private Image imgL1,imgL2,imgL3;
	private Image imgT1,imgT2,imgT3;
	
	void Awake() {
		imgL1=twnL1.gameObject.GetComponent<Image>();
		imgL2=twnL2.gameObject.GetComponent<Image>();
		imgL3=twnL3.gameObject.GetComponent<Image>();
		imgT1=twnT1.gameObject.GetComponent<Image>();
		imgT2=twnT2.gameObject.GetComponent<Image>();
		imgT3=twnT3.gameObject.GetComponent<Image>();
	}
	
	void Start() {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	/// <summary>
	/// Clears the skill type and level so the next Show reloads the icon and the next SetLevel
	/// redraws.
	/// </summary>
	public void Hide() {
		if (isShown) {
			isShown=false;
			
			// Hiding fades over 0.3 s and showing over 0.5 s.
			twnAll.duration=0.3f;
			twnAll.PlayReverse();
			
			currentSkillType=null;
			currentLevel=-1;
			
			GameManager.instance.targetLock.Hide();
		}
	}
	
	public void Show(string skillType) {//ask if should show everytime this instance is called. This is due to sometimes the multiplier needs to refresh itself, such as when swapping skills.
		if (!isShown) {
			isShown=true;
			twnAll.duration=0.5f;
			twnAll.PlayFromStart();
			
			GameManager.instance.targetLock.SetLevel(0,skillType=="throw");
		}
		
		if (currentSkillType!=skillType) {
			currentSkillType=skillType;
			currentLevel=-1;
			imgIcon.sprite=Resources.Load<Sprite>("Prefabs/GUI/SkillTypes/"+skillType) as Sprite;//must not cache the sprite, since we need to modify its texture at runtime in game
			imgIcon.SetNativeSize();
		}
	}
	
	public void SetText(string str) {
		txt.text=str;
	}
	
	/// <summary>
	/// Repeated calls with the same level do nothing.
	/// </summary>
	public void SetLevel(int level) {//level:1,2,3
		if (currentLevel==level) return;
		
		currentLevel=level;
		
		if (currentSkillType=="throw") {
			// A background alpha of 0 marks the throw bar as not yet set up. The non-throw branch
			// sets it to 0, so returning to throw runs this setup again.
			if (imgL1BG.color.a==0) {//not used at all before; every tween is disabled at first
				imgL1BG.SetAlpha(1);
				twnL1.PlayFromStart();
				
				twnT1.PlayFromStart();
				imgT2.SetAlpha(0);
				twnT2.enabled=false;
				imgT3.SetAlpha(0);
				twnT3.enabled=false;
				
				imgL2.SetAlpha(0);
				twnL2.enabled=false;
				imgL3.SetAlpha(0);
				twnL3.enabled=false;
			}
			
			// The bar grows linearly with level/maxMult, e.g. a ratio of 0.5 gives 527 + 199 × 0.5
			// = 626.5.
			float widthMult=minL1+(maxL1-minL1)*(level/GameManager.instance.char0.skillDataSmall.maxMult);
			imgL1.rectTransform.sizeDelta=new Vector2(widthMult,imgL1.rectTransform.sizeDelta.y);
			
			// Pads to two digits, e.g. 7 gives "x07" and 12 gives "x12".
			SetText("x"+(level<10?"0":string.Empty)+level);
			
			GameManager.instance.targetLock.SetLevel(level/GameManager.instance.char0.skillDataSmall.maxMult,true);//this is a count down timer for throw type
		} else {
			GameManager.instance.targetLock.SetLevel(level,false);
			
			imgL1.rectTransform.sizeDelta=new Vector2(minL1,imgL1.rectTransform.sizeDelta.y);
			
			SetText(string.Empty);
			
			imgL1BG.SetAlpha(0);
			// The bars stack: level 2 leaves L1 on and level 3 leaves L1 and L2 on. Only the
			// matching text is kept. Other levels change nothing here.
			switch (level) {
				case 1:
				twnL1.PlayFromStart();
				
				twnT1.PlayFromStart();
				imgT2.SetAlpha(0);
				twnT2.enabled=false;
				imgT3.SetAlpha(0);
				twnT3.enabled=false;
				
				imgL2.SetAlpha(0);
				imgL3.SetAlpha(0);
				twnL2.enabled=false;
				twnL3.enabled=false;
				break;
				case 2:
				twnL2.PlayFromStart();
				
				twnT2.PlayFromStart();
				imgT1.SetAlpha(0);
				twnT1.enabled=false;
				imgT3.SetAlpha(0);
				twnT3.enabled=false;
				
				imgL3.SetAlpha(0);
				twnL3.enabled=false;
				break;
				case 3:
				twnL3.PlayFromStart();
				
				twnT3.PlayFromStart();
				imgT1.SetAlpha(0);
				twnT1.enabled=false;
				imgT2.SetAlpha(0);
				twnT2.enabled=false;
				break;
			}
		}
	}
}
