using System;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

namespace Host {
	/// <summary>
	/// The effect and map prefabs the fight loads from Resources (Prefabs/Effects/..., Prefabs/Environment/Maps/...),
	/// as blank placeholders carrying the scripts, colliders, names and inspector values the code reads.
	/// </summary>
	public static class EffectPrefabs {
		const string Effects = "Prefabs/Effects/";

		public static void Register() {
			Wire.Rule("Emblem.owner", "-");

			// Skills: Prefabs/Effects/<id> for every "small" (shots, beams, bombs, "<id> T", the shield) and "ulti" entry.
			JsonData skills = JsonMapper.ToObject(Resources.Load<TextAsset>("Configs/Skills").text);
			foreach (string section in new[] { "small", "ulti" }) {
				foreach (string key in skills[section].Keys) {
					JsonData sd = skills[section][key];
					string type = sd["type"].ToString();
					if (type == "break") continue; // "Heavy Attack": the characters' own box, never loaded
					string id = sd["id"].ToString();
					float rayHeight = sd["rayHeight"].ToFloat();
					Resources.RegisterPrefab(Effects + id, () => type == "shield" ? Shield(id) : Projectile(id, type, rayHeight));
				}
			}

			Resources.RegisterPrefab(Effects + "GroundDirtHit", () => Particle("GroundDirtHit", 1));

			// GameManager.Show*EffectAt: world words under critContainer, UI numbers and messages under floatingTextContainer.
			foreach (string name in new[] { "FrozenFloat", "FearFloat", "CritEffect", "MissEffect" })
				Resources.RegisterPrefab(Effects + name, () => Floater(name, typeof(SpriteRenderer)));
			foreach (string name in new[] { "DmgNumEffectUI", "HealingEffectUI", "ManaBurnEffectUI" })
				Resources.RegisterPrefab(Effects + name, () => Floater(name, typeof(Text)));
			Resources.RegisterPrefab(Effects + "BacktrackEffectUI", () => Floater("BacktrackEffectUI", typeof(Text)));
			Resources.RegisterPrefab(Effects + "MessageEffectUI", () => Floater("MessageEffectUI", typeof(Text), typeof(Outline)));

			// Debuff, fear and freeze effects: looping particles the character plays and stops.
			foreach (string key in skills["debuff"].Keys) {
				string name = key;
				Resources.RegisterPrefab(Effects + "Buffs/" + name, () => Buff(name));
			}
			Resources.RegisterPrefab(Effects + "Buffs/Fear", () => Buff("Fear"));
			Resources.RegisterPrefab(Effects + "Buffs/Frozen", () => Buff("Frozen"));

			Resources.RegisterPrefab(Effects + "Emblem", () => {
				GameObject g = new GameObject("Emblem");
				Wire.Fill(g.AddComponent<Emblem>());
				return g;
			});

			// The AI's "!" above its fighter, kept by the character (unique) and replayed.
			Resources.RegisterPrefab(Effects + "NoticeEffect", () => {
				GameObject g = new GameObject("NoticeEffect", typeof(SpriteRenderer), typeof(TweenAlpha), typeof(TweenScale));
				Quiet(g);
				g.GetComponent<TweenAlpha>().to = 0;
				return g;
			});

			// Life steal: a particle that homes from the hit to its owner and hides when its particles stop.
			Resources.RegisterPrefab(Effects + "VampireEffect", () => {
				GameObject g = new GameObject("VampireEffect", typeof(ParticleSystem));
				HolmingProjectile hp = g.AddComponent<HolmingProjectile>();
				hp.ps = g.GetComponent<ParticleSystem>();
				hp.moveSpeed = 10;
				hp.curveAmount = 720;
				hp.hitDistance = 0.3f;
				return g;
			});

			foreach (string id in ConfigManager.baseMapIds) {
				string mapId = id;
				Resources.RegisterPrefab("Prefabs/Environment/Maps/" + mapId, () => Map(mapId));
			}
			Resources.RegisterPrefab("Prefabs/Environment/Maps/Training", () => Map("Training"));
		}

		/// <summary>A blank particle effect that hides itself after lifeTime seconds (never when lifeTime &lt;= 0).</summary>
		public static GameObject Particle(string name, float lifeTime) {
			GameObject g = new GameObject(name, typeof(ParticleSystem));
			if (lifeTime > 0) g.AddComponent<AutoDisable>().lifeTime = lifeTime;
			return g;
		}

