/*
 * Checks the world boss screens after logging in and fetching boss data. The tests cover list
 * items for each boss state, the detail panel's points, entry costs and refusals, and the battle
 * result being sent back. They also cover the rank list cache and the reward draw, with its
 * full-bag refusal and its one-time claim. Login starts a device named after the user, requests
 * boss data, and waits until four bosses are loaded and the queue is empty. Boss picks one of the
 * four by id, and each id is asserted in a different state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Datas;
using UnityEngine;
using Xunit;

public class WorldBossTests
{
	static WorldBossInfo Boss(long id)
	{
		// First throws if no loaded boss has the id.
		return DataManager.Instance.worldBossInfos.First(info => info.id == id);
	}

	static void Login(string user)
	{
		Game.StartIntro(user + "-phone", user);
		Game.WaitForWorld();
		DataManager.Instance.UpdateWorldBossDatas(1);
		Assert.True(Host.RunUntil(() => DataManager.Instance.worldBossInfos.Count == 4 && MFHttpManager.Instance.requestQueue.Count == 0));
	}

	[Fact]
	public void ListItemShowsStateLockAndOpensTheDetail()
	{
		Login("g-boss-list");
		var canvas = SceneSingleton<UICanvas>.Instance.transform;
		var open = WorldBossListItem.Create(Boss(1), canvas);
		// 0.6 seconds of frames let the item fill in its timer text. Boss 1 is open, was found by
		// this player, and shows no lock.
		Host.RunSeconds(0.6f);
		Assert.Equal(("월드보스 STAGE 600", "발견자 " + Player.main.userName, "입장", false), (open.title.text, open.finderText.text, open.openButtonText.text, open.lockIcon.gameObject.activeSelf));
		Assert.Matches(@"^남은시간 01:\d\d:\d\d\n진행도 \d+%$", open.description.text);
		Assert.Equal(Boss(1).GetEquipDice().GetColor(), open.frameImage.color);
		var delayed = WorldBossListItem.Create(Boss(2), canvas);
		var ended = WorldBossListItem.Create(Boss(3), canvas);
		Assert.Equal(("닫힘", true, "보상받기"), (delayed.openButtonText.text, delayed.lockIcon.gameObject.activeSelf, ended.openButtonText.text));
		// Touching a locked item shows the stage requirement box and opens nothing.
		delayed.TouchedOpenButton();
		Assert.Equal("500스테이지 완료 후 입장할 수 있습니다", Game.Box().messageText.text);
		Game.Close(true);
		open.TouchedOpenButton();
		Assert.True(SceneSingleton<WorldBossDetailPanel>.Instance.gameObject.activeSelf);
	}

	[Fact]
	public void DetailEntersTheBattleSendsItsResultAndRefusesClosedOrFullGates()
	{
		Login("g-boss-enter");
		var panel = SceneSingleton<WorldBossDetailPanel>.Instance;
		panel.Show(Boss(4));
		// Boss 4's point text starts in grey, and the boss offers the rank list but no battle
		// button.
		Assert.StartsWith("<color=#808080FF>발견자", panel.pointText.text);
		Assert.Equal((false, true), (panel.battleButton.gameObject.activeSelf, panel.rankListButton.gameObject.activeSelf));
		panel.Hide();
		panel.Show(Boss(1));
		Assert.True(Host.RunUntil(() => MFHttpManager.Instance.requestQueue.Count == 0));
		Assert.Equal("발견자 1000P\n입장 0 x 10P\n처치 0 x 10P\n[총점 1000P]", panel.pointText.text);
		string remain = panel.timeText.text;
		// 1.5 seconds of frames change the remaining-time text, so the panel refreshes it while it
		// is shown.
		Host.RunSeconds(1.5f);
		Assert.NotEqual(remain, panel.timeText.text);
		// With no diamonds, the first battle touch shows the shortage box and queues nothing, and
		// the field stays on the Expedition stage.
		panel.battleButton.TouchedButton();
		Assert.Equal(("다이아이(가) 부족합니다.", 0), (Game.Box().messageText.text, MFHttpManager.Instance.requestQueue.Count));
		Game.Close(true);
		Host.RunSeconds(1);
		Assert.Equal((0, Stage.StageType.Expedition), (Boss(1).worldBossRank.battle, SceneSingleton<BattleField>.Instance.stageInfo.stage.stageType));
		Player.main.AddJewel(1000, Jewel.Type.Diamond);
		var said = new List<string>();
		// Each pass confirms the entry box and waits for the queue to drain. It then either
		// records a refusal box, or kills every enemy and waits until the boss's battle count
		// equals the pass number. Passes 1 to 3 enter and pass 4 is refused.
		for (int battle = 1; battle <= 4; battle++)
		{
			panel.battleButton.TouchedButton();
			Game.Close(true);
			Assert.True(Host.RunUntil(() => MFHttpManager.Instance.requestQueue.Count == 0));
			if (Game.Box() != null) { said.Add(Game.Box().messageText.text); Game.Close(true); continue; }
			Assert.Equal((Stage.StageType.WorldBoss, 2), (SceneSingleton<BattleField>.Instance.stageInfo.stage.stageType, SceneSingleton<DungeonDetailPanel>.Instance.allyLayoutGroup.constraintCount));
			foreach (var enemy in SceneSingleton<BattleField>.Instance.rightSideSprites) enemy.Die();
			Assert.True(Host.RunUntil(() => Boss(1).worldBossRank.battle == battle));
		}
		Assert.Equal(new[] { "입장이 불가능한 차원문 입니다." }, said);
		Assert.Equal((3, 3f), (Boss(1).worldBossRank.battle, Boss(1).worldBossRank.killRate));
		// The three paid entries cost 30, 36 and 43.2, each 1.2 times the one before, which leaves
		// 890.8 compared to six decimal places.
		Assert.Equal(1000 - 30 - 36 - 43.2, Player.main.GetJewel(Jewel.Type.Diamond), 6);

		panel.Hide();
		panel.Show(Boss(2));
		// Boss 2 shows a reward button that cannot be pressed yet and no rank list.
		Assert.Equal((true, false, false), (panel.rewardButton.gameObject.activeSelf, panel.rewardButton.interactable, panel.rankListButton.gameObject.activeSelf));
		// With server time an hour earlier, the battle button leads to a request answered with the
		// gate-closed box. Time is then moved forward again, and the field returns to the
		// fellowship stage.
		MFHttpManager.ServerNow = MFHttpManager.ServerNow.AddHours(-1);
		panel.Hide();
		panel.Show(Boss(2));
		panel.battleButton.TouchedButton();
		Game.Close(true);
		Assert.True(Host.RunUntil(() => Game.Box() != null));
		Assert.Equal("차원문이 닫혔습니다", Game.Box().messageText.text);
		Game.Close(true);
		MFHttpManager.ServerNow = MFHttpManager.ServerNow.AddHours(1);
		SceneSingleton<BattleField>.Instance.StartFellowshipStage();
	}

	[Fact]
	public void RankListDrawsTheRanksAndCachesUntilNewerData()
	{
		Login("g-boss-rank");
		var list = Resources.FindObjectsOfTypeAll<WorldBossRankList>()[0];
		list.Show(3, "ranks");
		Assert.True(Host.RunUntil(() => MFHttpManager.Instance.requestQueue.Count == 0));
		var rows = list.scrollRect.content.GetComponentsInChildren<WorldBossRankItem>();
		// Joins an item's name, points, entries and kill rate, so whole rows can be compared as
		// single strings.
		string Row(WorldBossRankItem r) => r.nameText.text + " " + r.pointText.text + " " + r.challengeText.text + " " + r.killRateText.text;
		Assert.Equal(("1", "검객 2084P 3입장 1.2처치", "궁사왕 52P 2입장 0.6처치"), (rows[0].rankText.text, Row(rows[0]), Row(rows.Last())));
		var own = rows.Single(r => r.nameText.text == Player.main.userName);
		Assert.Equal(((Color)new Color32(0, 234, 255, 255), Color.white, 22), (own.backgroundImage.color, rows[0].backgroundImage.color, rows[0].killRateText.fontSize));
		list.Hide();
		list.Show(3, "ranks");
		Assert.Empty(MFHttpManager.Instance.requestQueue);
		Host.RunFrame();
		Assert.Equal(rows.Length, list.scrollRect.content.GetComponentsInChildren<WorldBossRankItem>().Length);
		// A plain reopen queued nothing. With worldBossUpdateDateTime a minute ahead, the next
		// Show queues one request.
		DataManager.Instance.worldBossUpdateDateTime = DateTime.UtcNow.AddMinutes(1);
		list.Hide();
		list.Show(3, "ranks");
		Assert.Single(MFHttpManager.Instance.requestQueue);
		Input.PressKey(KeyCode.Escape);
		Host.RunFrame();
		Assert.False(list.gameObject.activeSelf);
	}

	[Fact]
	public void ResultDrawsTheWinnerThenRewardsOnceAndShowsFailuresAtOnce()
	{
		Login("g-boss-result");
		var panel = SceneSingleton<WorldBossDetailPanel>.Instance;
		var result = panel.resultPanel;
		panel.Show(Boss(4));
		panel.TouchedRewardButton();
		// Boss 4's reward shows the failure text straight away, with no draw.
		Assert.Equal(("섬멸실패", "보상받기"), (result.winnerText.text, result.rewardButtonText.text));
		result.TouchedCloseButton();
		panel.Hide();

		var sounds = new List<string>();
		Debug.logged += sounds.Add;
		panel.Show(Boss(3));
		panel.TouchedRewardButton();
		Assert.Equal("추첨중", result.rewardButtonText.text);
		// Boss 3's draw shows the drawing text on the button until it changes back. The test polls
		// with 20 passed to RunUntil as its limit and expects the GradeUp sound in the log.
		Assert.True(Host.RunUntil(() => result.rewardButtonText.text == "보상받기", 20));
		Debug.logged -= sounds.Add;
		Assert.Equal(Player.main.userName, result.winnerText.text);
		Assert.Contains("PlayUISound GradeUp", sounds);

		// Filling the bag to EquipBagMax makes the claim refuse with the full-bag box, and
		// removing ten items then leaves room.
		for (int i = Player.main.equips.Count; i < Player.EquipBagMax; i++) Player.main.equips.Add(new Equip(EquipBase.GetBase("Wpn_G1")));
		result.TouchedRewardButton();
		Assert.Equal("장비가방이 가득 찼습니다. 필요없는 장비를 분해해주세요", Game.Box().messageText.text);
		Game.Close(true);
		Player.main.equips.RemoveRange(0, 10);
		Player.main.ResetJewel(0);
		result.TouchedRewardButton();
		// After the claim, HeroBook holds floor(0.5 × 64 × 1.5) = 48, the boss is marked rewarded
		// and the result panel closes. The bag then holds EquipBagMax - 10 + 1 items, and the new
		// last item is grade 5.
		Assert.Equal((Math.Floor(0.5 * 64 * 1.5), true, false), (Player.main.GetJewel(Jewel.Type.HeroBook), Boss(3).IsRewarded(), result.gameObject.activeSelf));
		Assert.Equal((Player.EquipBagMax - 9, 5), (Player.main.equips.Count, Player.main.equips.Last().equipBase.grade));
		Assert.Equal("보상완료", panel.rewardButtonText.text);

		// After logging in again, the reloaded boss 3 no longer needs a reward, and the result
		// shows the winner with the closed text.
		Login("g-boss-result");
		Assert.False(Boss(3).IsNeedReward());
		panel = SceneSingleton<WorldBossDetailPanel>.Instance;
		panel.Show(Boss(3));
		panel.TouchedRewardButton();
		Assert.True(Host.RunUntil(() => MFHttpManager.Instance.requestQueue.Count == 0));
		Assert.Equal((Player.main.userName, "닫힘"), (panel.resultPanel.winnerText.text, panel.resultPanel.rewardButtonText.text));
	}
}
