/*
 * Tests that drive the game world through a simulated host. Each test starts the intro with a
 * device id, and sometimes a second id, waits for the world, and then works the debug panel, the
 * player and the battle field while checking the state that results. Simulated time advances only
 * through Host.RunSeconds, RunFrame and RunUntil. Player.main, the server clock, Time.timeScale
 * and the static stage events are shared between tests, so handlers are removed once they are no
 * longer needed.
 */
using System;
using System.Linq;
using Datas;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class WorldTests
{
	/// <summary>
	/// Resources.FindObjectsOfTypeAll also returns inactive objects, so the panel is found even
	/// while it is hidden, which the first test depends on. The first match is used.
	/// </summary>
	static DebugPanel Panel()
	{
		return Resources.FindObjectsOfTypeAll<DebugPanel>()[0];
	}

	static BattleField Field()
	{
		return SceneSingleton<BattleField>.Instance;
	}

	[Fact]
	public void DebugPanelShowsOnlyForADebugAccountWithTheServerClock()
	{
		// An account started with a plain device id and a second id must leave the panel hidden.
		// The next intro, started with the debug device id alone, shows it.
		Game.StartIntro("plain-phone", "g-plain");
		Game.WaitForWorld();
		Assert.False(Panel().gameObject.activeSelf);

		Game.StartIntro("debug-device");
		Game.WaitForWorld();
		Assert.True(Panel().gameObject.activeSelf);
		Panel().timeField.text = "2";
		// Two hours are added to the server clock. After 1.1 simulated seconds the gap is about
		// 2.0003 h, inside the allowed range of 2 to 2.01 h.
		DateTime before = MFHttpManager.ServerNow;
		Panel().TouchedAddHourButton();
		Host.RunSeconds(1.1f);
		Assert.InRange((MFHttpManager.ServerNow - before).TotalHours, 2, 2.01);
		// The label may have been written up to a second before this check, so text formatted from
		// now or from one second earlier is accepted.
		Assert.Contains(Panel().currentTime.text, new[] { 0, -1 }.Select(s => MFHttpManager.ServerNow.AddSeconds(s).ToLocalTime().ToString("MM.dd hh:mm ddd")));

		// Space pauses the game (timeScale 0) and hides the clock label while paused. A second
		// Space restores timeScale 1 and shows the label again.
		Input.PressKey(KeyCode.Space);
		Host.RunFrame();
		Assert.Equal(0, Time.timeScale);
		Host.Execute("wait 2");
		Assert.False(Panel().currentTime.gameObject.activeSelf);
		Input.PressKey(KeyCode.Space);
		Host.RunFrame();
		Assert.Equal(1, Time.timeScale);
		Assert.True(Panel().currentTime.gameObject.activeSelf);
		Panel().speedField.text = "3";
		Panel().TouchedSpeedButton();
		Assert.Equal(3, Time.timeScale);
		Game.Init();
	}

	[Fact]
	public void AutoStatBuysLevelsForBattleHeroesInTurnWhileGoldCovers()
	{
		Game.StartIntro("debug-device");
		Game.WaitForWorld();
		// Gold starts at exactly 30. In the first 3.05 s, two buys (hero 0 atk, then hero 0 vit)
		// spend 20 of it. Hero 1 atk takes the last 10, and then buying stops at zero gold.
		Player.main.ResetJewel(0);
		Player.main.AddJewel(30, Jewel.Type.Gold);
		var heroes = Player.main.GetHeroes(Creature.Type.Battle);
		Panel().autoStatToggle.isOn = true;
		Host.RunSeconds(3.05f);
		Assert.Equal(new[] { 1, 1, 0 }, new[] { (int)heroes[0].atkStat, (int)heroes[0].vitStat, (int)heroes[1].atkStat });
		Assert.Equal(10, Player.main.gold);
		Host.RunSeconds(3);
		Assert.Equal(new[] { 1, 0 }, new[] { (int)heroes[1].atkStat, (int)heroes[1].vitStat });
		Assert.Equal(0, Player.main.gold);
		// With the toggle off, nothing is bought even with 1000 gold available.
		Panel().autoStatToggle.isOn = false;
		Player.main.AddJewel(1000, Jewel.Type.Gold);
		Host.RunSeconds(4);
		Assert.Equal(0, (int)heroes[2].atkStat);
	}

	[Fact]
	public void StageUpWinsTheStageAndTheRewardBoxLeadsToTheNextOne()
	{
		Game.StartIntro("debug-device");
		Game.WaitForWorld();
		Player.main.ResetJewel(0);
		Stage won = null;
		Action<Stage> onVictory = stage => won = stage;
		// The handler is attached only around the stage-up call, so this static event does not
		// reach later tests.
		Player.VictoryStageEvent += onVictory;
		Panel().TouchedStageUpButton();
		Player.VictoryStageEvent -= onVictory;
		Assert.Equal(Player.main.currentStage, won.level);
		Assert.Equal(0, Field().GetAllLiveEnemyCount());
		Assert.True(Field().IsExistRewardBox());
		Assert.Equal(won.level, Player.main.topClearStage);
		// Opening the box from zero gold gives level × 10 gold, moves to the next stage and spawns
		// 4 enemies there.
		Field().OpenRewardBox();
		Assert.Equal(won.level * 10, Player.main.gold);
		Assert.Equal(won.level + 1, Player.main.currentStage);
		Assert.Equal(4, Field().GetAllLiveEnemyCount());
		Assert.False(Field().IsExistRewardBox());

		// A jump to stage 12 with monster field 2 fills the right side with exactly two M002
		// creatures.
		Panel().stageJumpField.text = "12";
		Panel().monsterField.text = "2";
		Panel().TouchedStageJumpButton();
		Assert.Equal(12, Field().stageInfo.stage.level);
		Assert.True(Field().rightSideSprites.All(s => s.creature.code == "M002") && Field().GetAllEnemyCount() == 2);
		// Text that is not a number sends the jump to stage 1.
		Panel().stageJumpField.text = "x";
		Panel().TouchedStageJumpButton();
		Assert.Equal(1, Field().stageInfo.stage.level);

		Panel().TouchedRebirthButton();
		Assert.Equal(1, Player.main.currentStage);
	}

	[Fact]
	public void CreaturesHitTheFirstLiveFoeEachSecondUntilASideFallsAndADungeonWaitsForRevival()
	{
		Game.StartIntro("fight-phone", "g-fight");
		Game.WaitForWorld();
		Transform front = SceneSingleton<WorldCanvas>.Instance.frontUI;
		// The wait is at most one attack interval for the first damage texts.
		Assert.True(Host.RunUntil(() => front.GetComponentsInChildren<DamageText>().Length > 0, CreatureSprite.AttackInterval));
		// Every attack lands on the first foe of the other side. Ally 0 takes three hits of 8,
		// which leaves 276 of 300, and enemy 0 ends at 0 hp.
		Assert.Equal(new[] { "20", "30", "35", "8", "8", "8" }, front.GetComponentsInChildren<DamageText>().Select(t => t.text.text));
		Assert.Equal((0.0, 300.0 - 24), (Field().rightSideSprites[0].creature.hp, Field().leftSideSprites[0].creature.hp));
		Assert.True(Host.RunUntil(Field().IsExistRewardBox, 40));
		Assert.Equal((1, 3), (Player.main.topClearStage, Field().GetAllLiveAllyCount()));

		Stage lost = null;
		Action<Stage> onDefeat = stage => lost = stage;
		Player.DefeatStageEvent += onDefeat;
		// Stage 4 is marked as a dungeon before it starts. The defeat event fires, but isEndStage
		// stays false, so the stage waits instead of ending.
		Stage dungeon = Player.main.GetStage(4);
		dungeon.stageType = Stage.StageType.Dungeon;
		Field().StartStage(dungeon);
		Assert.True(Host.RunUntil(() => lost != null, 30));
		Assert.Equal((0, false), (Field().GetAllLiveAllyCount(), dungeon.isEndStage));
		// After the heroes are revived, fighting resumes, and creature 3 on the right loses hp
		// within three attack intervals.
		Field().ResurrectAllHero();
		double dragonHp = Field().rightSideSprites[3].creature.hp;
		Host.RunSeconds(CreatureSprite.AttackInterval * 3);
		Assert.True(Field().rightSideSprites[3].creature.hp < dragonHp);
		Assert.True(Host.RunUntil(() => dungeon.isEndStage, 60));
		Player.DefeatStageEvent -= onDefeat;
		Assert.Equal(0, Field().GetAllLiveAllyCount());
	}

	[Fact]
	public void SaveResetsTheWeeklyDungeonAndTheNextLoginBringsTheDataBack()
	{
		Game.StartIntro("save-phone", "g-save");
		Game.WaitForWorld();
		Player.main.ResetJewel(0);
		// The money field 77 gives 77 gold. Show-me-the-money then adds 77 × 1000 gold, 9000
		// diamonds and 100 of material 07_G3.
		Panel().moneyField.text = "77";
		Panel().TouchedMoney();
		Player.main.weekDungeonTry = 3;
		Player.main.weekDungeonRewards.Add("x");
		Panel().TouchedShowMeTheMoney();
		Assert.Equal(77 + 77 * 1000, Player.main.gold);
		Assert.Equal(77 + 9000, Player.main.GetJewel(Jewel.Type.Diamond));
		Assert.Equal(100, Player.main.materials["07_G3"]);
		Panel().TouchedSaveButton();
		Assert.Equal(-1, Player.main.weekDungeonTry);
		// The request queue is drained first, so the save reaches the server before the session is
		// closed.
		Host.RunUntil(() => MFHttpManager.Instance.requestQueue.Count == 0);

		Panel().TouchedNewButton();
		Game.Close(true);
		Assert.Equal(0, Player.main.gold);
		// The intro login brings back the saved gold, an empty weekly reward list and three battle
		// heroes.
		Panel().TouchedIntroButton();
		Game.WaitForWorld();
		Assert.Equal(77 + 77 * 1000, Player.main.gold);
		Assert.Empty(Player.main.weekDungeonRewards);
		Assert.Equal(3, Player.main.GetHeroes(Creature.Type.Battle).Count);
	}

	[Fact]
	public void PauseHandlingResetsDailyQuestsAfterMidnightAndWeeklyOnesAfterSunday()
	{
		Game.StartIntro("debug-device");
		Game.WaitForWorld();
		DateTime now = MFHttpManager.ServerNow;
		// Sets a daily and a weekly quest marker and backdates the last-seen time, so each
		// time-button press is judged against that time.
		void Progress(DateTime previous)
		{
			Player.main.questValues["QuestDayLogin"] = 1;
			Player.main.upgradeLevels["QuestWeekReturn"] = 1;
			Player.main.previousDateTime = previous;
		}
		// Time field 1 keeps both quests and moves previousDateTime up to the current time, within
		// one second.
		Progress(now.Date.AddMinutes(1));
		Panel().timeField.text = "1";
		Panel().TouchedTimeButton();
		Host.RunFrame();
		Assert.True(Player.main.questValues["QuestDayLogin"] == 1 && Player.main.upgradeLevels.ContainsKey("QuestWeekReturn"));
		Assert.Equal(now, Player.main.previousDateTime, TimeSpan.FromSeconds(1));

		Progress(now.Date.AddMinutes(1));
		Panel().timeField.text = "2";
		Panel().TouchedTimeButton();
		Host.RunFrame();
		Assert.Equal(0, Player.main.questValues["QuestDayLogin"]);
		// The weekly quest survives unless today is itself a Sunday.
		Assert.Equal(now.DayOfWeek != DayOfWeek.Sunday, Player.main.upgradeLevels.ContainsKey("QuestWeekReturn"));

		// DayOfWeek.Sunday is 0, so subtracting the day number gives the latest Sunday at 00:01.
		// On a Wednesday (3), for example, that is three days back.
		Progress(now.Date.AddDays(-(int)now.DayOfWeek).AddMinutes(1));
		Panel().timeField.text = "2";
		Panel().TouchedTimeButton();
		Host.RunFrame();
		Assert.False(Player.main.upgradeLevels.ContainsKey("QuestWeekReturn"));
	}

	[Fact]
	public void DamageTextColoursScalesAndReturnsToThePool()
	{
		Game.StartIntro("debug-device");
		Game.WaitForWorld();
		Creature hero = Player.main.heroes[0], monster = Field().rightSideSprites[0].creature;
		// 10% of the hero's hpMax shows as "30" in the left-side colour at speed 1, with scale
		// 1.1. The gradient's bottom red is half the colour's red, since the colour is stored in
		// 0–255.
		DamageText hit = DamageText.Show(hero, hero.creatureBase.hpMax * 0.1, false);
		Assert.Equal(("30", (Color)DamageText.LeftSideDamageColor, 1f, "Normal"), (hit.text.text, hit.text.color, hit.animator.speed, hit.animator.lastTrigger));
		Assert.Equal(1.1f, hit.transform.localScale.x, 4);
		Assert.Equal(DamageText.LeftSideDamageColor.r / 255f * 0.5f, hit.gradient.bottomColor.r, 4);
		DamageText critical = DamageText.Show(monster, monster.creatureBase.hpMax, true);
		Assert.Equal(("Critical\n" + CurrencyConverter.ToExtensionCurrencyString(monster.creatureBase.hpMax), (Color)DamageText.RightSideCriticalDamageColor, 1.3f, "Critical"), (critical.text.text, critical.text.color, critical.transform.localScale.x, critical.animator.lastTrigger));
		// A negative amount is treated as a heal. It shows as "+1.5K" in the heal colour and plays
		// at speed 0.7.
		DamageText heal = DamageText.Show(hero, -1500, false);
		Assert.Equal(("+1.5K", (Color)DamageText.HealColor, 0.7f), (heal.text.text, heal.text.color, heal.animator.speed));
		// The heal text is still active at 1.9 s and gone by 2.1 s. The next pooled DamageText
		// reuses one of the three objects.
		Host.RunSeconds(1.9f);
		Assert.True(heal.gameObject.activeSelf);
		Host.RunSeconds(0.2f);
		Assert.False(heal.gameObject.activeSelf);
		Assert.Contains(PoolingSystem.Instance.InstantiateAPS("DamageText"), new[] { hit.gameObject, critical.gameObject, heal.gameObject });
	}

	[Fact]
	public void WorldCanvasFindsItsLayersAndClearsPooledUisPastThirty()
	{
		Game.StartIntro("debug-device");
		Game.WaitForWorld();
		WorldCanvas canvas = SceneSingleton<WorldCanvas>.Instance;
		Assert.Equal(("BackUI", "MiddleUI", "FrontUI"), (canvas.backUI.name, canvas.middleUI.name, canvas.frontUI.name));
		// The scale is 100 × the reference size of 720×1280 divided by the screen size. A
		// 1440-pixel-wide screen, for example, gives an x of 50.
		Assert.Equal(new Vector2(100 * 720f / Screen.width, 100 * 1280f / Screen.height), canvas.worldToCanvas);
		while (canvas.middleUI.childCount < 30) CreatureUI.Create(Player.main.heroes[0]);
		canvas.ClearPooled();
		Assert.NotEmpty(canvas.middleUI.GetComponentsInChildren<CreatureUI>(false));
		CreatureUI.Create(Player.main.heroes[0]);
		canvas.ClearPooled();
		Assert.Empty(canvas.middleUI.GetComponentsInChildren<CreatureUI>(false));
	}

	class BackPanel : MonoBehaviour, IPressedBackKey
	{
		public int pressed;
		/// <summary>
		/// Counts each back-key call and returns true.
		/// </summary>
		public bool OnPressedBackKey() { pressed++; return true; }
	}

	[Fact]
	public void TheBackKeyGoesToTheFrontMostActivePanel()
	{
		Game.StartIntro("debug-device");
		Game.WaitForWorld();
		// Front is built after Back. The first Escape reaches only Front, and once Front is
		// deactivated, the second Escape reaches Back.
		var back = Host.Build("Back", null, new[] { typeof(BackPanel) }).GetComponent<BackPanel>();
		var front = Host.Build("Front", null, new[] { typeof(BackPanel) }).GetComponent<BackPanel>();
		Input.PressKey(KeyCode.Escape);
		Host.RunFrame();
		front.gameObject.SetActive(false);
		Input.PressKey(KeyCode.Escape);
		Host.RunFrame();
		Assert.Equal((1, 1), (front.pressed, back.pressed));
	}
}
