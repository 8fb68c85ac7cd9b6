/*
 * Runs one enemy or item node on a galaxy map and the arrow links from it to its next nodes. In
 * the editor, OnValidate either shows a consumable sprite or picks a random hero from the flagged
 * heroes and classes while avoiding heroes on nearby sibling nodes. It then caps upgrade and fills
 * the read-only power and AI fields through RefreshPowerRating. At runtime, LinkToNextNodes builds
 * the links dictionary and registers this node in each target's prevNodes, and UpdateLinks needs
 * that dictionary first. Link sprites come from the form's planetData lists, keyed "from:to" by
 * node names. A red*0.8 arrow colour marks a blocked link, and CheckUnavailable spreads that block
 * forward through the graph.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using LitJson;

public class GalaxyEnemyNode : MonoBehaviour
{
	/// <summary>
	/// Each state maps to one link sprite in SetLinkState; Past marks a link on the current path.
	/// </summary>
	public enum LinkState
	{
		Available,
		Finished,
		Past
	}

	/// <summary>
	/// When set to anything but NONE, OnValidate shows the consumable sprite and clears heroId, so
	/// the hero, power and AI logic is skipped.
	/// </summary>
	[Tooltip("Item Id is top priority, leave this empty to spawn a hero.")]
	public NodeItem itemId;
	public int itemQuantity = 1;
	public bool isAwaken = true;

	[Header(">> HERO STATS")]
	public bool isBoss;
	/// <summary>
	/// OnValidate caps upgrade by level: with level 2 and upgrade 35, 35/10 = 3 &gt; 2, so upgrade
	/// becomes (2+1)*10-1 = 29.
	/// </summary>
	[Range(0, 5)] public int level;
	[Range(0, 50)] public int upgrade;
	[ReadOnly] public int powerRating;

	[Header(">> RANDOM HERO")]
	[EnumFlags] [SerializeField]
	public HeroId heroes;
	[EnumFlags] [SerializeField]
	public HeroClass classes;
	[ReadOnly] public string heroId;

	[Header(">> AI")]
	[Header("-1: default; 0 -> 5: increasing difficulty")]
	[Range(-1, 5)] public int aiLevel = -1;
	[Header("-1: default; 0: false; 1: true")]
	[Range(-1, 1)] public int canKnockdown = -1;
	[Range(-1, 1)] public int canUseHeavy = -1;
	[Range(-1, 1)] public int canDefMultiKnockdown = -1;
	[Range(-1, 1)] public int canUseMultiKnockdown = -1;
	[Range(-1, 1)] public int canUseShield = -1;
	[Range(-1, 1)] public int canUseSkill1 = -1;
	[Range(-1, 1)] public int canUseSkill2 = -1;
	[Range(-1, 1)] public int canUseSkill3 = -1;
	/// <summary>
	/// These underscore fields are the resolved results that RefreshPowerRating writes.
	/// </summary>
	[ReadOnly] public int _aiLevel;
	[ReadOnly] public bool _canKnockdown;
	[ReadOnly] public bool _canUseHeavy;
	[ReadOnly] public bool _canDefMultiKnockdown;
	[ReadOnly] public bool _canUseMultiKnockdown;
	[ReadOnly] public bool _canUseShield;
	[ReadOnly] public bool _canUseSkill1;
	[ReadOnly] public bool _canUseSkill2;
	[ReadOnly] public bool _canUseSkill3;

	[Header(">> MISC")]
	public GalaxyEnemyNode[] nextNodes;
	public Image xMark;
	public Image imgAvatar;
	public Image imgAvatarBorder;
	public Transform currentPathLink;
	public Image imgCore;
	public StarList starList;
	/// <summary>
	/// Keyed by target node, with the spawned arrow transform as value; LinkToNextNodes replaces
	/// the dictionary on each call.
	/// </summary>
	public Dictionary<GalaxyEnemyNode, Transform> links;

	private List<GalaxyEnemyNode> _prevNodes;
	/// <summary>
	/// Created on first read and filled by predecessors' LinkToNode calls, so it never returns
	/// null.
	/// </summary>
	[HideInInspector] public List<GalaxyEnemyNode> prevNodes
	{
		get { return _prevNodes ?? (_prevNodes = new List<GalaxyEnemyNode>()); }
		set { _prevNodes = value; }
	}

	public TweenAlpha twnAlpha_reward;
	public TweenPosition twnPos_reward;

	private void OnValidate()
	{
		if (itemId != NodeItem.NONE)
		{
			imgAvatar.sprite = Resources.Load<Sprite>("Prefabs/GUI/Equip/Consumable/" + itemId);
			heroId = null;
		}
		else
		{
			// Each config is loaded only while still null, and later validations reuse the loaded
			// data.
			if (ConfigManager.CONFIG_AI == null) ConfigManager.CONFIG_AI = ConfigManager.LoadConfig("AI");
			if (ConfigManager.CONFIG_CHARACTERS == null) ConfigManager.CONFIG_CHARACTERS = ConfigManager.LoadConfig("Characters");
			if (ConfigManager.CONFIG_Game == null) ConfigManager.CONFIG_Game = ConfigManager.LoadConfig("Game");
			if (ConfigManager.CONFIG_Upgrades == null) ConfigManager.CONFIG_Upgrades = ConfigManager.LoadConfig("Upgrades");
			
			// selectedTypes holds positions, not flag values, counted in the order Enum.GetValues
			// returns the members: if the second member's flag is set, 1 is added.
			int e = 0; List<int> selectedTypes = new List<int>();
			foreach (HeroClass v in Enum.GetValues(typeof(HeroClass)))
			{
				if ((classes & v) != 0) selectedTypes.Add(e);
				e++;
			}

			List<string> selected = new List<string>(); e = 0;
			foreach (HeroId v in Enum.GetValues(typeof(HeroId)))
			{
				if ((heroes & v) != 0 && selectedTypes.Contains(ConfigManager.CONFIG_CHARACTERS[v.ToString()]["type"].ToInt())) selected.Add(v.ToString());
				e++;
			}
			// With no eligible hero, heroId and the avatar keep their previous values.
			if (selected.Count > 0)
			{
				//try to avoid repeating nearby heroes
				if (selected.Count > 1)
				{
					List<string> prevHeroes = new List<string>();
					int current = -1; e = 0;
					// e counts only the other nodes that have a hero, so current becomes this
					// node's slot among them; once current is set, three more heroes are collected
					// and the fourth triggers the break.
					foreach (GalaxyEnemyNode v in transform.parent.GetComponentsInChildren<GalaxyEnemyNode>())
					{
						if ((object)v == this) current = e;
						else
						{
							if (!string.IsNullOrEmpty(v.heroId))
							{
								if (current >= 0 && e > current + 2) break;
								else
								{
									prevHeroes.Add(v.heroId);
									e++;
								}
							}
						}
					}

					// This drops the two heroes before this node and the three after it: with
					// current 5, removal covers indices 3 to 7.
					for (int e1 = Mathf.Clamp(current - 2, 0, prevHeroes.Count - 1); e1 < prevHeroes.Count; e1++)
					{
						// Removal stops once one candidate remains, so the pick below always has a
						// hero to choose.
						if (selected.Count > 1) selected.Remove(prevHeroes[e1]);
					}
				}
			
				// The integer overload of Random.Range excludes its upper bound, so every index in
				// selected can be drawn.
				heroId = selected[UnityEngine.Random.Range(0, selected.Count)];
				imgAvatar.sprite = Resources.Load<Sprite>("Prefabs/GUI/Avatar/Square/" + heroId);
			}

			if (upgrade / 10 > level) upgrade = (level + 1) * 10 - 1;
			RefreshPowerRating();
		}
	}

	/// <summary>
	/// Fills the power rating and AI flags only for hero nodes. The derived level is clamp(level +
	/// upgrade/5, 0, 5): level 1 with upgrade 12 gives 1 + 2 = 3, which then indexes DifLevel
	/// unless aiLevel overrides it.
	/// </summary>
	public void RefreshPowerRating()
	{
		if (!string.IsNullOrEmpty(heroId))
		{
			powerRating = ConfigManager.GetPowerRatingAi(heroId, upgrade, level);

			int _lv = Mathf.Clamp(level + upgrade / 5, 0, 5);
			_aiLevel = aiLevel == -1 ? _lv : aiLevel;
			_canKnockdown = canKnockdown == -1 ? ConfigManager.CONFIG_AI["DifLevel"][_aiLevel]["canKnockdown"].ToBool() : (canKnockdown == 0 ? false : true);
			_canUseHeavy = canUseHeavy == -1 ? ConfigManager.CONFIG_AI["DifLevel"][_aiLevel]["canUseHeavy"].ToBool() : (canUseHeavy == 0 ? false : true);
			_canDefMultiKnockdown = canDefMultiKnockdown == -1 ? ConfigManager.CONFIG_AI["DifLevel"][_aiLevel]["canDefMultiKnockdown"].ToBool() : (canDefMultiKnockdown == 0 ? false : true);
			_canUseMultiKnockdown = canUseMultiKnockdown == -1 ? ConfigManager.CONFIG_AI["DifLevel"][_aiLevel]["canUseMultiKnockdown"].ToBool() : (canUseMultiKnockdown == 0 ? false : true);
			_canUseShield = canUseShield == -1 ? ConfigManager.CONFIG_AI["DifLevel"][_aiLevel]["canUseShield"].ToBool() : (canUseShield == 0 ? false : true);
			_canUseSkill1 = canUseSkill1 == -1 ? ConfigManager.CONFIG_AI["DifLevel"][_aiLevel]["canUseSkill1"].ToBool() : (canUseSkill1 == 0 ? false : true);
			_canUseSkill2 = canUseSkill2 == -1 ? ConfigManager.CONFIG_AI["DifLevel"][_aiLevel]["canUseSkill2"].ToBool() : (canUseSkill2 == 0 ? false : true);
			_canUseSkill3 = canUseSkill3 == -1 ? ConfigManager.CONFIG_AI["DifLevel"][_aiLevel]["canUseSkill3"].ToBool() : (canUseSkill3 == 0 ? false : true);
		}
	}

	/// <summary>
	/// The star list is created on demand only when level is above 0. Once it exists, it is shown
	/// for any level.
	/// </summary>
	public void ShowLevel()
	{
		if (!string.IsNullOrEmpty(heroId))
		{
			if (starList == null && level > 0)
			{
				GameObject o = Instantiate(Resources.Load("Prefabs/GUI/StarList") as GameObject);
				starList = o.GetComponent<StarList>();
				o.transform.SetParent(imgAvatarBorder.transform);
				o.transform.localScale = Vector3.one * 3;
				o.transform.localPosition = new Vector3(0, 200, 0);
			}

			if (starList != null) starList.Show(level);
		}
	}

	/// <summary>
	/// Creates the X mark under the avatar on first show. Instant mode sets half alpha and full
	/// scale directly; otherwise the mark's tweens play. Hiding also resets the core colour to
	/// white, undoing the grey set by CheckUnavailable.
	/// </summary>
	public void ShowXMark(bool isShown = true, bool instant = true)
	{
		if (isShown)
		{
			if (xMark == null)
			{
				xMark = Instantiate(Resources.Load<GameObject>("Prefabs/GUI/Galaxy/XMark")).GetComponent<Image>();
				xMark.transform.SetParent(imgAvatar.transform);
				xMark.transform.ZeroToParent(true, true, true);
			}
			xMark.gameObject.SetActive(true);

			if (!instant)
			{
				UITweener[] tweeners = xMark.GetComponentsInChildren<UITweener>();
				Utils.PlayTweens(tweeners, true, true, true);
			}
			else
			{
				xMark.SetAlpha(0.5f);
				xMark.transform.localScale = Vector3.one;
			}
		}
		else
		{
			if (xMark != null) xMark.gameObject.SetActive(false);
			imgCore.color = Color.white;
		}
	}

	private void Awake()
	{
		// The node needs a child named "Core" with an Image, or this throws.
		imgCore = transform.Find("Core").GetComponent<Image>();

		if (isBoss)
		{
			GameObject wings = Instantiate(Resources.Load<GameObject>("Prefabs/GUI/Galaxy/Wings"));
			wings.transform.SetParent(imgAvatarBorder.transform);
			wings.transform.ZeroToParent(true, true, false);
			// Sibling index 0 places the wings first under the border, so they draw behind its
			// other children.
			wings.transform.SetSiblingIndex(0);
		}
	}

	/// <summary>
	/// Builds a fresh links dictionary and one arrow per next node. With needInitLinks, each
	/// "from:to" pair is added to planetData["links"] only if it is not there yet.
	/// </summary>
	public void LinkToNextNodes(bool needInitLinks = false)
	{
		links = new Dictionary<GalaxyEnemyNode, Transform>();
		if (nextNodes != null)
		{
			for (int e = 0; e < nextNodes.Length; e++)
			{
				LinkToNode(nextNodes[e]);
				if (needInitLinks && !GUIManager.instance.formGalaxy.planetData["links"].ContainsString(name + ":" + nextNodes[e].name))
					GUIManager.instance.formGalaxy.planetData["links"].Add(name + ":" + nextNodes[e].name);
			}
		}
	}

	/// <summary>
	/// The link to currentNode becomes Past and white. Every other outgoing link turns red*0.8,
	/// which marks it blocked, and the block is then pushed down the graph.
	/// </summary>
	public void UpdateLinks(GalaxyEnemyNode currentNode)
	{
		foreach (KeyValuePair<GalaxyEnemyNode, Transform> v in links)
		{
			if (v.Key == currentNode)
			{
				SetLinkState(currentNode, LinkState.Past);
				SetLinkColor(Color.white, currentNode);
			}
			else SetLinkColor(Color.red * 0.8f, v.Key);
		}

		CheckLinkedUnavailable(this);
	}

	/// <summary>
	/// Depth first, each node is checked before its own successors, so blocks set upstream are
	/// visible downstream. The nextNodes graph must not contain a cycle, or this recursion never
	/// ends.
	/// </summary>
	public static void CheckLinkedUnavailable(GalaxyEnemyNode node)
	{
		foreach (KeyValuePair<GalaxyEnemyNode, Transform> v in node.links)
		{
			v.Key.CheckUnavailable();
			CheckLinkedUnavailable(v.Key);
		}
	}

	/// <summary>
	/// With a current-path link, only that arrow stays white and animated. Otherwise the node stays
	/// reachable if any predecessor's arrow into it is not red*0.8. If none is, the core greys and
	/// all outgoing arrows turn red and stop.
	/// </summary>
	public void CheckUnavailable()
	{
		if (links != null)
		{
			if (currentPathLink != null)
			{
				foreach (Transform v in links.Values)
				{
					v.GetComponentInChildren<Image>().color = (v != currentPathLink) ? Color.red * 0.8f : Color.white;
					v.GetComponentInChildren<Animator>().speed = (v != currentPathLink) ? 0 : 1;
				}
			}
			else if (prevNodes != null)
			{
				bool isAvailable = false;
				foreach (GalaxyEnemyNode v in prevNodes)
				{
					// This compares exact colours, so it relies on blocked arrows being set to
					// exactly Color.red * 0.8f.
					if (v.links[this].GetComponentInChildren<Image>().color != Color.red * 0.8f)
					{
						isAvailable = true;
						break;
					}
				}
				if (!isAvailable)
				{
					imgCore.color = Color.grey;
					foreach (Transform v in links.Values)
					{
						v.GetComponentInChildren<Image>().color = Color.red * 0.8f;
						v.GetComponentInChildren<Animator>().speed = 0;
					}
				}
			}
		}
	}

	/// <summary>
	/// Registers this node as a predecessor of the target, then spawns an arrow at this node
	/// rotated toward the target. The links dictionary must already exist.
	/// </summary>
	public void LinkToNode(GalaxyEnemyNode node)
	{
		if (!node.prevNodes.Contains(this)) node.prevNodes.Add(this);

		Transform link = Instantiate(GUIManager.instance.formGalaxy.prefabArrow).transform;
		links.Add(node, link);

		link.SetParent(transform.parent);
		link.localScale = Vector3.one;
		// Taking the first enemy's sibling index puts the arrow before the enemy nodes, so it
		// draws beneath them.
		link.SetSiblingIndex(GUIManager.instance.formGalaxy.enemies[0].transform.GetSiblingIndex());
		link.position = transform.position;
		link.transform.rotation = Quaternion.Euler(0, 0, Utils.Get2DRotationToward(node.transform.position, transform.position));

		Image img = link.GetComponentInChildren<Image>(); img.transform.localPosition = Vector3.zero;
		// Width equals the local distance between the two nodes, so the arrow spans exactly from
		// this node to the target.
		img.rectTransform.sizeDelta = new Vector2(Vector2.Distance(transform.localPosition, node.transform.localPosition), img.rectTransform.sizeDelta.y);

		JsonData pd = GUIManager.instance.formGalaxy.planetData;
		LinkState state = LinkState.Available;
		// Membership in currentPath wins over pastLinks, and only that case records
		// currentPathLink.
		bool containFinished = pd["pastLinks"].ContainsString(name + ":" + node.name);
		bool containCurrenPath = pd["currentPath"].ContainsString(name + ":" + node.name);
		if (containCurrenPath) { state = LinkState.Past; currentPathLink = link; }
		else if (containFinished) state = LinkState.Finished;

		SetLinkState(node, state);
	}

	public void SetLinkState(GalaxyEnemyNode node, LinkState state)
	{
		// Throws if node is not a key in links.
		Image img = links[node].GetComponentInChildren<Image>();
		switch (state)
		{
			case LinkState.Available: img.sprite = Resources.Load<Sprite>("Prefabs/GUI/Galaxy/LinkAvailable"); break;
			case LinkState.Finished: img.sprite = Resources.Load<Sprite>("Prefabs/GUI/Galaxy/LinkFinished"); break;
			case LinkState.Past: img.sprite = Resources.Load<Sprite>("Prefabs/GUI/Galaxy/LinkPast"); break;
		}
	}

	public void SetLinkColor(Color c, GalaxyEnemyNode toNode)
	{
		links[toNode].GetComponentInChildren<Image>().color = c;
		// Only the blocked colour red*0.8 stops the arrow's animator; any other colour restores
		// speed 1.
		if (c == Color.red * 0.8f) links[toNode].GetComponentInChildren<Animator>().speed = 0;
		else links[toNode].GetComponentInChildren<Animator>().speed = 1;
	}

	public void PlayAnimRewardItem()
	{
		// Spawns a half-transparent copy of the avatar at the reward tween's position and scale,
		// then restarts both reward tweens.
		Image img = new GameObject().AddComponent<Image>();
		img.transform.SetParent(twnPos_reward.transform.parent);
		img.transform.localScale = twnPos_reward.transform.localScale;
		img.transform.position = twnPos_reward.transform.position;
		img.sprite = imgAvatar.sprite;
		img.rectTransform.sizeDelta = imgAvatar.rectTransform.sizeDelta;
		img.SetAlpha(0.5f);

		twnAlpha_reward.PlayFromStart(); twnPos_reward.PlayFromStart();
	}
}
