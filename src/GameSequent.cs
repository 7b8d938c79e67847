/*
 * Splash sequence coroutine: marks the splash as showing, loads the game-init UI prefab after two
 * seconds, then hides the splash two seconds later.
 */
using UnityEngine;
using System.Collections;


public class GameSequent : MonoBehaviour {
	public GameObject SplashRoot;
	public UITexture Splash;
	float ratio;


	IEnumerator Start () {
		Game.bHideSplash = false;
		yield return new WaitForSeconds(2.0f);
		ResourceMgr.LoadUIResources("UI/Prefab/UI_GameInit_Prefab",false);
		yield return new WaitForSeconds(2.0f);
		SplashRoot.SetActive(false);
		Game.bHideSplash = true;
	}

}
