/*
 * Shows a ranking list for one rank type and number, and caches fetched rows under the key type
 * plus number. Show stores the key and makes sure a list exists for it, then activates the object.
 * Activation runs OnEnable, which reads that key, so Show must come first. OnEnable fetches from
 * the server when there is no cache or DataManager reports newer rank data, and otherwise rebuilds
 * from the cache. Both paths end in InitList, whose rows open a freshly fetched player detail in
 * playerPanel. The back key closes the detail dim before hiding the list.
 */
using System.Collections.Generic;
using MilkShake;
using Datas;
using CodeStage.AntiCheat.ObscuredTypes;
using System;

public class PvpRankList : SceneSingleton<PvpRankList>, IPressedBackKey
{
	public UnityEngine.UI.ScrollRect scrollRect;

	public PvpPlayerPanel playerPanel;
	public UnityEngine.GameObject playerPanelDim;

    public UnityEngine.UI.Text title;

    Datas.RankInfo.Type rankType;
    int rankNum;

    string rankKey;
	/// <summary>
	/// Holds DateTime.UtcNow from the last successful fetch per key, which OnEnable compares
	/// against DataManager's rank timestamps.
	/// </summary>
	Dictionary<string, DateTime> lastUpdateTimes = new Dictionary<string, DateTime>();
	Dictionary<string, List<Datas.Rank>> ranksDictionary = new Dictionary<string, List<Datas.Rank>>();

	void Awake()
    {
		// Removes rows left in the content at load with Object.Destroy, so the list starts empty.
		foreach (UnityEngine.Transform t in scrollRect.content)
			UnityEngine.Object.Destroy(t.gameObject);
    }

    public void Show(RankInfo.Type rankType, int rankNum, string title)
    {
        this.rankType = rankType;
        this.rankNum = rankNum;
        // The key joins the enum name and number, so type Sky with number 3 gives "Sky3".
        this.rankKey = rankType.ToString() + rankNum;
        this.title.text = title;

        // Guarantees that ranksDictionary[rankKey] exists for the later reads in RequestList and
        // InitList.
        if (ranksDictionary.ContainsKey(rankKey) == false)
            ranksDictionary[rankKey] = new List<Rank>();

        gameObject.SetActive(true);
    }
      
    public void Hide()
    {
        gameObject.SetActive(false);
    }

    void OnEnable()
    {
		// (0, 1) scrolls to the top of the list on each open.
		scrollRect.normalizedPosition = new UnityEngine.Vector2(0, 1);
        ClearContents();

        if (Singleton<AccountManager>.Instance.isLogin)
		{
			// Fetches when this key was never loaded or when either DataManager timestamp is newer
			// than the last fetch, and otherwise reuses the cache.
			if (lastUpdateTimes.ContainsKey(rankKey) == false || (Singleton<DataManager>.Instance.rankUpdateDateTime > lastUpdateTimes[rankKey]) || (Singleton<DataManager>.Instance.rankInfosUpdateDateTime > lastUpdateTimes[rankKey]))
			{
                RequestList();
			}
			else
			{
                InitList();
			}
		}
    }

