/*
 * Drives a full-screen Image that fades over 0.5 seconds of scaled time. FadeIn goes from opaque
 * to clear and then deactivates the object. FadeOut goes from clear to opaque and leaves it
 * active. Each runs its callback when the wait ends. The string overload of FadeOut also loads the
 * named scene one second later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FadeInOutPanel : MonoBehaviour
{
	private Image fadeImage;
	/// <summary>
	/// Starts as a no-op so that StartSetActive has something to invoke before any fade has set a
	/// callback.
	/// </summary>
	private System.Action FadeEndEvent=()=>{};
	private Coroutine setActiveCoroutine;

	void Awake () {
		fadeImage = GetComponent<Image>();
	}
	void OnEnable () {}

	/// <summary>
	/// Covers the screen at full opacity at once, starting no fade, timer or callback.
	/// </summary>
	public void FadeInReady(){
		gameObject.SetActive(true);
		fadeImage.enabled = true;
		fadeImage.canvasRenderer.SetAlpha(1f);
	}

	public void FadeIn(System.Action fadeEndEvent){
		FadeEndEvent = fadeEndEvent;
		gameObject.SetActive(true);
		fadeImage.enabled = true;
		fadeImage.canvasRenderer.SetAlpha(1f);
		fadeImage.CrossFadeAlpha(0f, 0.5f, false);
		if (setActiveCoroutine != null) StopCoroutine(setActiveCoroutine);
		setActiveCoroutine = StartCoroutine(StartSetActive(false));
	}

	IEnumerator StartSetActive(bool active){
		yield return new WaitForSeconds (0.5f);
		gameObject.SetActive(active);
		if(FadeEndEvent!=null){
			FadeEndEvent();
		}
	}

	public void FadeOut(string levelName){
		FadeOut(()=>{});
		// This scene-load coroutine is not kept in setActiveCoroutine, so a later FadeIn or
		// FadeOut does not stop it.
		StartCoroutine (LoadLevel (levelName));
	}

	IEnumerator LoadLevel(string levelName){
		yield return new WaitForSeconds (1f);
		AsyncOperation async = SceneManager.LoadSceneAsync (levelName);
		yield return async;
	}

	public void FadeOut(System.Action fadeEndEvent){
		// Each fade stops the earlier fade's pending coroutine, so only the newest fade sets the
		// active state and runs its callback.
		FadeEndEvent = fadeEndEvent;
		gameObject.SetActive(true);
		fadeImage.enabled = true;
		fadeImage.canvasRenderer.SetAlpha(0f);
		fadeImage.CrossFadeAlpha(1f, 0.5f, false);
		if (setActiveCoroutine != null) StopCoroutine(setActiveCoroutine);
		setActiveCoroutine = StartCoroutine(StartSetActive(true));
	}
}
