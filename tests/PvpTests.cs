/*
 * Checks the PvP rank list and reward list screens after a social login. Rank rows follow the
 * server's order, with styling for the top ranks and the player's own row, and fetched data is
 * reused when a list is reopened. The tests also cover the connection error box, the player detail
 * panel, Escape closing one layer at a time, and the reward table being fetched again once enough
 * server time passes. Rows collects the item components under a list, and the tests treat an empty
 * MFHttpManager queue as the sign that a fetch has finished.
 */
using System.Linq;
using Datas;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PvpTests
{
	/// <summary>
	/// Returns only active items, in hierarchy order, because includeInactive is not passed.
	/// </summary>
	static T[] Rows<T>(Component list) where T : Component
	{
		return list.GetComponentsInChildren<T>();
	}

	[Fact]
	public void RankListDrawsServerOrderCachesAndOpensThePlayerDetail()
	{
		Game.StartIntro("pvp-phone", "g-pvp");
		Game.WaitForWorld();
		var list = Resources.FindObjectsOfTypeAll<PvpRankList>()[0];
		list.Show(RankInfo.Type.Pvp, 1, "PvP");
		Assert.True(Host.RunUntil(() => MFHttpManager.Instance.requestQueue.Count == 0));
		var rows = Rows<PvpRankItem>(list);
		Assert.Equal(new[] { "1 검객 2400점 7연승 40승\n5패", "2 궁사왕 2100점 3연승 35승\n9패" }, rows.Take(2).Select(r => r.rankText.text + " " + r.nameText.text + " " + r.pointText.text + " " + r.winStreak.text + " " + r.winLoseText.text));
		// Rank 1 gets a badge sprite, an orange streak colour and font size 25. Rank 2 takes its
		// point text's colour and size 22.
		Assert.Equal(("Sprites/RankBadge/1", (Color)new Color32(246, 155, 18, 255), 25), (rows[0].icon.sprite.name, rows[0].winStreak.color, rows[0].winStreak.fontSize));
		Assert.Equal((rows[1].pointText.color, 22), (rows[1].winStreak.color, rows[1].winStreak.fontSize));
		// The player's own row is tinted cyan, while other rows stay white.
		var own = rows.Single(r => r.nameText.text == Player.main.userName);
		Assert.Equal((Color)new Color32(0, 234, 255, 255), own.backgroundImage.color);
		Assert.Equal(Color.white, rows[0].backgroundImage.color);

		list.Hide();
		// Reopening with the same type and page queues no request and draws the same number of
		// rows, so the fetched list is reused.
		list.Show(RankInfo.Type.Pvp, 1, "PvP");
		Assert.Empty(MFHttpManager.Instance.requestQueue);
		Assert.Equal(rows.Length, Rows<PvpRankItem>(list).Length);

		list.Hide();
		list.Show(RankInfo.Type.Sky, 1, "Sky");
		Assert.True(Host.RunUntil(() => MFHttpManager.Instance.requestQueue.Count == 0));
		Assert.Equal(("42층", ""), (Rows<PvpRankItem>(list)[0].winStreak.text, Rows<PvpRankItem>(list)[0].winLoseText.text));

		list.Hide();
		// With rankUpdateDateTime a minute ahead, the list is fetched again. The free port has no
		// listener, so the fetch raises the connection error box.
		DataManager.Instance.rankUpdateDateTime = System.DateTime.UtcNow.AddMinutes(1);
		string server = GameManager.serverUrl;
		GameManager.serverUrl = "http://127.0.0.1:" + Game.FreePort() + "/";
		list.Show(RankInfo.Type.Pvp, 1, "PvP");
		Assert.True(Host.RunUntil(() => Game.Box() != null));
		// The url is restored before OK, and the rows still show the earlier data afterwards.
		GameManager.serverUrl = server;
		Assert.Equal("서버에 접속할 수 없습니다. 네트웍 연결을 확인해 주세요.", Game.Box().messageText.text);
		Game.Close(true);
		Assert.Equal("검객", Rows<PvpRankItem>(list)[0].nameText.text);

		// Opening the second row's detail fills the player panel. The first Escape closes only
		// that panel and the second closes the list.
		Rows<PvpRankItem>(list)[1].TouchedDetailButton();
		Assert.True(Host.RunUntil(() => list.playerPanelDim.activeSelf));
		Assert.Equal(("궁사왕", "2위", "2100점", "궁수, 성직자"), (list.playerPanel.nameText.text, list.playerPanel.rankText.text, list.playerPanel.pointText.text, list.playerPanel.heroesText.text));
		Input.PressKey(KeyCode.Escape);
		Host.RunFrame();
		Assert.Equal((false, true), (list.playerPanelDim.activeSelf, list.gameObject.activeSelf));
		Input.PressKey(KeyCode.Escape);
		Host.RunFrame();
		Assert.False(list.gameObject.activeSelf);
	}

	[Fact]
	public void RewardTableShowsRankBandsAndIsFetchedAgainAfterAnHour()
	{
		Game.StartIntro("pvp-phone", "g-pvp");
		Game.WaitForWorld();
		var list = Resources.FindObjectsOfTypeAll<PvpRewardList>()[0];
		list.Show(RankInfo.Type.Pvp, 1, "Rewards");
		Assert.True(Host.RunUntil(() => MFHttpManager.Instance.requestQueue.Count == 0));
		var rows = Rows<PvpRewardItem>(list);
		Assert.Equal(new[] { "1위", "2~10위", "상위 5%" }, rows.Select(r => r.rankText.text));
		Assert.Equal(new[] { true, true, false }, rows[0].rewardText.Select(t => t.gameObject.activeSelf));
		Assert.Equal(("다이아 500", Color.cyan, "Sprites/Jewel/Diamond"), (rows[0].rewardText[0].text, rows[0].rewardText[0].color, rows[0].rewardImages[0].sprite.name));

		list.Hide();
		// After 59 minutes of server time the cached table is still served. Two more minutes take
		// it past the hour, so Show queues one new request.
		MFHttpManager.ServerNow = MFHttpManager.ServerNow.AddMinutes(59);
		list.Show(RankInfo.Type.Pvp, 1, "Rewards");
		Assert.Empty(MFHttpManager.Instance.requestQueue);
		Assert.Equal(3, Rows<PvpRewardItem>(list).Length);
		list.Hide();
		MFHttpManager.ServerNow = MFHttpManager.ServerNow.AddMinutes(2);
		list.Show(RankInfo.Type.Pvp, 1, "Rewards");
		Assert.Single(MFHttpManager.Instance.requestQueue);
		Input.PressKey(KeyCode.Escape);
		Host.RunFrame();
		Assert.False(list.gameObject.activeSelf);
	}
}
