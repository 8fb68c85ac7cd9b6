/*
 * Sets a 50 fps target and picks the start scene, which is index 2 if the static toGame flag was
 * raised and index 1 otherwise. The flag is cleared when used. Asynchronous loads are held back
 * from activation until Update sees progress reach 0.89.
 */
using UnityEngine.SceneManagement;
using System.Collections;
using UnityEngine.UI;
using UnityEngine;

public class BufferManager : MonoBehaviour {

	public static bool toGame;

	private AsyncOperation async;

	public bool isReset;

	/// <summary>
	/// Static, so it stays true across scene loads once any instance has woken.
	/// </summary>
	public static bool loaded = false; 

	private void Awake() {
		Application.targetFrameRate = 50;
		loaded = true;
	}

	IEnumerator LoadSceneAsync(int index){
		async = SceneManager.LoadSceneAsync(index);
		async.allowSceneActivation = false;
		yield return async;
	}

	public void LoadScene(int sceneIndex, bool instantly = true) {
		if (instantly) {
			SceneManager.LoadScene (sceneIndex);
		} else {
			StartCoroutine (LoadSceneAsync (sceneIndex));
		}
	}

	void Start() {
		if (toGame) {
			toGame = false;
			LoadScene (2);
		} else {
			LoadScene (1);
		}
	}

	private void Update() {
		if (async != null) {
			float d = async.progress;
			// Progress stalls near 0.9 while activation is held, so 0.89 and above counts as
			// finished and the scene is let in.
			if(async.progress >= 0.89f){
				d = 1;
				async.allowSceneActivation = true;
			}
		}
	}
}
