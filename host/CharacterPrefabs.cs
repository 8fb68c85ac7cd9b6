using System;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Host {
	/// <summary>
	/// The fighters (Prefabs/Characters/&lt;hero id&gt;, one for every hero in Configs/Characters) and the
	/// charge glows BaseCharacter loads for them (Prefabs/Effects/Charges/&lt;skill id&gt;), as blank
	/// placeholders holding what BaseCharacter, its subclasses and AttackBox look up or are wired to.
	///
	/// A fighter: the root, named the hero id, holds the hero's own class (Goku, Vegeta, Nappa) or
	/// BaseCharacter, and its body BoxCollider2D (hitBox: AttackBox finds the fighter on the collider's
	/// object). Under it: "Anim" (the Animator with the shared placeholder controller, BaseCharEvent
	/// for the animation events, the hover tween twnFly, the bone path Bip001/Bip001 Pelvis/Bip001
	/// Spine/Bip001 Spine1 with the mounts, SpriteFace with Glasses), "AnimCharge" (a disabled
	/// Animator), "ClickBox" (layer Clickable), the standing and knocked-down hit box shapes, the five
	/// melee AttackBoxes (combo hits 0-4; the fifth is the one rage forces to crit), "ABHeavyAttack"
	/// (a Heavy hit, on only while the heavy attack dashes), the boxes' owner, the hard points, mounts
	/// and effects, and for the heroes whose form is melee (isTransMelee) the five slash holders with
	/// the slash prefab. Wire fills the rest.
	///
	/// The controller's graph (idle = IdleStay when HeightLevel is 0, IdleFly above):
	/// - idle: UseThrow/UseDisc → KiBlast_charge, UseKame → Kame_charge, UseBomb → SpiritBomb_charge,
	///   Focus → PowerUp_pre → (end) PowerUp_channel; FocusEnd → idle.
	/// - DashForward/Backward/Up/Down (played by the code, looping): dashFinish → idle.
	/// - Attack → Attack1 → Attack2 → Attack3 → idle, each at its end: one tap is a five-hit combo,
	///   OnAttack(0..3) and a second OnAttack(4) in Attack3. AttackT..AttackT3 the same (transformed).
	/// - AttackHeavy (played, looping through the heavy dash): AttackHeavyEnd → idle.
	/// - KiBlast_charge: FireSkill with FireSkillIndex 0 → KiBlast_fireR, 1 → KiBlast_fireL;
	///   CancelCharging → idle. KiBlast_fireL/R: OnFire(hand), OnFinish1Throw (the volley's next shot,
	///   whose UseThrow → KiBlast_charge), idle at the end.
	/// - Kame_charge: FireSkill or FireSkillPre → Kame_fire_pre (OnFire(0)) → Kame_fire_channel
	///   (looping, OnFinishKameFire); FireSkillDone → idle. CancelCharging → idle.
	/// - SpiritBomb_charge: FireSkill → SpiritBomb_fire (OnFire(0), OnLaunchBombFinish), idle at the
	///   end; CancelCharging → idle.
	/// - From any state (not while knocked down or dead): GetHit with HitIndex 0-4 → GetHit0..4,
	///   GetHitHeavy → GetHitHeavy, each back to idle at its end; GetHitKnockdown → KnockdownFly
	///   (OnKnockdownStart); CancelAllToIdle → idle.
	/// - KnockdownFly: KnockdownFlyEnd → Knockdown (OnKnockdownStart, OnKnockdownEnd; held);
	///   Knockdown: KnockdownRecover → idle (not when IsDead), GetHit with HitIndex -2 → Knockdown.
	/// - Block (played; OnBlockEnd before BlockEnd can come): BlockEnd → idle, idle at the end.
	/// Fire clips leave at their end whether FireSkillDone came or not (taking it when it did), so a
	/// throw's short finishing time can't cut its OnFinish1Throw.
	/// </summary>
	public static class CharacterPrefabs {
		static RuntimeAnimatorController controller;

		static CharacterPrefabs() {
			// set by the code or by GameManager when the fighter is spawned
			foreach (string f in new[] { "hud", "objBombTarget", "twnAlpha_Landing", "objEmblem", "aimTargetObj", "currentBomb",
				"skillMediumProjectile", "currentHardPoint", "effectDebuff", "abShieldChar", "asChargeUp", "asFocus", "dashContainer" })
				Wire.Rule("BaseCharacter." + f, "-");
			// optional (null-checked) parts a blank model has none of: a separate transformed mesh, the
			// unused ulti box; the transformed melee slashes only for the heroes whose form is melee
			foreach (string f in new[] { "transMesh", "oriMesh", "ultiAB", "attackSlashesTContainer", "prefabTransMeleeSlash" })
				Wire.Rule("BaseCharacter." + f, "-");
		}

		public static void Register() {
			using (JsonDocument heroes = Config("Characters"))
			using (JsonDocument skills = Config("Skills")) {
				JsonElement small = skills.RootElement.GetProperty("small");
				foreach (JsonProperty hero in heroes.RootElement.EnumerateObject()) {
					string id = hero.Name;
					bool transMelee = hero.Value.TryGetProperty("isTransMelee", out JsonElement tm) && tm.ValueKind == JsonValueKind.True;
					// a slot whose skill has a transformed form (" T") switches to it after the transformation
					bool[] transSlots = hero.Value.GetProperty("small").EnumerateArray().Select(s => small.TryGetProperty(s.GetString() + " T", out _)).ToArray();
					Resources.RegisterPrefab("Prefabs/Characters/" + id, () => BuildHero(id, transMelee, transSlots));
				}
				// the small skills that are charged (CreateMediumCharge: throw, kame, disc, bomb)
				foreach (JsonProperty skill in small.EnumerateObject()) {
					string type = skill.Value.GetProperty("type").GetString();
					if (type != "throw" && type != "kame" && type != "disc" && type != "bomb") continue;
					string id = skill.Name;
					Resources.RegisterPrefab("Prefabs/Effects/Charges/" + id, () => BuildCharge(id));
				}
			}
		}

		static JsonDocument Config(string name) {
			return JsonDocument.Parse(Resources.Load<TextAsset>("Configs/" + name).ToString());
		}

		// ---- the fighter ----

		static GameObject BuildHero(string id, bool transMelee, bool[] transSlots) {
			Type script = typeof(BaseCharacter).Assembly.GetType(id);
			if (script == null || !typeof(BaseCharacter).IsAssignableFrom(script)) script = typeof(BaseCharacter);

			GameObject root = new GameObject(id);
			Transform t = root.transform;
			// the body: AttackBoxes and the other fighter's body meet it; GameManager puts it on Char0/Char1
			BoxCollider2D hitBox = root.AddComponent<BoxCollider2D>();
			hitBox.isTrigger = true;
			hitBox.size = new Vector2(0.8f, 1.8f);
			hitBox.offset = new Vector2(0, 0.9f);
			BaseCharacter bc = (BaseCharacter)root.AddComponent(script);
			bc.hitBox = hitBox;
			bc.mainColor = Color.white;
			bc.transSkillSlots = transSlots;
			bc.hitBoxStand = Shape(t, "hitBoxStand", hitBox.size, hitBox.offset);
			bc.hitBoxKnockdown = Shape(t, "hitBoxKnockdown", new Vector2(1.8f, 0.6f), new Vector2(0, 0.3f));

			// the model: Animator, its event receiver and the hover tween on one object
			GameObject anim = Wire.Child(t, "Anim", typeof(Animator), typeof(BaseCharEvent), typeof(TweenPosition));
			bc.animator = anim.GetComponent<Animator>();
			bc.animator.runtimeAnimatorController = Controller();
			bc.bce = anim.GetComponent<BaseCharEvent>();
			bc.twnFly = anim.GetComponent<TweenPosition>();
			bc.twnFly.enabled = false;
			bc.twnFly.to = new Vector3(0, 0.15f, 0);
			bc.twnFly.style = UITweener.Style.PingPong;
			Transform spine1 = Place(Place(Place(Place(anim.transform, "Bip001", 0, 0.9f), "Bip001 Pelvis", 0, 0), "Bip001 Spine", 0, 0.1f), "Bip001 Spine1", 0, 0.2f);
			bc.bone_hip = spine1;
			// mounts on the upper body (front is -x: a positive x scale faces left)
			bc.mount_handLeft = Place(spine1, "mount_handLeft", -0.35f, 0);
			bc.mount_handRight = Place(spine1, "mount_handRight", -0.45f, -0.1f);
			bc.mount_bellyFront = Place(spine1, "mount_bellyFront", -0.3f, -0.3f);
			bc.mount_bellyBack = Place(spine1, "mount_bellyBack", 0.3f, -0.3f);
			bc.mount_headOver = Place(spine1, "mount_headOver", 0, 1.0f);
			// the face sprite, shown when the code sets one
			GameObject face = Wire.Child(anim.transform, "SpriteFace", typeof(SpriteRenderer));
			face.transform.localPosition = new Vector3(-0.1f, 1.7f, 0);
			face.SetActive(false);
			GameObject glasses = Wire.Child(face.transform, "Glasses", typeof(SpriteRenderer), typeof(TweenAlpha), typeof(TweenPosition));
			glasses.GetComponent<TweenAlpha>().enabled = false;
			glasses.GetComponent<TweenPosition>().enabled = false;
			bc.bodySprite_Face = face.GetComponent<SpriteRenderer>();
			bc.bodySprite_Glasses = glasses.GetComponent<SpriteRenderer>();

			// the charge container, aimed by the code (its rest pose is Euler(0,-90,0): forward is the front)
			GameObject animCharge = Wire.Child(t, "AnimCharge", typeof(Animator));
			animCharge.transform.localPosition = new Vector3(0, 1.0f, 0);
			animCharge.transform.localRotation = Quaternion.Euler(0, -90, 0);
			animCharge.GetComponent<Animator>().enabled = false;
			bc.animChargeContainer = animCharge.transform;
			bc.animatorCharge = animCharge.GetComponent<Animator>();
			// where the skills leave from and the throw's aim pivot (on the root: not turned with the container)
			bc.hardPoint_throw = Place(t, "hardPoint_throw", -0.7f, 1.1f);
			bc.hardPoint_kame = Place(t, "hardPoint_kame", -0.7f, 1.0f);
			bc.hardPoint_disc = Place(t, "hardPoint_disc", -0.6f, 1.4f);
			bc.hardPoint_bomb = Place(t, "hardPoint_bomb", 0, 2.4f);
			bc.scatterAimRot = Place(t, "scatterAimRot", -0.7f, 1.1f);

			// the tap target (Awake moves it under the stage; GameManager sizes it)
			GameObject click = Wire.Child(t, "ClickBox", typeof(BoxCollider2D));
			click.layer = LayerMask.NameToLayer("Clickable");
			bc.clickBox = click.GetComponent<BoxCollider2D>();
			bc.clickBox.isTrigger = true;
			bc.clickBox.size = new Vector2(2.2f, 2.8f);
			bc.clickBox.offset = new Vector2(0, 0.9f);

			// melee: the combo's five boxes in front, and the heavy attack's box (on only while it dashes)
			bc.attackBoxes = new AttackBox[5];
			for (int i = 0; i < bc.attackBoxes.Length; i++) {
				AttackBox ab = Box(t, "AttackBox" + i, new Vector2(-1.0f, 0.9f), Vector2.one);
				ab.animIndex = i;
				bc.attackBoxes[i] = ab;
			}
			AttackBox heavy = Box(t, "ABHeavyAttack", new Vector2(-0.8f, 0.9f), new Vector2(1.4f, 1.8f));
			heavy.powerMult = heavy.maxPowerMult = 2;
			heavy.hitType = AttackBox.HitType.Heavy;
			heavy.attackHitDelay = 0.05f;
			heavy.attackLifeTime = 1.0f;
			heavy.gameObject.SetActive(false);
			bc.abHeavyAttack = heavy;
			// Awake gives attackBoxes their owner; the heavy box is not among them
			foreach (AttackBox ab in bc.attackBoxes.Concat(new[] { heavy })) ab.owner = bc;
			if (transMelee) {
				Transform slashes = Wire.Child(t, "AttackSlashesT").transform;
				for (int i = 0; i < bc.attackBoxes.Length; i++) Place(slashes, "Slash" + i, -1.0f, 0.9f);
				bc.attackSlashesTContainer = slashes;
				bc.prefabTransMeleeSlash = Slash();
			}

			// effects the code plays
			GameObject focus = Wire.Child(t, "effectFocus", typeof(ParticleSystem), typeof(AudioSource));
			focus.transform.localPosition = new Vector3(0, 0.9f, 0);
			focus.GetComponent<AudioSource>().playOnAwake = false;
			bc.effectFocus = focus.GetComponent<ParticleSystem>();
			Transform dash = Place(t, "dashContainer", 0, 0.9f);
			bc.effectDash = Wire.Child<ParticleSystem>(dash, "effectDash");
			bc.dashContainer = dash;
			bc.effectMiniShield = Wire.Child<ParticleSystem>(t, "effectMiniShield");
			bc.posMiniShieldStand = Place(t, "posMiniShieldStand", -0.6f, 0.9f);
			bc.posMiniShieldFly = Place(t, "posMiniShieldFly", -0.6f, 1.1f);
			bc.effectMiniShield.transform.localPosition = bc.posMiniShieldStand.localPosition;
			bc.effectUltiInit = Wire.Child(t, "effectUltiInit");
			bc.effectUltiInit.SetActive(false);
			bc.effectUltiProjectile = Wire.Child(t, "effectUltiProjectile");
			bc.effectUltiProjectile.SetActive(false);

			Wire.Fill(bc);
			return root;
		}

		/// <summary>A disabled box collider kept only for its shape (offset and size).</summary>
		static BoxCollider2D Shape(Transform parent, string name, Vector2 size, Vector2 offset) {
			BoxCollider2D c = Wire.Child<BoxCollider2D>(parent, name);
			c.size = size;
			c.offset = offset;
			c.enabled = false;
			return c;
		}

		static Transform Place(Transform parent, string name, float x, float y) {
			Transform c = Wire.Child(parent, name).transform;
			c.localPosition = new Vector3(x, y, 0);
			return c;
		}

		/// <summary>A melee AttackBox with its trigger box on the same object (the code sets owner, damage, stun).</summary>
		static AttackBox Box(Transform parent, string name, Vector2 pos, Vector2 size) {
			GameObject g = Wire.Child(parent, name, typeof(BoxCollider2D), typeof(AttackBox));
			g.transform.localPosition = pos;
			BoxCollider2D c = g.GetComponent<BoxCollider2D>();
			c.isTrigger = true;
			c.size = size;
			AttackBox ab = g.GetComponent<AttackBox>();
			ab.isMelee = true;
			ab.box = c;
			return ab;
		}

		/// <summary>The inspector prefab of a transformed melee slash: a short effect that hides itself.</summary>
		static GameObject Slash() {
			GameObject g = new GameObject("TransMeleeSlash", typeof(ParticleSystem), typeof(AutoDisable));
			g.GetComponent<AutoDisable>().lifeTime = 0.3f;
			return g;
		}

		// ---- the charge glow ----

		static GameObject BuildCharge(string skillId) {
			GameObject g = new GameObject(skillId, typeof(MediumCharge));
			Wire.Fill(g.GetComponent<MediumCharge>());
			return g;
		}

		// ---- the placeholder animator controller, shared by all the fighters ----

		static RuntimeAnimatorController Controller() {
			if (controller == null) controller = BuildController();
			return controller;
		}

		static RuntimeAnimatorController BuildController() {
			var c = new RuntimeAnimatorController { name = "Character", defaultState = "IdleStay" };

			foreach (string idle in new[] { "IdleStay", "IdleFly" }) {
				c.AddState(idle, 1f, true)
					.AddTransition("KiBlast_charge", If("UseThrow"))
					.AddTransition("KiBlast_charge", If("UseDisc"))
					.AddTransition("Kame_charge", If("UseKame"))
					.AddTransition("SpiritBomb_charge", If("UseBomb"))
					.AddTransition("PowerUp_pre", If("Focus"));
			}

			foreach (string dash in new[] { "DashForward", "DashBackward", "DashUp", "DashDown" })
				ToIdle(c.AddState(dash, 0.4f, true), false, If("dashFinish"));

			// melee: a five-hit combo per attack; OnAttack(frame) strikes with attackBoxes[frame]
			foreach (string a in new[] { "Attack", "AttackT" }) {
				c.AddState(a, 0.3f).AddEvent(0.1f, "OnAttack", 0).AddExitTransition(a + "1");
				c.AddState(a + "1", 0.25f).AddEvent(0.08f, "OnAttack", 1).AddExitTransition(a + "2");
				c.AddState(a + "2", 0.25f).AddEvent(0.08f, "OnAttack", 2).AddExitTransition(a + "3");
				ToIdle(c.AddState(a + "3", 0.4f).AddEvent(0.1f, "OnAttack", 3).AddEvent(0.22f, "OnAttack", 4), true);
			}
			ToIdle(c.AddState("AttackHeavy", 0.4f, true), false, If("AttackHeavyEnd"));

			// hits
			for (int i = 0; i < 5; i++) ToIdle(c.AddState("GetHit" + i, 0.3f), true);
			ToIdle(c.AddState("GetHitHeavy", 0.5f), true);
			ToIdle(c.AddState("Block", 0.3f).AddEvent(0.05f, "OnBlockEnd"), false, If("BlockEnd"));
			ToIdle(c.FindState("Block"), true);

			// knockdown: the flight (the code moves the body), then lying until the recovery
			c.AddState("KnockdownFly", 0.3f).AddEvent(0.05f, "OnKnockdownStart")
				.AddTransition("Knockdown", If("KnockdownFlyEnd"));
			AnimatorState down = c.AddState("Knockdown", 0.5f).AddEvent(0f, "OnKnockdownStart").AddEvent(0.5f, "OnKnockdownEnd");
			ToIdle(down, false, If("KnockdownRecover"), IfNot("IsDead"));
			down.AddTransition("Knockdown", If("GetHit"), AnimatorCondition.Equal("HitIndex", -2));

			// throw (and disc): charge, then one shot per FireSkill, the hand by FireSkillIndex
			ToIdle(c.AddState("KiBlast_charge", 0.5f, true)
				.AddTransition("KiBlast_fireR", If("FireSkill"), AnimatorCondition.Equal("FireSkillIndex", 0))
				.AddTransition("KiBlast_fireL", If("FireSkill"), AnimatorCondition.Equal("FireSkillIndex", 1)), false, If("CancelCharging"));
			FireEnd(c.AddState("KiBlast_fireR", 0.2f).AddEvent(0.05f, "OnFire", 0).AddEvent(0.15f, "OnFinish1Throw")
				.AddTransition("KiBlast_charge", If("UseThrow")));
			FireEnd(c.AddState("KiBlast_fireL", 0.2f).AddEvent(0.05f, "OnFire", 1).AddEvent(0.15f, "OnFinish1Throw")
				.AddTransition("KiBlast_charge", If("UseThrow")));

			// kame: charge, the fire's start, then the beam held until FireSkillDone
			ToIdle(c.AddState("Kame_charge", 0.5f, true)
				.AddTransition("Kame_fire_pre", If("FireSkill"))
				.AddTransition("Kame_fire_pre", If("FireSkillPre")), false, If("CancelCharging"));
			ToIdle(c.AddState("Kame_fire_pre", 0.15f).AddEvent(0.1f, "OnFire", 0)
				.AddTransition("Kame_fire_channel", If("FireSkill"))
				.AddExitTransition("Kame_fire_channel"), false, If("CancelCharging"));
			ToIdle(c.AddState("Kame_fire_channel", 0.3f, true).AddEvent(0.25f, "OnFinishKameFire"), false, If("FireSkillDone"));

			// bomb: charge, then the launch whose event drops the bomb
			ToIdle(c.AddState("SpiritBomb_charge", 0.5f, true)
				.AddTransition("SpiritBomb_fire", If("FireSkill")), false, If("CancelCharging"));
			FireEnd(c.AddState("SpiritBomb_fire", 0.5f).AddEvent(0.05f, "OnFire", 0).AddEvent(0.3f, "OnLaunchBombFinish"));

			// focus
			ToIdle(c.AddState("PowerUp_pre", 0.2f).AddExitTransition("PowerUp_channel"), false, If("FocusEnd"));
			ToIdle(c.AddState("PowerUp_channel", 0.5f, true), false, If("FocusEnd"));

			// from any state: knockdown first, then the hit reactions (not while down or dead), the cancel
			c.AddAnyStateTransition("KnockdownFly", If("GetHitKnockdown"));
			c.anyStateTransitions.Last().canTransitionToSelf = true;
			c.AddAnyStateTransition("GetHitHeavy", If("GetHitHeavy"), IfNot("isKnockdown"), IfNot("IsDead"));
			c.anyStateTransitions.Last().canTransitionToSelf = true;
			for (int i = 0; i < 5; i++) {
				c.AddAnyStateTransition("GetHit" + i, If("GetHit"), AnimatorCondition.Equal("HitIndex", i), IfNot("isKnockdown"), IfNot("IsDead"));
				c.anyStateTransitions.Last().canTransitionToSelf = true;
			}
			c.AddAnyStateTransition("IdleStay", If("CancelAllToIdle"), AnimatorCondition.Equal("HeightLevel", 0));
			c.AddAnyStateTransition("IdleFly", If("CancelAllToIdle"), AnimatorCondition.Greater("HeightLevel", 0));
			return c;
		}

		static AnimatorCondition If(string p) { return AnimatorCondition.If(p); }
		static AnimatorCondition IfNot(string p) { return AnimatorCondition.IfNot(p); }

		/// <summary>To idle by HeightLevel: IdleStay on the ground lane, IdleFly above; at once or at the clip's end.</summary>
		static AnimatorState ToIdle(AnimatorState s, bool atEnd, params AnimatorCondition[] conditions) {
			AnimatorCondition[] ground = conditions.Concat(new[] { AnimatorCondition.Equal("HeightLevel", 0) }).ToArray();
			AnimatorCondition[] air = conditions.Concat(new[] { AnimatorCondition.Greater("HeightLevel", 0) }).ToArray();
			if (atEnd) s.AddExitTransition("IdleStay", ground).AddExitTransition("IdleFly", air);
			else s.AddTransition("IdleStay", ground).AddTransition("IdleFly", air);
			return s;
		}

		/// <summary>A fire clip goes to idle at its end, taking FireSkillDone if it has come.</summary>
		static void FireEnd(AnimatorState s) {
			ToIdle(s, true, If("FireSkillDone"));
			ToIdle(s, true);
		}
	}
}
