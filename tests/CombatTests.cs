using System;
using System.Collections.Generic;
using Host;
using LitJson;
using UnityEngine;
using Xunit;

/// <summary>
/// The fight as the player plays it: the start of a match, melee, the three skills, heavy attack,
/// focus, shield and transformation, and the damage rules they rest on (crit, guarding, class
/// debuffs, knockdown, death). Goku (FIRE) against Thor (ELECTRIC): neighbours in the class order,
/// Goku ahead. The enemy's AI is off unless a test needs it.
/// </summary>
public class CombatTests : FightTestBase {
	void Fight(bool transUnlocked = false) {
		StartFight(hero: "Goku", enemyId: "Thor", enemyAi: false,
			save: s => s["bosses"]["Goku"]["isTransUnlocked"] = transUnlocked);
	}

	/// <summary>The player walks up (a tap on the ground short of the enemy) until the enemy is in reach.</summary>
	void WalkUp() {
		Play("tap 0.5 -1");
		RunUntil(() => !player.isDashing, 2);
	}

	static float Stat(string hero, string key) { return ConfigManager.CONFIG_CHARACTERS[hero][key].ToFloat(); }

	[Fact]
	public void AMatchStartsWithTheClassAdvantageAFilledHudAndACountdown() {
		var shown = new List<string>();
		Engine.endOfFrame += () => {
			GameManager g = GameManager.instance;
			if (g == null || g.txtWarmUpTime == null || string.IsNullOrEmpty(g.txtWarmUpTime.text)) return;
			string s = GameManager.isGameStarted ? "FIGHT" : g.txtWarmUpTime.text;
			if (shown.Count == 0 || shown[shown.Count - 1] != s) shown.Add(s);
		};
		Fight();

		Assert.Equal(new[] { "3", "2", "1", "FIGHT" }, shown);
		Assert.True(gm.charCtrl.enabled);
		Assert.Same(player, gm.charCtrl.targetBC);
		// Goku is ahead of Thor: 10% more health and 10% less damage taken, Thor the reverse
		Assert.Equal(1, ConfigManager.compareClasses(0, 5));
		Assert.Equal(Stat("Goku", "health") * Stat("Goku", "healthBonus") * 1.1f, player.maxHealth, 2);
		Assert.Equal(Stat("Thor", "health") * Stat("Thor", "healthBonus") * 0.9f, enemy.maxHealth, 2);
		Assert.Equal(0.9f, player.damageTakenMult, 3);
		Assert.Equal(1.1f, enemy.damageTakenMult, 3);
		Assert.Equal(player.maxHealth, player.health);
		Assert.Equal(Stat("Goku", "mana") * Stat("Goku", "manaBonus"), player.mana);
		Assert.Equal(Mathf.FloorToInt(player.maxHealth).ToString(), gm.charHudLeft.txtHP.text);
		Assert.Equal(Mathf.FloorToInt(enemy.maxHealth).ToString(), gm.charHudRight.txtHP.text);
		Assert.Equal("Goku", gm.charHudLeft.imgAvatar.sprite.name);
		Assert.Equal("Thor", gm.charHudRight.imgAvatar.sprite.name);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ATapOnTheEnemyInReachDashesInAndTheComboLands() {
		Fight(transUnlocked: true);
		float hp = enemy.health;
		// five units away: out of the dash's reach, the tap does nothing
		Play("tap enemy", "wait 0.3");
		Assert.Equal(-2.5f, player.transform.position.x, 2);

		WalkUp();
		Play("tap enemy");
		RunUntil(() => gm.comboHitCount >= 2, 2);
		Assert.True(enemy.health < hp);
		Assert.True(Mathf.Abs(enemy.transform.position.x - player.transform.position.x) <= 2);
		Assert.StartsWith(gm.comboHitCount + " HITS", gm.txtCombo.text);
		// each normal melee hit gives the attacker 0.02 of the ulti bar
		Assert.Equal(0.02f * gm.comboHitCount, player.ultiCharge, 3);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void EachSkillSlotChargesByHoldingOnTheEnemyAndHits() {
		Fight();
		Func<int>[] hits = { () => player.skill1totalHits, () => player.skill2totalHits, () => player.skill3totalHits };
		string[] types = { "throw", "kame", "bomb" };
		for (int slot = 0; slot < 3; slot++) {
			Assert.Equal(types[slot], ConfigManager.CONFIG_SmallSkillData[ConfigManager.CONFIG_CHARACTERS["Goku"]["small"][slot].ToString()].type);
			float hp = enemy.health, mana = player.mana;
			Play("slot " + slot, "hold enemy 1.2");
			Assert.Equal(slot, player.SelectedSkillSlot);
			Assert.Equal(types[slot], player.skillDataSmall.type);
			Assert.True(player.mana < mana, "charging costs mana");
			RunUntil(() => hits[slot]() > 0, 3);
			Assert.True(enemy.health < hp, types[slot] + " hurts");
			RunUntil(() => player.isIdle && !enemy.isKnockdown, 4);
		}
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void SwipeHeavyFocusShieldAndTransformationByTouch() {
		Fight(transUnlocked: true);
		// a swipe toward the enemy: the heavy attack dashes across and strikes
		float hp = enemy.health;
		Play("swipe right");
		Assert.True(player.isUsingHeavyAttack);
		RunUntil(() => player.totalHeavyAttackHits > 0, 1);
		Assert.True(enemy.health < hp);
		Assert.True(player.CheckSkillCoolingDown("Heavy Attack"));
		RunUntil(() => player.isIdle, 3);

		// holding on oneself focuses: mana fills far faster than it regenerates, and the ulti bar grows
		player.mana = 10;
		float ulti = player.ultiCharge, regenPerSec = player.genManaPerSec * player.maxMana;
		Play("hold self 1");
		Assert.True(player.mana > 10 + 3 * regenPerSec, "focus fills mana: " + player.mana);
		Assert.True(player.ultiCharge > ulti);
		Assert.False(player.isUsingFocus);

		// a double tap on oneself: the shield, paid with mana; no transformation below a full ulti bar
		float mana = player.mana;
		Play("doubletap self");
		Assert.InRange(player.mana, mana - player.sonicBlastData.mana, mana - player.sonicBlastData.mana + 1);
		Assert.False(player.isOnTrans);
		Assert.True(player.CheckSkillCoolingDown(player.sonicId));
		// the blast knocks the enemy in reach down
		RunUntil(() => enemy.isKnockdown, 1);
		Assert.Equal(1, player.totalShieldKnockdowns);
		// on cooldown, a second double tap does nothing even with a full bar
		player.ultiCharge = 1;
		mana = player.mana;
		Play("doubletap self");
		Assert.False(player.isOnTrans);
		Assert.True(player.mana >= mana);

		// after the cooldown, with the bar full, the shield transforms the fighter
		Play("wait " + player.sonicBlastData.cooldown);
		Play("doubletap self");
		Assert.True(player.isOnTrans);
		Assert.EndsWith(" T", player.skillDataSmall.id); // the transformed form's skill
		Assert.Equal(0, player.ultiCharge);
		Assert.True(player.currentTransDur > player.sonicBlastData.transformDur - 0.5f);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void CritsLandOnlyOnUnguardedFightersAndGuardingCostsMana() {
		Fight();
		WalkUp();
		AttackBox fist = player.attackBoxes[0];
		Func<float> hit = () => {
			float before = enemy.health;
			fist.ProcessCollision(enemy.hitBox, enemy.transform.position);
			return before - enemy.health;
		};
		Action busy = () => {
			RunUntil(() => enemy.isIdle && !enemy.isStunned, 2);
			enemy.UseSkillFocus();
			host.Frames(1);
			Assert.False(enemy.isBlocking);
		};

		// unguarded (focusing): a crit multiplies the damage by critMult
		player.critRate = 0;
		busy();
		float plain = hit();
		player.critRate = 1;
		busy();
		float crit = hit();
		Assert.Equal(1, player.totalCrits);
		Assert.InRange(crit, plain * player.critMult - 1, plain * player.critMult + 1);

		// guarded (idle): no crit, half the damage, the rest paid from the mana bar
		RunUntil(() => enemy.isIdle, 2);
		enemy.mana = enemy.maxMana;
		float guarded = hit();
		Assert.Equal(1, player.totalCrits);
		Assert.InRange(guarded, plain / 2 - 1, plain / 2 + 1);
		Assert.InRange(enemy.maxMana - enemy.mana, plain / enemy.maxHealth * 0.5f * enemy.maxMana - 0.5f, plain / enemy.maxHealth * 0.5f * enemy.maxMana + 0.5f);
		// with no mana left, the guard gives way: full damage
		RunUntil(() => enemy.isIdle, 2);
		enemy.mana = 0;
		Assert.InRange(hit(), plain - 1, plain + 1);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ABloodLustPunchOnAGuardingFighterIsBlocked() {
		StartFight(GameType.Training, "GreenArrow", "Thor", enemyAi: false);
		player.ultiCharge = 1;
		Play("doubletap self");
		Assert.True(player.isBloodLust);
		WalkUp();
		RunUntil(() => enemy.isIdle, 2);
		Play("tap enemy", "wait 0.5");
		Assert.Equal(1, enemy.totalHandBlocks);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AClassDebuffStacksByLevelTicksAndWearsOff() {
		Fight();
		WalkUp();
		// the shield always applies the owner's class debuff (FIRE: Burn) at its top level
		Play("doubletap self");
		RunUntil(() => enemy.currentDebuffDur > 0, 1);
		Assert.Equal("Burn", enemy.currentDebuffType);
		Assert.Equal(3, enemy.currentDebuffLevel);
		Assert.Equal("BURNED <color=yellow>x3</color>", enemy.hud.txtDebuff.text);
		// a weaker level does not replace it
		enemy.SetDebuff(1, "Burn");
		Assert.Equal(3, enemy.currentDebuffLevel);

		// it burns over time, but never kills
		float hp = enemy.health;
		Play("wait 0.5");
		Assert.True(enemy.health < hp);
		enemy.health = 3;
		Play("wait 0.5");
		Assert.Equal(ConfigManager.minDoThealth, enemy.health);
		Assert.False(enemy.isDead);

		// it wears off after its duration; the level drops so any debuff takes again
		RunUntil(() => enemy.currentDebuffDur <= 0, 4);
		Assert.Equal(0, enemy.currentDebuffLevel);
		hp = enemy.health;
		Play("wait 0.5");
		Assert.True(enemy.health >= hp);
		enemy.SetDebuff(1, "Burn");
		Assert.Equal(1, enemy.currentDebuffLevel);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AKnockedDownFighterLiesDownThenRecoversAndCanShieldOnlyAtTheEnd() {
		Fight();
		// a fully charged beam knocks the enemy down
		Play("slot 1", "hold enemy 1.5");
		RunUntil(() => enemy.isKnockdown, 2);
		enemy.UseSkillFocus();
		Assert.False(enemy.isUsingFocus);

		RunUntil(() => !enemy.isKnockdownFlying, 2);
		Assert.True(enemy.isKnockdown);
		Assert.Equal(enemy.hitBoxKnockdown.size, enemy.hitBox.size);
		float mana = enemy.mana;
		enemy.UseSkillSonicBlast();
		Assert.True(enemy.mana >= mana, "no shield early in the recovery");
		RunUntil(() => enemy.currentKnockdownRecoverTime < 0.25f, 2);
		Assert.True(enemy.isKnockdown);
		mana = enemy.mana;
		enemy.UseSkillSonicBlast();
		Assert.True(enemy.mana < mana, "the shield in the last quarter of the recovery");

		RunUntil(() => !enemy.isKnockdown, 1);
		host.Frames(2);
		Assert.Equal(enemy.hitBoxStand.size, enemy.hitBox.size);
		Assert.True(enemy.isIdle);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheKillingHitEndsTheRound() {
		Fight();
		WalkUp();
		enemy.health = 20;
		Play("tap enemy");
		RunUntil(() => enemy.isDead, 2);
		Assert.Equal(0, enemy.health);
		Assert.Equal("", gm.charHudRight.txtHP.text);
		Assert.Equal(1, gm.char0Score);
		Assert.False(gm.isBothAlive);
		Assert.False(gm.charCtrl.enabled);
		Assert.True(enemy.isKnockdown);
		// nobody takes damage any more
		float hp = player.health;
		player.TakeHit(100, enemy.attackBoxes[0], player.transform.position);
		Assert.Equal(hp, player.health);
		// a one-round match: after the end delay the player is the winner
		RunUntil(() => gm.isGameEnded, GameManager.gameEndDelay * 2);
		Assert.Equal(0, gm.gameWinner);
		Assert.Empty(Engine.exceptions);
	}
}
