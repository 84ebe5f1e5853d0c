/*
 * Checks the quest screens after login. Daily and weekly rows show progress, and a reward claim
 * raises a row to its next level until the row is complete. A QuestEvent mail event multiplies
 * rewards, and enabling the list counts a login and applies the day and week resets. The
 * recommender panel checks names locally and then against the server, and locks once a recommender
 * is set. Rows finds the row items under a named child list of the first QuestList, inactive rows
 * included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Datas;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class QuestTests
{
	static List<QuestListItem> Rows(string list)
	{
		// Includes inactive items, so indexes match the whole table rather than only the rows on
		// screen.
		return Resources.FindObjectsOfTypeAll<QuestList>()[0].transform.Find(list + "/content").GetComponentsInChildren<QuestListItem>(true).ToList();
	}

	[Fact]
	public void QuestRowsShowProgressAndClaimRewardsUpToTheirMaxLevel()
	{
		Game.StartIntro("quest-phone", "g-quest");
		Game.WaitForWorld();
		Assert.Equal(TreasureBar.VisibleType.UpGrade, SceneSingleton<TreasureBar>.Instance.visibleType);
		var daily = Rows("QuestDayList");
		Assert.Equal(new[] { "로그인 1회", "복귀 보상 1회 받기", "요일 던전 1회 클리어" }, daily.Take(3).Select(r => r.titleText.text));
		Assert.Equal("일일 퀘스트 10개 완료", Rows("QuestWeekList")[2].titleText.text);
		QuestListItem login = daily[0], pvp = daily[4];
		Assert.Equal(("1 / 1", 1f, true, "10", "Sprites/Jewel/Diamond"), (login.descriptionText.text, login.fillImage.fillAmount, login.rewardButton.interactable, login.rewardValueText.text, login.rewardTreasureIcon.sprite.name));
		// The PvP row needs 3 and has 0, so its reward button is off and touching it adds no
		// diamonds.
		Assert.Equal(("0 / 3", false), (pvp.descriptionText.text, pvp.rewardButton.interactable));
		Player.main.ResetJewel(0);
		pvp.TouchedRewardButton();
		Assert.Equal(0, Player.main.GetJewel(Jewel.Type.Diamond));
		// Progress may pass the goal: it shows "4 / 3" while the fill stays at 1.
		Player.main.AddQuestValue("QuestDayPvP", 4);
		Assert.Equal(("4 / 3", 1f), (pvp.descriptionText.text, pvp.fillImage.fillAmount));

		// A QuestEvent mail event with rewardValue 2 makes the reward read "10 x2". A claim
		// through Host.Execute then moves the login row to its next level, which needs 2.
		DataManager.Instance.mailEvents["QuestEvent"] = new MailData() { rewardValue = 2 };
		Player.UpdatedMailEvent();
		Assert.Equal("10 x2", login.rewardValueText.text);
		Host.Execute("tap QuestListItem.0 TouchedRewardButton");
		Assert.Equal(("로그인 2회", "1 / 2", false), (login.titleText.text, login.descriptionText.text, login.rewardButton.interactable));
		// With the login count set to 3, three more taps claim what is left and the row ends
		// complete. The diamonds, which started at 0, total 60.
		Player.main.questValues["QuestDayLogin"] = 3;
		for (int i = 0; i < 3; i++) login.TouchedRewardButton();
		DataManager.Instance.mailEvents.Clear();
		Assert.Equal(60, Player.main.GetJewel(Jewel.Type.Diamond));
		Assert.Equal(("보상완료", false), (login.descriptionText.text, login.rewardButton.gameObject.activeSelf));
	}

	[Fact]
	public void ReopeningTheQuestsCountsALoginAndResetsAfterMidnightAndSunday()
	{
		Game.StartIntro("quest-phone-2", "g-quest-2");
		Game.WaitForWorld();
		var quests = Resources.FindObjectsOfTypeAll<QuestList>()[0];
		// TouchedHelp shows the daily text while the first tab is on, and the weekly text once
		// tabs[1] is on.
		quests.TouchedHelp(quests.transform);
		Assert.Equal("일일퀘스트는 매일 자정에\n초기화 됩니다", SceneSingleton<SimpleInfoPopup>.Instance.descriptionText.text);
		quests.tabs[1].isOn = true;
		quests.TouchedHelp(quests.transform);
		Assert.Equal("주간퀘스트는 매주 일요일에\n초기화 됩니다", SceneSingleton<SimpleInfoPopup>.Instance.descriptionText.text);

		Player.main.questValues["QuestWeekReturn"] = 3;
		// Disabling and then enabling the list counts one more login, raising it to 2, and leaves
		// QuestWeekReturn at 3.
		quests.gameObject.SetActive(false);
		quests.gameObject.SetActive(true);
		Assert.Equal((2.0, 3.0), (Player.main.questValues["QuestDayLogin"], Player.main.questValues["QuestWeekReturn"]));
		DateTime now = MFHttpManager.ServerNow;
		// previousDateTime is set one minute before the latest Sunday midnight, which is now.Date
		// minus DayOfWeek days. On a Wednesday, for example, that is 3 days back and then 1 minute
		// earlier, Saturday 23:59. The next enable therefore crosses both a day and a week
		// boundary, so the login count restarts at 1 and the weekly value at 0.
		Player.main.previousDateTime = now.Date.AddDays(-(int)now.DayOfWeek).AddMinutes(-1);
		quests.gameObject.SetActive(false);
		quests.gameObject.SetActive(true);
		Assert.Equal((1.0, 0.0), (Player.main.questValues["QuestDayLogin"], Player.main.questValues["QuestWeekReturn"]));
		Assert.Equal("0 / 5", Rows("QuestWeekList")[0].descriptionText.text);
	}

	[Fact]
	public void RecommenderIsCheckedLocallyThenByTheServerAndLocksOnceSet()
	{
		Game.StartIntro("rec-phone", "g-rec");
		Game.WaitForWorld();
		RecommenderInputPanel.Show();
		var panel = (RecommenderInputPanel)Host.Find("RecommenderInputPanel");
		Assert.True(panel.userNameInputField.isFocused && panel.okButton.interactable);
		var said = new List<string>();
		// An empty name, a name with a space, the player's own name and a name the server does not
		// know each raise a box, and their texts are collected in order.
		foreach (string name in new[] { "", "a b", Player.main.userName, "9999" })
		{
			panel.userNameInputField.text = name;
			panel.TouchedStart();
			Assert.True(Host.RunUntil(() => Game.Box() != null));
			said.Add(Game.Box().messageText.text);
			Game.Close(true);
		}
		Assert.Equal(new[] { "추천인을 입력해주세요.", "특수문자나 공백은 사용할 수 없습니다", "본인을 추천인으로 입력할 수 없습니다", "존재하지 않는 닉네임입니다.\n추천인의 닉네임을 다시 확인해 주세요" }, said);
		Player.main.ResetJewel(0);
		// A valid recommender sets recommender to 1001, grants 100 diamonds, retitles the panel,
		// disables OK, and is stored in this account's saveData on the server.
		panel.userNameInputField.text = "1001";
		panel.TouchedStart();
		Assert.True(Host.RunUntil(() => Player.main.recommender == 1001 && MFHttpManager.Instance.requestQueue.Count == 0));
		Assert.Equal((100, "추천인 입력완료", false), (Player.main.GetJewel(Jewel.Type.Diamond), panel.title.text, panel.okButton.interactable));
		Assert.Contains("\"recommender\":1001", (string)Host.server.accounts.First(a => (string)a["socialId"] == "g-rec")["saveData"]);

		string shared = null;
		// The share text is caught from the log line beginning "NativeShare: ", and Close
		// dismisses the box shown after sharing.
		Action<string> onLog = line => { if (line.StartsWith("NativeShare: ")) shared = line; };
		Debug.logged += onLog;
		panel.TouchedShareButton();
		Game.Close(true);
		Debug.logged -= onLog;
		Assert.Contains("추천인 : " + Player.main.userName, shared);
		// Cancel destroys the panel by the end of the frame, so after RunFrame the Unity object
		// compares equal to null.
		panel.TouchedCancelButton();
		Host.RunFrame();
		Assert.True(panel == null);
	}
}