		/// <summary>
		/// A shot, beam or bomb: the skill script and its trigger box on the root (ProcessCollision reads the AttackBox
		/// beside the collider it meets), named after the skill, with its own hit and muzzle prefabs.
		/// </summary>
		static GameObject Projectile(string id, string type, float rayHeight) {
			GameObject g = new GameObject(id);
			SkillProjectile p = type == "bomb" ? g.AddComponent<SkillBomb>() : g.AddComponent<SkillProjectile>();
			BoxCollider2D box = g.AddComponent<BoxCollider2D>();
			box.isTrigger = true;
			box.size = Vector2.one * rayHeight * 2;
			Rigidbody2D rb = g.AddComponent<Rigidbody2D>();
			rb.isKinematic = true;
			rb.gravityScale = 0;
			p.box = box;
			p.prefabHit = Particle(id + " Hit", 1);
			p.prefabHitT = Particle(id + " HitT", 1);
			p.prefabMuzzle = Particle(id + " Muzzle", 0.5f);
			switch (type) {
			case "throw":
				// Flies across the map (30 units at 16/s) and ends on what it hits.
				p.attackLifeTime = 2.5f;
				p.isHiddenOnImpact = true;
				break;
			case "kame":
				// A beam: box casts along its direction while it lasts, longer the more it was charged. Its box
				// (at the muzzle) is what the other side's AI and projectiles see; the floor doesn't stop it.
				p.useRayCast = true;
				p.attackLifeTime = 0.5f;
				p.isAttackLifeTimeMultDependant = true;
				p.affectFloors = false;
				break;
			case "bomb":
				// Rises until the launch animation's event drops it; SkillBomb lands it on the ground itself.
				p.attackLifeTime = 3;
				p.isHiddenOnImpact = true;
				p.affectFloors = false;
				break;
			}
			return g;
		}

		/// <summary>
		/// The shield (sonic blast): Explosion root named after the skill, with particles and an AutoDisable the
		/// caster times, and one AttackBox child whose collider carries the TweenScale the caster grows it with.
		/// </summary>
		static GameObject Shield(string id) {
			GameObject g = new GameObject(id, typeof(Explosion), typeof(ParticleSystem), typeof(AutoDisable));
			Wire.Child(g.transform, "Particles", typeof(ParticleSystem));
			GameObject abGo = Wire.Child(g.transform, id, typeof(AttackBox), typeof(BoxCollider2D), typeof(TweenScale));
			abGo.transform.localPosition = Vector3.up;
			abGo.GetComponent<TweenScale>().enabled = false;
			AttackBox ab = abGo.GetComponent<AttackBox>();
			ab.box = abGo.GetComponent<BoxCollider2D>();
			ab.box.isTrigger = true;
			// Not a melee strike (no box doubling, no miss, it clashes with projectiles), and the ground doesn't break it;
			// it knocks down what it hits.
			ab.isMelee = false;
			ab.hitType = AttackBox.HitType.Knockdown;
			ab.affectFloors = false;
			ab.prefabHit = Particle(id + " Hit", 1);
			return g;
		}

		/// <summary>A floating word or number: the three tweens the Show*EffectAt methods replay, hidden after a second.</summary>
		static GameObject Floater(string name, params Type[] look) {
			GameObject g = new GameObject(name, look);
			g.AddComponent<TweenAlpha>().to = 0;
			g.AddComponent<TweenScale>();
			g.AddComponent<TweenPosition>();
			g.AddComponent<AutoDisable>().lifeTime = 1;
			Quiet(g);
			return g;
		}

		static GameObject Buff(string name) {
			GameObject g = new GameObject(name, typeof(ParticleSystem));
			g.GetComponent<ParticleSystem>().loop = true;
			return g;
		}

		/// <summary>Tweens wait for the code to play them.</summary>
		static void Quiet(GameObject g) {
			foreach (UITweener t in g.GetComponents<UITweener>()) t.enabled = false;
		}

		/// <summary>
		/// A map: EnvironmentManager on the root, the side walls LoadMap places (layer Wall), the floor at groundY
		/// (layer Wall, tag Floor: shots that reach the ground end there with a dirt hit), and the containers the
		/// settings turn on and off.
		/// </summary>
		static GameObject Map(string id) {
			GameObject g = new GameObject(id);
			EnvironmentManager env = g.AddComponent<EnvironmentManager>();
			env.wallLeft = Wall(g.transform, "wallLeft", new Vector2(1, 40));
			env.wallRight = Wall(g.transform, "wallRight", new Vector2(1, 40));
			GameObject floor = Wall(g.transform, "floor", new Vector2(60, 1));
			floor.tag = "Floor";
			floor.transform.localPosition = new Vector3(0, ConfigManager.groundY - 0.5f, 0);
			Wire.Fill(env);
			return g;
		}

		static GameObject Wall(Transform parent, string name, Vector2 size) {
			GameObject w = Wire.Child(parent, name, typeof(BoxCollider2D));
			w.layer = LayerMask.NameToLayer("Wall");
			w.GetComponent<BoxCollider2D>().size = size;
			return w;
		}
	}
}
