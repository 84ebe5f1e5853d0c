/*
 * Side panel for a running dungeon or world boss stage. Show stores the stage, sets the layout and
 * note for its type, sets up the retry button and fills the UI. While the panel is enabled, it
 * listens to Player stage and creature events and refreshes the kill counts and the retry button.
 * The close button either leaves a finished stage or, after confirmation, gives up a running one;
 * both paths go back to the fellowship stage.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using Datas;

public class DungeonDetailPanel : SceneSingleton<DungeonDetailPanel> {

	public List<SimpleHeroItem> heroItems;

	public Text title;
	public Text monsterKillText;
	public Text monsterRemainText;
	public Text rewardText;
	public BuyButton retryButton;
	public Button closeButton;
	public GameObject monsterPanel;
	public GridLayoutGroup allyLayoutGroup;
	public Text descriptionText;

	Stage stage;

	public void Show(Stage stage) {
		this.stage = stage;

		// World boss stages show heroes in two centered columns and hide the monster panel. Other
		// stages use one left-aligned column.
		if (stage.stageType != Stage.StageType.WorldBoss) {
			allyLayoutGroup.childAlignment = TextAnchor.UpperLeft;
			allyLayoutGroup.constraintCount = 1;
			
			monsterPanel.SetActive(true);
			descriptionText.text = Localization.Format("던전과 PvP에서는 원정에서 올린 스텟 능력치는 적용되지 않습니다");
		} else {
			allyLayoutGroup.childAlignment = TextAnchor.UpperCenter;
			allyLayoutGroup.constraintCount = 2;
			
			monsterPanel.SetActive(false);
			descriptionText.text = Localization.Format("월드보스의 강인함은 용사의 강화레벨과 도전자의 처치 횟수에 영향을 받습니다.");
		}

		gameObject.SetActive(true);
		// The retry cost comes from a copy of the base named by the stage grade, with the copy's
		// level set to 0.
		UpgradeBase upgradeBase = (UpgradeBase)UpgradeBase.GetBase("RetryDungeon" + stage.grade).DeepCopy();
		upgradeBase.individualLevel = 0;
		// Confirming revives all heroes, hides the button and the result notice, and restarts the
		// stage music.
		retryButton.Init(upgradeBase, () => {
			retryButton.ConfirmQuestionWithAfterAction(Localization.Format("모든 용사를 즉시 부활하시겠습니까?"), () => {
				SceneSingleton<BattleField>.Instance.ResurrectAllHero();
				retryButton.gameObject.SetActive(false);
				SceneSingleton<TopPanel>.Instance.HideResultNotice();
				SceneSingleton<ResourceManager>.Instance.StartMusic(SceneSingleton<BattleField>.Instance.stageInfo);
			});
		});

		UpdateUI();
	}

	public void Hide() {
		gameObject.SetActive(false);
	}

	private void OnEnable() {
		Player.DieOrLiveCreatureEvent += DieOrLiveCreatureEvent;
		Player.ArrivedStageEvent += ArrivedStageEvent;
		Player.VictoryStageEvent += VictoryStageEvent;
		Player.DefeatStageEvent += DefeatStageEvent;
	}

	private void OnDisable() {
		Player.DieOrLiveCreatureEvent -= DieOrLiveCreatureEvent;
		Player.ArrivedStageEvent -= ArrivedStageEvent;
		Player.VictoryStageEvent -= VictoryStageEvent;
		Player.DefeatStageEvent -= DefeatStageEvent;
	}

	private void VictoryStageEvent(Stage stage) {
		UpdateButtons();
	}

	private void DefeatStageEvent(Stage stage) {
		UpdateButtons();
	}

	void DieOrLiveCreatureEvent(CreatureSprite creature) {
		UpdateKillUI();
	}
	
	void ArrivedStageEvent(Stage stage) {
		UpdateKillUI();
	}

	void UpdateUI() {
		title.text = stage.GetFullTitle();

		List<Creature> heroes = null;
		// Rank stages show that ranking's hero list instead of the player's battle heroes. Hero
		// slots past the end of the list are hidden.
		if (stage.playerRank != null) {
			heroes = stage.playerRank.heroList;
		} else {
			heroes = Player.main.GetHeroes(Creature.Type.Battle);
		}

		for (int i = 0; i < heroItems.Count; i++) {
			if (i < heroes.Count) {
				heroItems[i].gameObject.SetActive(true);
				heroItems[i].Init(heroes[i]);
			} else {
				heroItems[i].gameObject.SetActive(false);
			}
		}

		// A reward line appears only when the stage has exactly one reward treasure.
		if (stage.rewardTreasures.Count == 1) {
			Treasure rewardTreasure = stage.GetFirstTreasure();
			rewardText.text = Localization.Format("완료 보상") + "\n" + rewardTreasure.GetColorTitle();
		} else {
			rewardText.text = string.Empty;
		}

		UpdateKillUI();
		UpdateButtons();
	}

	void UpdateKillUI() {
		int totalKill = SceneSingleton<BattleField>.Instance.GetAllEnemyCount();
		int remainCount = SceneSingleton<BattleField>.Instance.GetAllLiveEnemyCount();
		// Kills are total minus live: 12 enemies with 5 left shows 7 killed.
		monsterKillText.text = Localization.Format("{0}마리 처치", totalKill - remainCount);
		monsterRemainText.text = Localization.Format("남은 몬스터 {0}", remainCount);
	}

	void UpdateButtons() {
		// Outside world boss stages, retry appears once every ally is dead, and only if the stage
		// has no time limit or time still remains.
		if (stage.stageType != Stage.StageType.WorldBoss && SceneSingleton<BattleField>.Instance.GetAllLiveAllyCount() == 0) {
			retryButton.gameObject.SetActive(SceneSingleton<BattleField>.Instance.stageInfo.limitTime == 0 || SceneSingleton<BattleField>.Instance.stageInfo.currentTime > 0);
		} else {
			retryButton.gameObject.SetActive(false);
		}
	}

	public void TouchedCloseButton() {
		// If a finished stage still has a reward box, the player is asked to open it first.
		// Otherwise the panel returns to the fellowship stage. Before that, the bot check runs
		// when all enemies are dead and ShowAdmob returns false.
		if (stage.isEndStage) {
			if (SceneSingleton<BattleField>.Instance.IsExistRewardBox()) {
				MFMsgBox.Show(Localization.Format("보상상자를 터치해서 열어보세요!"), string.Empty);
			} else {
				if (SceneSingleton<BattleField>.Instance.GetAllLiveEnemyCount() == 0 && !GameManager.Instance.ShowAdmob(true, 2)) {
					BotBlockPanel.CheckAndShow();
				}
				SceneSingleton<BattleField>.Instance.StartFellowshipStage();
			}
		} else {
			MFMsgBox.ShowOkCancel(Localization.Format("던전 진행을 중단하고 원정으로 돌아가시겠습니까?"), string.Empty, (isOk) => {
				if (isOk) {
					SceneSingleton<BattleField>.Instance.DefeatStage();
					SceneSingleton<BattleField>.Instance.StartFellowshipStage();
				}
			});
		}
	}
}
