/*
 * Plays a gift box opening. StartCharging disables the button and keys and starts the charge
 * animation. OnOpenTop flings the lid with random impulse and torque and plays the sound,
 * particles and flare. After 0.9 s, QueuePopUp freezes the lid, shows the gift pop-up for packId
 * and re-enables keys, and Idle later puts the lid back.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;

public class GiftBoxAnimEvent : MonoBehaviour 
{
	public ParticleSystem effectOpen;
	public Animator anim;
	public Image imgTop;
	public Rigidbody2D rigTop;
	public int packId = -1;

	public void OnOpenTop()
	{
		AudioManager.instance.Play(GUIManager.instance.formGift.acGiftOpenFinish);

		// The random sign picks left or right, and the torque shares that sign, so the lid spins
		// in the direction it drifts.
		float direction = Random.value > 0.5f ? 1 : -1;
		rigTop.gravityScale = 150;
		rigTop.AddForce(new Vector2(Random.Range(0.1f, 0.3f) * direction, 1f) * Random.Range(500, 650), ForceMode2D.Impulse);
		rigTop.AddTorque(Random.Range(-30, -90) * direction);
		
		imgTop.CrossFadeAlpha(0, 0.7f, true);
		if (effectOpen != null) effectOpen.Play();
		
		GUIManager.instance.formGift.twnAlpha_flare.transform.parent.position = transform.position;
		GUIManager.instance.formGift.twnAlpha_flare.gameObject.SetActive(true);
		GUIManager.instance.formGift.twnAlpha_flare.PlayFromStart();
		
		StartCoroutine(QueuePopUp());
	}
	
	IEnumerator QueuePopUp()
	{
		yield return new WaitForSeconds(0.9f);

		// The lid's motion is cleared here, otherwise it would keep falling under gravity scale
		// 150.
		rigTop.gravityScale = 0;
		rigTop.velocity = Vector2.zero;
		rigTop.angularVelocity = 0f;
		
		GUIManager.instance.popUpGift.Show(packId);
		GUIManager.instance.DisableKeys(false);
	}

	public void StartCharging() 
	{
		anim.Play("StartCharging");
		transform.parent.GetComponent<Button>().interactable = false;
		GUIManager.instance.DisableKeys(true);
		AudioManager.instance.Play(GUIManager.instance.formGift.acGiftOpen);
	}

	public void Idle() 
	{
		anim.Play("Idle");

		rigTop.gravityScale = 0;
		rigTop.velocity = Vector2.zero;
		rigTop.angularVelocity = 0f;
		// Puts the lid back at its fixed anchored position and zero rotation, fully opaque.
		rigTop.GetComponent<RectTransform>().anchoredPosition = new Vector3(-1, 64.5f, 0f);
		rigTop.transform.localRotation = Quaternion.Euler(Vector3.zero);
		imgTop.SetAlpha(1);
		imgTop.gameObject.SetActive(false);
		imgTop.gameObject.SetActive(true);
	}

	void Start() 
	{
		
	}
	
	void Update() 
	{
		
	}
}