    void RequestList()
	{
		PrefabSingleton<LoadingPanel>.Instance.StartProcess();
		var jsonData = new Dictionary<string, object>();

		jsonData["type"] = rankType.ToString();
		jsonData["num"] = rankNum;

        Singleton<MFHttpManager>.Instance.Request(GameManager.GetServerUrl() + "get_ranklist_v3.php", jsonData, (networkData) =>
        {
            if (networkData.errorCode == ErrorCode.None)
            {
                // The cached list is cleared and refilled in place only on success, so a failed
                // request keeps the earlier rows.
                var ranks = ranksDictionary[rankKey];
                ranks.Clear();

                var results = (object[])networkData.items["ranks"];
                if (results.Length > 0)
                {
                    foreach (object result in results)
                    {
                        var data = (Dictionary<string, object>)result;
                        var rank = new Rank();
                        rank.playerId = Convert.ToInt32(data["playerId"]);
                        rank.win = Convert.ToInt32(data["win"]);
                        rank.lose = Convert.ToInt32(data["lose"]);
                        rank.floor = Convert.ToInt32(data["floor"]);
                        rank.point = Convert.ToInt32(data["point"]);
                        rank.winStreak = Convert.ToInt32(data["winStreak"]);
                        rank.userName = data["userName"].ToString();
                        rank.type = rankType;
                        // saveTime is stored in UTC before PvpRankItem compares it with the server
                        // time.
                        rank.saveTime = Convert.ToDateTime(data["saveTime"]).ToUniversalTime();
                        ranks.Add(rank);
                    }
                }
                // The timestamp is set only on success, so a failed fetch is retried on the next
                // open.
                lastUpdateTimes[rankKey] = DateTime.UtcNow;
            }
            else
            {
                MFMsgBox.Show(Localization.Format("서버에 접속할 수 없습니다. 네트웍 연결을 확인해 주세요."));
            }
            // Runs on failure too, so the old cached rows, or none, are still drawn.
            InitList();
            PrefabSingleton<LoadingPanel>.Instance.EndProcess();
        }, false, MFHttpManager.CachePolicy.None);
	}

    void OnDisable()
    {
        ClearContents();
    }

    void ClearContents()
    {
		// Rows go back through DestroyAPS here, unlike the plain Destroy in Awake.
		foreach (UnityEngine.Transform t in scrollRect.content)
			t.gameObject.DestroyAPS();

		playerPanelDim.SetActive(false);
    }

    void InitList()
    {
        var ranks = ranksDictionary[rankKey];
        for (var i = 0; i < ranks.Count; i++)
        {
			var rank = ranks[i];
            // The position comes from list order rather than from server data, so the third entry
            // is numbered 3.
            rank.rank = (i + 1);

            // rank is declared inside the loop, so each callback captures its own entry.
            var item = PvpRankItem.Create(scrollRect.content, rank, () => { ShowPlayerDetail(rank); });
            item.transform.SetSiblingIndex(i);
        }
    }

	/// <summary>
	/// Fetches the player's current record and copies the list position onto it before showing the
	/// panel. When the response has no "rank" item, nothing is shown but loading still ends.
	/// </summary>
	void ShowPlayerDetail(Rank rank)
    {
		PrefabSingleton<LoadingPanel>.Instance.StartProcess();
		var param = new Dictionary<string, object>();
		param["playerId"] = rank.playerId;
		param["type"] = rankType.ToString();
		param["num"] = rankNum;

        Singleton<MFHttpManager>.Instance.Request(GameManager.GetServerUrl() + "get_rank_v3.php", param, (networkData) =>
        {
            if (networkData.errorCode == ErrorCode.None)
            {
                if (networkData.items.ContainsKey("rank"))
                {
                    var newRank = (Rank)networkData.items["rank"];
                    newRank.rank = rank.rank;
                    newRank.InitFromServer();
                    playerPanelDim.gameObject.SetActive(true);
                    playerPanel.UpdateUI(newRank, false);
                }
            }
            else
            {
                MFMsgBox.Show(Localization.Format("서버에 접속할 수 없습니다. 네트웍 연결을 확인해 주세요."));
            }
            PrefabSingleton<LoadingPanel>.Instance.EndProcess();
        }, false, MFHttpManager.CachePolicy.None);
	}

	public void TouchedDim()
    {
		playerPanelDim.SetActive(false);
    }

    /// <summary>
    /// Always reports the key as handled: the first press closes an open detail, and the next press
    /// hides the list.
    /// </summary>
    public bool OnPressedBackKey()
    {
		if (playerPanelDim.activeSelf == true)
		{
			TouchedDim();
			return true;
		}
		else
		{
			Hide();
			return true;
		}
    }
}
