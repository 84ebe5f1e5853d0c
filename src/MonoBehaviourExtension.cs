/*
 * A coroutine that only waits the given seconds of scaled time and then ends.
 */
using System.Collections;
using UnityEngine;

public class MonoBehaviourExtension : UnityEngine.MonoBehaviour {
	
	public IEnumerator DelayRun(float seconds, UnityEngine.Event eventFunction)
	{
		yield return  new WaitForSeconds(seconds);
	}
}
