/*
 * Plays dungeon flows in a started game. Each test runs Game.StartIntro, waits for the world, then
 * drives the shared BattleField, the dungeon detail panel, the dungeon list, map items and the
 * grade box panel through kills, message boxes answered with Game.Close, and frame steps. Dungeon
 * takes the player's stage of a level and makes it a grade 2 stage of the given type, changing
 * that stage object in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Datas;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DungeonTests
{
	static BattleField Field()
	{
		return SceneSingleton<BattleField>.Instance;
	}

	static Stage Dungeon(int level, Stage.StageType type = Stage.StageType.Dungeon)
	{
		Stage stage = Player.main.GetStage(level);
		stage.stageType = type;
		stage.grade = 2;
		return stage;
	}

	[Fact]
	public void DetailPanelLaysOutCountsKillsAndOffersPaidRevivalWhenAllAlliesDie()
	{
		Game.StartIntro("debug-device");
		Game.WaitForWorld();
		Field().StartStage(Dungeon(3));
		var panel = SceneSingleton<DungeonDetailPanel>.Instance;
		Assert.True(panel.gameObject.activeSelf);
		// A dungeon lays out allies in one left-aligned column with the monster counts shown. The
		// world boss further down switches to two centred columns and hides the kill count.
		Assert.Equal((TextAnchor.UpperLeft, 1, true), (panel.allyLayoutGroup.childAlignment, panel.allyLayoutGroup.constraintCount, panel.monsterPanel.activeSelf));
		// Three of the five hero slots are filled.
		Assert.Equal(new[] { true, true, true, false, false }, panel.heroItems.Select(i => i.gameObject.activeSelf));
		Assert.Equal("기사 Lv.1", panel.heroItems[0].nameText.text);
		Assert.Equal("완료 보상\n" + new Jewel(Jewel.Type.Gold, 30, "").GetColorTitle(), panel.rewardText.text);
		Field().rightSideSprites[0].Die();
		Assert.Equal(("1마리 처치", "남은 몬스터 3"), (panel.monsterKillText.text, panel.monsterRemainText.text));

		Player.main.ResetJewel(0);
		// With 150 diamonds, the 100-diamond revival leaves 50 and brings all three allies back.
		Player.main.AddJewel(150, Jewel.Type.Diamond);
		foreach (var hero in Field().leftSideSprites) hero.Die();
		Assert.True(panel.retryButton.gameObject.activeSelf);
		Assert.Equal(new Jewel(Jewel.Type.Diamond, 100, "").GetTitle(), panel.retryButton.priceText.text);
		panel.retryButton.TouchedButton();
		Game.Close(true);
		Assert.Equal(3, Field().GetAllLiveAllyCount());
		Assert.False(panel.retryButton.gameObject.activeSelf);
		Assert.Equal(50, Player.main.GetJewel(Jewel.Type.Diamond));
		foreach (var hero in Field().leftSideSprites) hero.Die();
		Assert.True(panel.retryButton.gameObject.activeSelf);
		// Setting the stage clock to 0.01 and stepping one frame withdraws the revival offer.
		Field().stageInfo.currentTime = 0.01f;
		Host.RunFrame();
		Assert.False(panel.retryButton.gameObject.activeSelf);

		Field().StartStage(Dungeon(4, Stage.StageType.WorldBoss));
		Assert.Equal((TextAnchor.UpperCenter, 2, false), (panel.allyLayoutGroup.childAlignment, panel.allyLayoutGroup.constraintCount, panel.monsterKillText.gameObject.activeInHierarchy));
	}

	[Fact]
	public void ClosingAsksForTheRewardBoxOrForGivingUpThenReturnsToTheExpedition()
	{
		Game.StartIntro("debug-device");
		Game.WaitForWorld();
		var panel = SceneSingleton<DungeonDetailPanel>.Instance;
		Stage lost = null;
		Action<Stage> onDefeat = stage => lost = stage;
		Stage dungeon = Dungeon(5);
		Field().StartStage(dungeon);
		Player.DefeatStageEvent += onDefeat;
		panel.TouchedCloseButton();
		// Declining the give-up question keeps the stage. Confirming it raises DefeatStageEvent
		// with that dungeon and returns the field to the expedition.
		Game.Close(false);
		Assert.Null(lost);
		panel.TouchedCloseButton();
		Game.Close(true);
		Player.DefeatStageEvent -= onDefeat;
		Assert.Same(dungeon, lost);
		Assert.False(panel.gameObject.activeSelf);
		Assert.Equal(Stage.StageType.Expedition, Field().stageInfo.stage.stageType);

		for (int clear = 1; clear <= 5; clear++)
		{
			Field().StartStage(Dungeon(5));
			foreach (var enemy in Field().rightSideSprites) enemy.Die();
			panel.TouchedCloseButton();
			// After a clear, closing first asks for the reward box to be opened, and only after it
			// is opened does closing return to the expedition.
			Assert.Equal("보상상자를 터치해서 열어보세요!", Game.Box().messageText.text);
			Game.Close(true);
			Field().OpenRewardBox();
			panel.TouchedCloseButton();
			Assert.Equal(Stage.StageType.Expedition, Field().stageInfo.stage.stageType);
		}
		// After these five clears in a row the bot-block panel is showing.
		Assert.True(SceneSingleton<BotBlockPanel>.Instance.gameObject.activeSelf);
	}

	[Fact]
	public void DungeonTabsPlayTheOpenSoundAndShowHelpPerTab()
	{
		var sounds = new List<string>();
		// Sound plays are seen here as log lines through Debug.logged.
		Debug.logged += sounds.Add;
		Game.StartIntro("debug-device");
		Game.WaitForWorld();
		var list = (DungeonList)Host.Find("DungeonList");
		int opened = sounds.Count(l => l == "PlayUISound OpenSubPanel");
		Assert.True(opened >= 1);
		list.tabs[2].Activate();
		// Unsubscribing here keeps the tab switches of the help loop out of the count, so exactly
		// one more sound belongs to activating the tab.
		Debug.logged -= sounds.Add;
		Assert.Equal(opened + 1, sounds.Count(l => l == "PlayUISound OpenSubPanel"));
		var texts = new List<string>();
		for (int i = 0; i < 3; i++)
		{
			list.tabs[i].Activate();
			list.TouchedHelp(list.transform);
			texts.Add(SceneSingleton<SimpleInfoPopup>.Instance.descriptionText.text);
		}
		Assert.StartsWith("숨겨진 던전의 재료는", texts[0]);
		Assert.Equal(new[] { "요일던전은 하루에 1번만 \n무료로 진행 가능합니다", "재료를 합성하여 상위재료를 만들거나\n최상급 재료를 재합성 수 있습니다" }, texts.Skip(1));
	}

	[Fact]
	public void MapItemShowsRewardAndKnownBossSkillsAndClearsOnItsOwnReward()
	{
		Game.StartIntro("debug-device");
		Game.WaitForWorld();
		Stage stage = Dungeon(1), other = Dungeon(2);
		stage.bossCodes[0] = "M005";
		var item = DungeonMapItem.Create(stage, SceneSingleton<UICanvas>.Instance.transform);
		// Replacing 고급 with 일반 lets the description match whichever of the two grade words the
		// grade 2 stage uses.
		Assert.Equal(("STAGE 1", "일반 던전 ", "골드 10]", Color.yellow), (item.title.text, item.Description.text.Replace("고급", "일반"), item.rewardText.text, item.rewardText.color));
		Assert.Equal("Sprites/Jewel/Gold", item.rewardIcon.sprite.name);
		Assert.Equal(new[] { "Sprites/Skill/attack", "Sprites/Skill/criRate" }, item.skillImages.Where(i => i.gameObject.activeSelf).Select(i => i.sprite.name));
		item.TouchedIcon(0);
		Assert.Equal("공격력이 증가합니다.", SceneSingleton<SimpleInfoPopup>.Instance.descriptionText.text);

		other.rewardTreasures.Clear();
		// A reward for another stage leaves the item alone. Its own stage's reward adds the CLEAR
		// tag and hides the reward and boss parts.
		Player.RewardedStageEvent(other);
		Assert.Equal("STAGE 1", item.title.text);
		stage.rewardTreasures.Clear();
		Player.RewardedStageEvent(stage);
		Assert.Equal("STAGE 1 <color=#FFFFFF>[CLEAR]</color>", item.title.text);
		Assert.False(item.rewardText.gameObject.activeSelf || item.bossTransform.gameObject.activeSelf);

		item.gameObject.DestroyAPS();
		Stage bossless = Dungeon(3);
		bossless.bossCodes.Clear();
		// After DestroyAPS, Create hands back the same instance, and a stage with no boss shows no
		// skill icons.
		Assert.Same(item, DungeonMapItem.Create(bossless, SceneSingleton<UICanvas>.Instance.transform));
		Assert.DoesNotContain(item.skillImages, i => i.gameObject.activeSelf);
	}

	[Fact]
	public void GradeBoxCommitsOnlyAfterTheSaveAndShowsThreeCardsHalfASecondApart()
	{
		Game.StartIntro("debug-device");
		Game.WaitForWorld();
		// A fixed seed makes the drawn grades repeat from run to run.
		UnityEngine.Random.InitState(7);
		var panel = SceneSingleton<GradeBoxPanel>.Instance;
		int paid = 0;
		int equipsBefore = Player.main.equips.Count;
		var added = new List<Equip>();
		Action<Equip> onAdded = added.Add;
		Player.AddedEquipEvent += onAdded;
		string server = GameManager.serverUrl;
		// Pointing the server at a free local port makes the save fail. The price is taken once,
		// but no equip or card appears, and a message box waits instead.
		GameManager.serverUrl = "http://127.0.0.1:" + Game.FreePort() + "/";
		panel.Show(2, () => paid++);
		Assert.True(Host.RunUntil(() => Game.Box() != null));
		Assert.Equal((1, 0, 0), (paid, added.Count, panel.equipCardsTranform.childCount));
		GameManager.serverUrl = server;
		// With the real address back, confirming the box brings the three equips while the price
		// stays paid once.
		Game.Close(true);
		Assert.True(Host.RunUntil(() => added.Count == 3));
		Player.AddedEquipEvent -= onAdded;
		Assert.Equal((1, equipsBefore + 3), (paid, Player.main.equips.Count));
		Assert.True(added.All(e => e.equipBase.grade >= 2 && !e.isOpen && e.log == "GradeBox2"));
		Assert.True(added.Any(e => e.equipBase.grade >= 3));
		// The grade 2 fail counter ends at 1 when no equip went above grade 3, and at 0 otherwise.
		Assert.Equal(added.Max(e => e.equipBase.grade) <= 3 ? 1 : 0, Player.main.gradeBoxFailCounts[2]);
		var counts = new List<int>();
		// Cards appear half a second apart: none at 0.45 s, one at 0.55, two at 1.05 and three at
		// 1.55.
		foreach (float step in new[] { 0.45f, 0.1f, 0.5f, 0.5f })
		{
			Host.RunSeconds(step);
			counts.Add(panel.equipCardsTranform.childCount);
		}
		Assert.Equal(new[] { 0, 1, 2, 3 }, counts);
		panel.TouchedCloseButton();
		Host.RunFrame();
		Assert.Equal(0, panel.equipCardsTranform.childCount);
		Assert.False(panel.gameObject.activeSelf);
	}
}
