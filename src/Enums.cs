/// <summary>
/// The steps a tutorial dialog can wait for; a dialog's "action" in Game.json names one of them.
/// </summary>
public enum TutorialAction {
	None,
	SelectControl,
	MoveForward,
	MoveBackward,
	MoveUp,
	MoveDown,
	AttackMelee,
	ApproachMelee,
	Hit3Times,
	SelectSkill1,
	SelectSkill2,
	SelectSkill3,
	FireSkill1Quick,
	FireSkill1Full,
	FireSkill2Full,
	FireSkill3Full,
	UseFocus,
	UseBlock,
	UseShield,
	ApproachHeavy,
	UseHeavy,
	ChargeUlti,
	UseTrans,
	UseSpecialAbility
}

/// <summary>
/// The hero classes, in the order of Characters.json's "type" index.
/// </summary>
[System.Flags]
public enum HeroClass {
	FIRE = 1,
	DARK = 2,
	TOXIC = 4,
	ICE = 8,
	BLOOD = 16,
	ELECTRIC = 32
}

public enum GameType {
	Story,
	Versus,
	Training,
	Galaxy,
	Multiplayer
}

/// <summary>
/// The top keys of Equips.json.
/// </summary>
public enum EquipType {
	emblem,
	consumable
}

/// <summary>
/// A skill's "type" in Skills.json, with its first letter upper-cased.
/// </summary>
public enum AttackBoxType {
	Throw,
	Kame,
	Bomb,
	Shield,
	Break
}

public enum EventCategory {
	LevelEnds,
	LevelScore,
	TutorialFinished,
	TutorialSkipped,
	InAppSuccess,
	InAppFail,
	BuyEmblem,
	GiftReceived,
	HeroUnlocked,
	HeroAwakened,
	UpgradeStat
}

/// <summary>
/// The heroes, named as in Characters.json; flags, so a galaxy node can hold several.
/// </summary>
[System.Flags]
public enum HeroId {
	Goku = 1,
	Hulk = 2,
	Ironman = 4,
	Frieza = 8,
	GreenArrow = 16,
	Thor = 32,
	Vivi = 64,
	Krobelus = 128,
	Vegeta = 256,
	Nappa = 512
}
