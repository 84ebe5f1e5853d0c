/*
 * Tab container for the dungeon list. Each tab plays a sub-panel sound when it turns on, and the
 * help button shows the text for the active tab. Enabling the list switches the treasure bar to
 * the upgrade set.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DungeonList : MonoBehaviour {

	public List<UITab> tabs;
	
	void Start() {
		foreach (UITab tab in tabs) {
			tab.onValueChanged.AddListener(OnToggleStateChanged);
		}
		// Plays the sound once at start, as if a tab had just turned on.
		OnToggleStateChanged(true);
	}

	public void TouchedHelp(Transform target) {
		// Only the first three tabs have help text, checked in order. If none of them is on,
		// nothing is shown.
		if (tabs[0].isOn) {
			SceneSingleton<SimpleInfoPopup>.Instance.ShowTextOnly(target.position, Localization.Format("숨겨진 던전의 재료는 원정에서 만나는 보스를 잡으면 얻을 수 있습니다. {0} 이상의 숨겨진 던전에서는 낮은 확률로 월드보스 차원문을 발견할 수 있습니다. 다른 유저들과 함께 보스를 처치하면 보상을 얻을 수 있습니다.", Datas.EquipBase.GetGradeTitle(4)));
		} else if (tabs[1].isOn) {
			SceneSingleton<SimpleInfoPopup>.Instance.ShowTextOnly(target.position, Localization.Format("요일던전은 하루에 1번만 \n무료로 진행 가능합니다"));
		} else if (tabs[2].isOn) {
            SceneSingleton<SimpleInfoPopup>.Instance.ShowTextOnly(target.position, Localization.Format("재료를 합성하여 상위재료를 만들거나\n최상급 재료를 재합성 수 있습니다"));
		}
	}
	
	void OnToggleStateChanged(bool state) {
		if (state) {
			SceneSingleton<ResourceManager>.Instance.PlayUISound("OpenSubPanel");
		}
	}

	void OnEnable() {
		SceneSingleton<TreasureBar>.Instance.ReplaceVisibleType(TreasureBar.VisibleType.UpGrade);
		UpdateUI();
	}
	
	void UpdateUI() {
		
	}
}
