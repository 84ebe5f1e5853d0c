/*
 * On Awake, replaces a Text component's content with Localization.Format(key). An empty key takes
 * the current text, so later Localize calls reuse that original key.
 */
using UnityEngine;
using UnityEngine.UI;


public class LocalText : MonoBehaviour {
	[Multiline]
	
	public string key;
	// Use this for initialization
	void Awake () {
		Localize ();
	}

	public void Localize(){
		Text textUI = GetComponent<Text> ();
		if (key == string.Empty) {
			key = textUI.text;
		}
		textUI.text = Localization.Format (key);
	}
}
