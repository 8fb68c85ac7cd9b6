/*
 * Turns one parsed Skills.json entry into a flat settings object whose fields mirror the entry's
 * keys one for one. FromJson is the only builder. It creates a fresh instance, reads every key by
 * the same name with ToFloat, ToBool or ToArrayFloat, and returns it, with no presence check,
 * default or shared state between calls.
 */
using LitJson;
using UnityEngine;

/// <summary>
/// One skill's settings from Skills.json ("small" and "ulti" entries). The id is read from the entry
/// itself, since FromJson only gets the value.
/// </summary>
public class SkillData {
	/// <summary>
	/// Taken from the entry's "id" key alone, so it need not match the key the entry is stored
	/// under in the file.
	/// </summary>
	public string id;
	/// <summary>"throw", "kame", "bomb", "shield" or "break"; upper-cased first letter names an AttackBoxType.</summary>
	public string type;
	public float mana;
	public float cooldown;
	public float damage;
	public float maxMult;
	public float multPerSec;
	public bool isInstant;
	public bool isInstantMax;
	public bool isTeleport;
	public bool canBeamPierceShield;
	public bool carryOwner;
	public float rayHeight;
	public float safeCastOffset;
	public float castTime;
	public float fireFinishingTime;
	public bool isFireFinishingTimeMult;
	public bool waitForFireEvent;
	public float spread;
	public float spreadPerMult;
	public float moveSpeed;
	public float transformDur;
	public float burnMana;
	public bool trackable;
	public Vector3 prelaunchOffset;
	public bool canKnockdown;
	public bool forceCrit;
	public bool knockdownCrit;
	public bool addsOwnerUltiCharge;
	public float vampireRate;
	public float vampireChance;
	public float vampireRateT;
	public float vampireChanceT;

	/// <summary>
	/// Every key is read with no fallback, so a field added here needs its key present in every
	/// skill entry of the data.
	/// </summary>
	public static SkillData FromJson(JsonData data) {
		SkillData sd = new SkillData();
		sd.id = data["id"].ToString();
		sd.type = data["type"].ToString();
		sd.mana = data["mana"].ToFloat();
		sd.cooldown = data["cooldown"].ToFloat();
		sd.damage = data["damage"].ToFloat();
		sd.maxMult = data["maxMult"].ToFloat();
		sd.multPerSec = data["multPerSec"].ToFloat();
		sd.isInstant = data["isInstant"].ToBool();
		sd.isInstantMax = data["isInstantMax"].ToBool();
		sd.isTeleport = data["isTeleport"].ToBool();
		sd.canBeamPierceShield = data["canBeamPierceShield"].ToBool();
		sd.carryOwner = data["carryOwner"].ToBool();
		sd.rayHeight = data["rayHeight"].ToFloat();
		sd.safeCastOffset = data["safeCastOffset"].ToFloat();
		sd.castTime = data["castTime"].ToFloat();
		sd.fireFinishingTime = data["fireFinishingTime"].ToFloat();
		sd.isFireFinishingTimeMult = data["isFireFinishingTimeMult"].ToBool();
		sd.waitForFireEvent = data["waitForFireEvent"].ToBool();
		sd.spread = data["spread"].ToFloat();
		sd.spreadPerMult = data["spreadPerMult"].ToFloat();
		sd.moveSpeed = data["moveSpeed"].ToFloat();
		sd.transformDur = data["transformDur"].ToFloat();
		sd.burnMana = data["burnMana"].ToFloat();
		sd.trackable = data["trackable"].ToBool();
		// The array's first three values become x, y and z. If the returned array has fewer than
		// three, the indexing below throws IndexOutOfRangeException and no SkillData is returned;
		// values past the third are ignored.
		float[] offset = data["prelaunchOffset"].ToArrayFloat();
		sd.prelaunchOffset = new Vector3(offset[0], offset[1], offset[2]);
		sd.canKnockdown = data["canKnockdown"].ToBool();
		sd.forceCrit = data["forceCrit"].ToBool();
		sd.knockdownCrit = data["knockdownCrit"].ToBool();
		sd.addsOwnerUltiCharge = data["addsOwnerUltiCharge"].ToBool();
		sd.vampireRate = data["vampireRate"].ToFloat();
		sd.vampireChance = data["vampireChance"].ToFloat();
		sd.vampireRateT = data["vampireRateT"].ToFloat();
		sd.vampireChanceT = data["vampireChanceT"].ToFloat();
		return sd;
	}
}
