/*
 * Routes keyboard and mouse input through one persistent singleton. Update polls Escape, F1 and F2
 * and passes each pressed key along a chain of handlers. The first one that reports it handled the
 * key stops the chain. The static wrappers return nothing while isKeysEnabled is false, and the
 * mouse ones also read the instance, so an InputManager must exist before they are called.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class InputManager : MonoBehaviour {

	public static InputManager instance ;

	public List<RectTransform> inputBlockedAreas ;

	public static bool isKeysEnabled = true;

	/// <summary>
	/// A second copy is destroyed immediately, so the first one survives scene loads and
	/// isKeysEnabled is reset only when the first one wakes.
	/// </summary>
	void Awake(){
		if (instance != null) {
			DestroyImmediate(gameObject);
			return;
		} else {
			instance = this;
		}
		DontDestroyOnLoad (gameObject);
		
		isKeysEnabled = true;
	}

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		if (GetKeyDown (KeyCode.Escape)) {
			// Escape first closes an open tooltip marked auto-hide, then is still dispatched as a
			// normal key.
			if (GUIManager.instance != null && GUIManager.instance.sTooltip.isOpened && GUIManager.instance.sTooltip.isAutoHide){
				GUIManager.instance.sTooltip.Hide();
			}
			ProcessKey(KeyCode.Escape) ;
		}

		if (GetKeyDown (KeyCode.F1)) {
			ProcessKey(KeyCode.F1) ;
		}
		if (GetKeyDown (KeyCode.F2)) {
			ProcessKey(KeyCode.F2) ;
		}
	}

	public bool ProcessKey(KeyCode key){
		if (GUIManager.instance != null) {
			if (GUIManager.instance.formStack.Count > 0) {
				// Forms are tried from the last pushed to the first, then GUIManager, then
				// GameManager.
				for (int i=GUIManager.instance.formStack.Count-1; i>=0; i--) {
					if (GUIManager.instance.formStack [i].ProcessKey (key)) {
						return true;
					}
				}
			}
			
			if (GUIManager.instance.ProcessKey (key)) {
				return true;
			}
		}

		if (GameManager.instance != null) {
			if (GameManager.instance.ProcessKey (key)) {
				return true;
			}
		}
					
		return false;
	}


	public static Touch GetTouch(int index){
		return Input.GetTouch (index);
	}
	public static bool GetMouseButton(int index){
		return isKeysEnabled && !instance.isMouseInBlockedArea && Input.GetMouseButton (index);
	}
	public static bool GetMouseButtonDown(int index){
		return isKeysEnabled && !instance.isMouseInBlockedArea && Input.GetMouseButtonDown (index);
	}
	public static bool GetMouseButtonUp(int index){
		return Input.GetMouseButtonUp (index);
	}
	public static bool GetKeyDown(KeyCode key){
		return isKeysEnabled && Input.GetKeyDown (key);
	}

	/// <summary>
	/// Returns false, so the mouse checks depend only on isKeysEnabled and the Unity button state.
	/// </summary>
	public bool isMouseInBlockedArea {
		get {
			return false;
		}
	}

	public bool isPointInRect(Vector2 point, RectTransform rect){
		Rect rect1 = RectTransformToScreenSpace (rect);
		// Points on the rectangle's edges count as inside.
		if (point.x >= rect1.x &&
		    point.x <= rect1.x + rect1.width &&
		    point.y >= rect1.y &&
		    point.y <= rect1.y + rect1.height) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Scales the rect by lossyScale and places it centred on the world position. For a size of
	/// 100x50, scale 2 and position (500,300), it gives a rect at (400,250) sized 200x100.
	/// </summary>
	public static Rect RectTransformToScreenSpace(RectTransform rectT) {
		Vector2 size = Vector2.Scale(rectT.rect.size, rectT.lossyScale);
		Rect rect = new Rect(rectT.position, size);
		rect.position = (Vector2)rectT.position - size*0.5f;

		return rect;
	}
}
