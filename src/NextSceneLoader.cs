/*
 * Starts loading the configured scene in the background with activation held back, and allows
 * activation only once loading is ready and the splash screen has finished.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using UnityEngine.Rendering;
public class NextSceneLoader : MonoBehaviour {

	public string sceneToLoad;

	public float timeToCheckSplashAndLoad = 0.1f;
	public bool waitForParseProgress = true;

	AsyncOperation sceneLoading;
	bool readyForStart;

	void Start () {
		sceneLoading = SceneManager.LoadSceneAsync(sceneToLoad);
		sceneLoading.allowSceneActivation = false;
		StartCoroutine(LoadSceneWaiter());
	}

	void Update(){
		if(readyForStart){
			if(SplashScreen.isFinished){
				sceneLoading.allowSceneActivation = true;
			}
		}
	}

	IEnumerator LoadSceneWaiter(){
		// With activation held back, Unity's load progress stops at 0.9, so this loop ends there.
		while(sceneLoading.progress < 0.9f)
			yield return new WaitForSeconds(timeToCheckSplashAndLoad);

		readyForStart = true;
	}
}
