/*
 * Repeats a button's click while it is held. OnDownButton arms a 0.2 countdown, and Update takes a
 * fixed 0.0333 off it per frame and clicks at zero. Each interval is 0.02 shorter than the last,
 * down to 0.03. A touch ending, OnCancelButton or a non-interactable button stops the repeat.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PressedButton : MonoBehaviour {

	public Button button;
	float nextClickTime = 0;
	float remainTime = 0.2f;

	void Update(){
		if (nextClickTime > 0) {
			if(Input.touches.Length>0){
				Touch touch = Input.touches[0];
				if(touch.phase == TouchPhase.Canceled || touch.phase == TouchPhase.Ended){
					nextClickTime = 0;
					return;
				}
			}
			// From 0.2 the first click comes on the seventh frame, since 0.2 − 6×0.0333 = 0.0002
			// is still above zero.
			remainTime -= 0.0333f;
			if(remainTime <=0){
				if(button.interactable){
					button.OnPointerClick(new PointerEventData(EventSystem.current));
					nextClickTime -= 0.02f;
					if( nextClickTime < 0.03f){
						nextClickTime = 0.03f;
					}
					remainTime = nextClickTime;
				}
				else{
					nextClickTime = 0;
				}
			}
		}
	}

	public void OnDownButton(){
		nextClickTime = 0.2f;
		remainTime = nextClickTime;
	}
	public void OnCancelButton(){
		nextClickTime = 0f;
	}
}
