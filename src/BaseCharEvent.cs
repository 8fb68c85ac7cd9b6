using UnityEngine;
using System;

/// <summary>
/// Sits on a character's Animator object. The animation events call its methods by name
/// (OnAttack, OnFire, ...), and each raises the matching C# event that BaseCharacter subscribes in
/// Awake.
/// </summary>
public class BaseCharEvent : MonoBehaviour {
	/// <summary>Melee hit frame: the index of the AttackBox that strikes.</summary>
	public event Action<int> onAttack;
	/// <summary>Launch now (the hand index for throws).</summary>
	public event Action<int> onFire;
	public event Action onFinish1Throw;
	public event Action onFinishKameFire;
	public event Action onKnockdownStart;
	public event Action onKnockdownEnd;
	public event Action onBlockEnd;
	public event Action onLaunchBombFinish;

	public void OnAttack(int frame) {
		if (onAttack != null) onAttack(frame);
	}

	public void OnFire(int index) {
		if (onFire != null) onFire(index);
	}

	public void OnFinish1Throw() {
		if (onFinish1Throw != null) onFinish1Throw();
	}

	public void OnFinishKameFire() {
		if (onFinishKameFire != null) onFinishKameFire();
	}

	public void OnKnockdownStart() {
		if (onKnockdownStart != null) onKnockdownStart();
	}

	public void OnKnockdownEnd() {
		if (onKnockdownEnd != null) onKnockdownEnd();
	}

	public void OnBlockEnd() {
		if (onBlockEnd != null) onBlockEnd();
	}

	public void OnLaunchBombFinish() {
		if (onLaunchBombFinish != null) onLaunchBombFinish();
	}
}
