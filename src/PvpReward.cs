/*
 * Shows the reward tiers for one rank type and number. PvpRewardItem draws one tier: a badge, a
 * label for a single place, a top percentage or a range, and up to three reward slots.
 * PvpRewardList follows the same Show, OnEnable and InitList flow as the ranking list, caching
 * tiers under type plus number. It refetches when a key was never loaded or its data is more than
 * 60 minutes of server time old.
 */
using System.Collections.Generic;
using MilkShake;
using Datas;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using Encrypt;
using UnityEngine;

public class PvpRewardItem : MonoBehaviour
{
    public UnityEngine.UI.Image icon;
    public UnityEngine.UI.Text rankText;
    public List<UnityEngine.UI.Image> rewardImages = new List<UnityEngine.UI.Image>();
    public List<UnityEngine.UI.Text> rewardText = new List<UnityEngine.UI.Text>();

    static public PvpRewardItem Create(Transform parent, Datas.RankReward rankReward)
    {
        var prefab = PoolingSystem.Instance.InstantiateAPS("PvpRewardItem");
        var item = prefab.GetComponent<PvpRewardItem>();

        item.icon.sprite = SceneSingleton<ResourceManager>.Instance.GetRankBadge(rankReward.rank);

        // Equality is checked first, so a tier with rank equal to rankTo always shows as one place
        // even if isRate is set. For example, 1 and 1 give "1위". A rate tier with rankTo 0.1 gives
        // Round(10), so "상위 10%". A range 4 to 10 gives "4~10위".
        if (rankReward.rank == rankReward.rankTo)
            item.rankText.text = Localization.Format("{0}위", rankReward.rank);
        else if (rankReward.isRate)
            item.rankText.text = Localization.Format("상위 {0}%", UnityEngine.Mathf.Round(rankReward.rankTo*100));
        else
            item.rankText.text = Localization.Format("{0}~{1}위", rankReward.rank, rankReward.rankTo);

        // Each slot gets its own reward type and value pair, and SetTreasure hides any slot whose
        // count is zero.
        item.SetTreasure(RankReward.GetTreasure(rankReward.rewardType1, rankReward.rewardValue1), 0);
        item.SetTreasure(RankReward.GetTreasure(rankReward.rewardType2, rankReward.rewardValue2), 1);
        item.SetTreasure(RankReward.GetTreasure(rankReward.rewardType3, rankReward.rewardValue3), 2);

        prefab.transform.SetParent(parent, false);
        prefab.SetActive(true);
        return item;
    }

    /// <summary>
    /// Needs at least index + 1 entries in both rewardImages and rewardText. The image and text are
    /// hidden together when count is zero, and sprite, title and color are only written for visible
    /// slots.
    /// </summary>
    void SetTreasure(Datas.Treasure treasure, int index)
    {
        rewardImages[index].gameObject.SetActive(treasure.count != 0);
        rewardText[index].gameObject.SetActive(treasure.count != 0);
        if (treasure.count != 0)
        {
            rewardImages[index].sprite = treasure.GetIconSprite();
            rewardText[index].text = treasure.GetTitle();
            rewardText[index].color = treasure.GetColor();
        }
    }
}

public class PvpRewardList : SceneSingleton<PvpRewardList>, IPressedBackKey
{
    public UnityEngine.UI.ScrollRect scrollRect;
    public UnityEngine.UI.Text title;

    Datas.RankInfo.Type rankType;
    int rankNum;

    string rewardKey;
    /// <summary>
    /// Unlike the ranking list, this stores MFHttpManager.ServerNow, which OnEnable compares with
    /// server time.
    /// </summary>
    Dictionary<string, DateTime> lastUpdateTimes = new Dictionary<string, DateTime>();
    Dictionary<string, List<Datas.RankReward>> rankRewards = new Dictionary<string, List<Datas.RankReward>>();

    void Awake()
    {
        foreach (UnityEngine.Transform t in scrollRect.content)
            UnityEngine.Object.Destroy(t.gameObject);
    }

    public void Show(RankInfo.Type rankType, int rankNum, string title)
    {
        this.rankType = rankType;
        this.rankNum = rankNum;
        this.rewardKey = rankType.ToString() + rankNum;
        this.title.text = title;

        if (rankRewards.ContainsKey(rewardKey) == false)
            rankRewards[rewardKey] = new List<Datas.RankReward>();

        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    void OnEnable()
    {
        scrollRect.normalizedPosition = new UnityEngine.Vector2(0, 1);
        ClearContents();

        if (Singleton<AccountManager>.Instance.isLogin)
        {
            // For example, a fetch at 10:00 server time is reused at 10:59 and refetched at 11:01.
            if (lastUpdateTimes.ContainsKey(rewardKey) == false || MFHttpManager.ServerNow > lastUpdateTimes[rewardKey].AddMinutes(60))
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

        Singleton<MFHttpManager>.Instance.Request(GameManager.GetServerUrl() + "get_rewardlist_v2.php", jsonData, (networkData) =>
        {
            if (networkData.errorCode == ErrorCode.None)
            {
                // This local shadows the dictionary field and refers to the cached list for the
                // current key.
                var rankRewards = this.rankRewards[rewardKey];
                rankRewards.Clear();
                // Each entry is cast straight to RankReward, so the response must already hold
                // RankReward objects.
                var rewards = (object[])networkData.items["rankRewards"];
                foreach (var reward in rewards)
                    rankRewards.Add((RankReward)reward);

                // Set only on success, so a failed request is retried on the next open.
                lastUpdateTimes[rewardKey] = MFHttpManager.ServerNow;
            }
            else
            {
                MFMsgBox.Show(Localization.Format("서버에 접속할 수 없습니다. 네트웍 연결을 확인해 주세요."));
            }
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
        // Pooled rows are returned with DestroyAPS, and there is no detail dim to reset here.
        foreach (UnityEngine.Transform t in scrollRect.content)
            t.gameObject.DestroyAPS();
    }

    void InitList()
    {
        var rankRewards = this.rankRewards[rewardKey];
        // Sibling index follows list order, so tiers appear in the order the server returned them.
        for (var i = 0; i < rankRewards.Count; i++)
        {
            var rankReward = rankRewards[i];

            var item = PvpRewardItem.Create(scrollRect.content, rankReward);
            item.transform.SetSiblingIndex(i);
        }
    }

    public bool OnPressedBackKey()
    {
        // Always consumes the back key and closes the list.
        Hide();
        return true;
    }
}
