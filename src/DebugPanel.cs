/*
 * Debug-only panel of cheats and tools that enables itself at Awake only when GameManager.isDebug
 * is set. Its public Touched and Changed methods are wired to UI buttons and toggles. They act
 * directly on Player.main, the server clock, Time.timeScale and the scene singletons. While the
 * panel is enabled, one coroutine refreshes the clock text every second. A second coroutine runs
 * only while the auto-stat toggle is on and spends gold on hero stats every three seconds.
 * Pressing Space freezes the game and hides the panel's children.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Datas;

public class DebugPanel : MonoBehaviour {
	
	public Toggle autoStatToggle;
	public Toggle debugToggle;
	public InputField speedField;
	public InputField monsterField;
	public InputField stageJumpField;
	public InputField moneyField;
	public InputField timeField;
	public Text currentTime;

	Coroutine autoStatCoroutine;

	private void Awake() {
		gameObject.SetActive(GameManager.isDebug);
	}

	/// <summary>
	/// Makes a card for a random weapon, armor or accessory base of the grade. Its level is random
	/// from 1 to the base's max level inclusive, since the int Random.Range excludes its upper
	/// bound, hence the +1. The card is placed at a random position rate between -2 and 2 on each
	/// axis.
	/// </summary>
	void CreateCard(int grade) {
		EquipBase equipBase = EquipBase.GetRandomEquipBase(grade, new List<EquipBase.Type>() { EquipBase.Type.Wpn, EquipBase.Type.Arm, EquipBase.Type.Acc });
		Equip equip = new Equip(equipBase, UnityEngine.Random.Range(1, equipBase.levelUpUpgradeBase.maxLevel + 1), 1000);
		EquipCard.Create(equip, new Vector2(UnityEngine.Random.value * 4 - 2, UnityEngine.Random.value * 4 - 2), UICanvas.Instance.transform, EquipCard.OpenType.Show);
	}

	void CreateCard(EquipBase equipBase, Vector2 positionRate) {
		Equip equip = new Equip(equipBase, UnityEngine.Random.Range(1, equipBase.levelUpUpgradeBase.maxLevel + 1), 1000);
		EquipCard card = EquipCard.Create(equip, positionRate, UICanvas.Instance.transform, EquipCard.OpenType.Show);
		card.transform.localScale = new Vector3(0.3f, 0.3f, 0.4f);
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetKeyDown(KeyCode.Space)) {
			// Pausing hides every child so the screen is clear. A second press shows them again
			// and sets the scale back to 1, not to any speed set earlier by TouchedSpeedButton.
			if (Time.timeScale > 0) {
				foreach (Transform t in transform) {
					t.gameObject.SetActive(false);
				}
				Time.timeScale = 0;
				StartCoroutine(CaptureScreen());
			} else {
				foreach (Transform t in transform) {
					t.gameObject.SetActive(true);
				}
				Time.timeScale = 1;
			}
		}
	}
	
	private void OnEnable() {
		StartCoroutine(StartTime());
	}

	/// <summary>
	/// Loops while the panel is enabled. Unity stops it when the object is disabled, and OnEnable
	/// starts a fresh one.
	/// </summary>
	IEnumerator StartTime() {
		while (true) {
			yield return new WaitForSeconds(1f);
			currentTime.text = MFHttpManager.ServerNow.ToLocalTime().ToString("MM.dd hh:mm ddd");
		}
	}

	IEnumerator CaptureScreen() {
		yield return new WaitForEndOfFrame();
	}

	/// <summary>
	/// Keeps the handle so that turning the toggle off stops the loop that turning it on started.
	/// </summary>
	public void ChangedAutoStat() {
		if (autoStatToggle.isOn) {
			autoStatCoroutine = StartCoroutine(StartAutoStat());
		} else if (autoStatCoroutine != null) {
			StopCoroutine(autoStatCoroutine);
			autoStatCoroutine = null;
		}
	}

	public void ChangedDebugMode() {
		if (debugToggle.isOn) {
			GameManager.isDebug = true;
		} else {
			GameManager.isDebug = false;
		}
		// Leaves the debug toggle itself visible so the mode can be turned back on.
		foreach (Transform t in transform) {
			if (t.gameObject != debugToggle.gameObject) {
				t.gameObject.SetActive(debugToggle.isOn);
			}
		}
	}

	IEnumerator StartAutoStat() {
		int targetHeroIndex = 0;
		while (true) {
			yield return new WaitForSeconds(3f);
			List<Creature> heros = Player.main.GetHeroes(Creature.Type.Battle);
			// The modulo keeps the index in range even if the hero list shrinks; with no battle hero
			// the turn is skipped.
			if (heros.Count == 0) continue;
			Creature hero = heros[targetHeroIndex % heros.Count];
			
			// Each stat buys one level per turn, and only when gold covers the price for the
			// hero's current stat level. The index then advances, so heroes take turns: with two
			// heroes the order is 0, 1, 0, 1.
			UpgradeBase atkBase = (UpgradeBase)UpgradeBase.GetBase("HeroAtkStat").DeepCopy();
			if (atkBase.GetLvUpPrice((int)hero.atkStat, 1) <= Player.main.GetJewel(Jewel.Type.Gold)) {
				Player.main.AddJewel(-atkBase.GetLvUpPrice((int)hero.atkStat, 1), Jewel.Type.Gold, reason: "Debug");
				hero.UpStatAtk(1);
			}
			
			UpgradeBase vitBase = (UpgradeBase)UpgradeBase.GetBase("HeroVitStat").DeepCopy();
			if (vitBase.GetLvUpPrice((int)hero.vitStat, 1) <= Player.main.GetJewel(Jewel.Type.Gold)) {
				Player.main.AddJewel(-vitBase.GetLvUpPrice((int)hero.vitStat, 1), Jewel.Type.Gold, reason: "Debug");
				hero.UpStatVit(1);
			}
			
			targetHeroIndex++;
		}
	}

	public void TouchedAddHourButton() {
		int hour;
		// TryParse leaves 0 on unreadable input, so a bad field leaves the clock as it is.
		int.TryParse(timeField.text, out hour);
		MFHttpManager.ServerNow = MFHttpManager.ServerNow.AddHours(hour);
	}

	public void TouchedSpeedButton() {
		int speed;
		// Unreadable text parses to 0, which sets the time scale to 0 and freezes the game.
		int.TryParse(speedField.text, out speed);
		Time.timeScale = speed;
	}

	public void TouchedRebirthButton() {
		SceneSingleton<WorldManager>.Instance.ReturnGame(1);
	}

	public void TouchedNewButton() {
		MFMsgBox.ShowOkCancel("Reset All Data?", string.Empty, (isOk) => {
			if (isOk) {
				SceneSingleton<WorldManager>.Instance.ResetGame();
			}
		});
	}

	public void TouchedIntroButton() {
		Singleton<AccountManager>.Instance.Logout();
		SceneSingleton<WorldManager>.Instance.GotoIntro();
	}

	public void TouchedSaveButton() {
		SceneSingleton<BottomPanel>.Instance.dungeonDimButton.gameObject.SetActive(false);
		SceneSingleton<BottomPanel>.Instance.pvpDimButton.gameObject.SetActive(false);
		// Resets the weekly dungeon date, rewards and try count before saving to the server.
		Player.main.weekDungeonDateTime = MFHttpManager.ServerNow;
		Player.main.weekDungeonRewards.Clear();
		Player.main.weekDungeonTry = -1;
		DataManager.Instance.SaveWithServer();
	}

	public void TouchedShowMeTheMoney() {
		// Gold grows to 1001 times its current amount. Each other currency gets a flat 9000.
		Player.main.AddJewel((double)Player.main.gold * 1000d, Jewel.Type.Gold, reason: "Debug");
		Player.main.AddJewel(9000, Jewel.Type.HeroScroll, reason: "Debug");
		Player.main.AddJewel(9000, Jewel.Type.EquipPiece, reason: "Debug");
		Player.main.AddJewel(9000, Jewel.Type.HeroBook, reason: "Debug");
		Player.main.AddJewel(9000, Jewel.Type.WpnStone, reason: "Debug");
		Player.main.AddJewel(9000, Jewel.Type.ArmStone, reason: "Debug");
		Player.main.AddJewel(9000, Jewel.Type.AccStone, reason: "Debug");
		Player.main.AddJewel(9000, Jewel.Type.Diamond, reason: "Debug");
		Player.main.AddJewel(9000, Jewel.Type.SkyStone, reason: "Debug");
		for (int grade = 1; grade <= 15; grade++) {
			// Material codes are the two-digit grade, then _G, then the level: grade 7 level 4
			// gives 07_G4. That makes 15 grades times 3 levels, or 45 codes at 100 each.
			for (int level = 3; level <= 5; level++) {
				Player.main.AddMaterial(grade.ToString("00") + "_G" + level, 100, reason: "Debug");
			}
		}
	}

	public void TouchedMoney() {
		int money;
		int.TryParse(moneyField.text, out money);
		Player.main.ResetJewel(money);
	}

	public void TouchedTimeButton() {
		int min;
		int.TryParse(timeField.text, out min);
		// Moving previousDateTime back widens its gap to now by that many minutes. The flag then
		// asks WorldManager to run its pause process.
		Player.main.previousDateTime = Player.main.previousDateTime.AddMinutes(-min);
		SceneSingleton<WorldManager>.Instance.needPauseProcess = true;
	}

	public void TouchedStageUpButton() {
		// Kills every living enemy on the right side and clears every hero's cool time.
		foreach (CreatureSprite c in SceneSingleton<BattleField>.Instance.rightSideSprites) {
			if (c.creature.IsLive()) {
				c.Die();
			}
		}
		foreach (Creature hero in Player.main.heroes) {
			hero.RemoveCoolTime();
		}
	}

	public void TouchedStageJumpButton() {
		int stageLevel;
		int.TryParse(stageJumpField.text, out stageLevel);
		int monsterIndex;
		int.TryParse(monsterField.text, out monsterIndex);
		// Stage level falls back to 1 when the field is empty or not positive. A positive monster
		// number replaces both the servant and boss lists with that single monster; otherwise the
		// stage keeps its own creatures.
		if (stageLevel <= 0) {
			stageLevel = 1;
		}
		Stage stage = Player.main.GetStage(stageLevel);
		if (monsterIndex > 0) {
			stage.servantCodes.Clear();
			stage.bossCodes.Clear();
			stage.servantCodes.Add(CreatureBase.MonsterCodeFromIntCode(monsterIndex));
			stage.bossCodes.Add(CreatureBase.MonsterCodeFromIntCode(monsterIndex));
		}
		SceneSingleton<BattleField>.Instance.StartStage(stage);
	}

}
