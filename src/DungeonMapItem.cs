/*
 * One pooled row on the dungeon map for a stage. Create takes an object from the pool, keeps the
 * stage and its first created boss, and fills the row. While enabled, the row refreshes itself
 * when Player reports a reward for this same stage. It shows either a cleared title or the reward,
 * the description and the boss's passive skill icons. Touching an icon shows that skill's details.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using Datas;

public class DungeonMapItem : MonoBehaviour {

	public Text title;
	public Text Description;
	public Stage stage;
	public Text rewardStartText;
	public Image rewardIcon;
	public Text rewardText;
	public Transform bossTransform;
	public List<Image> skillImages;

	Creature bossCreature;

	public static DungeonMapItem Create(Stage stage, Transform parent) {
		GameObject dungeonMapGameObject = PoolingSystem.Instance.InstantiateAPS("DungeonMapItem");
		DungeonMapItem dmi = dungeonMapGameObject.GetComponent<DungeonMapItem>();
		dmi.stage = stage;
		List<Creature> creatures = stage.CreateBosses();
		dmi.bossCreature = null;
		// A stage with no bosses leaves bossCreature null, and the skill loop in UpdateUI then
		// shows no icons.
		if (creatures.Count > 0) {
			dmi.bossCreature = creatures[0];
		}
		dungeonMapGameObject.transform.SetParent(parent, false);
		dmi.UpdateUI();
		dungeonMapGameObject.SetActive(true);
		return dmi;
	}
	
	
	void OnEnable() {
		Player.RewardedStageEvent += RewardedStageEvent;
	}

	void OnDisable() {
		Player.RewardedStageEvent -= RewardedStageEvent;
	}

	void RewardedStageEvent(Stage stage) {
		if (stage == this.stage) {
			UpdateUI();
		}
	}

	void UpdateUI() {
		string title = "STAGE " + stage.level;
		// No reward treasures left means the stage is cleared. The boss and reward parts are
		// hidden and a white CLEAR tag is added to the title.
		if (stage.rewardTreasures.Count == 0) {
			bossTransform.gameObject.SetActive(false);
			rewardText.gameObject.SetActive(false);
			rewardIcon.gameObject.SetActive(false);
			rewardStartText.gameObject.SetActive(false);
			title += " " + "<color=#FFFFFF>[CLEAR]</color>";
		} else {
			bossTransform.gameObject.SetActive(true);
			rewardText.gameObject.SetActive(true);
			rewardIcon.gameObject.SetActive(true);
			rewardStartText.gameObject.SetActive(true);
			Description.text = stage.GetTitle() + " ";
			Treasure firstTreasure = stage.GetFirstTreasure();
			// Only jewel rewards get an icon.
			if (firstTreasure is Jewel) {
				rewardIcon.gameObject.SetActive(true);
				rewardIcon.sprite = firstTreasure.GetIconSprite();
			} else {
				rewardIcon.gameObject.SetActive(false);
			}
			rewardStartText.text = " [";
			rewardText.text = firstTreasure.GetTitle() + "]";
			rewardText.color = firstTreasure.GetColor();
			rewardStartText.color = rewardText.color;
			
			foreach (Image image in skillImages) {
				image.gameObject.SetActive(false);
			}
			int skillCount = 0;
			// Skill codes with no base are skipped, and skillCount packs the shown icons from slot
			// 0: codes A, unknown, B fill slots 0 and 1. The bound on the icon count applies to
			// the loop index, not to skillCount.
			for (int i = 0; bossCreature != null && i < bossCreature.passiveSkillCodes.Count && i < skillImages.Count; i++) {
				string skillCode = bossCreature.passiveSkillCodes[i];
				SkillBase skillBase = SkillBase.GetBase(skillCode);
				if (skillBase != null) {
					skillImages[skillCount].gameObject.SetActive(true);
					skillImages[skillCount].sprite = SceneSingleton<ResourceManager>.Instance.GetSkillSprite(skillBase.abilityName);
					skillCount++;
				}
			}
		}
		this.title.text = title;
	}

	public void TouchedIcon(int index) {
		// The index is an icon slot, so it counts only the skills that have a base, as UpdateUI does.
		string skillCode = bossCreature.passiveSkillCodes.FindAll((code) => SkillBase.GetBase(code) != null)[index];
		SkillBase skillBase = SkillBase.GetBase(skillCode);
		if (skillBase != null) {
			// The popup uses the row title's text and color as its heading.
			SceneSingleton<SimpleInfoPopup>.Instance.Show(skillImages[index].transform.position, skillImages[index].sprite, title.text, skillBase.GetDescription(), title.color);
		}
	}
}
