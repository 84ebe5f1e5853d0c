/*
 * Shows the ranking for one boss id in a scroll list, caching ranks per id and refetching only
 * when DataManager's boss data is newer than the last successful fetch. Show activates the panel
 * first so that OnEnable's clear runs before rows are added. Rows come from the pool and are
 * returned to it on clear.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections.Generic;
using Datas;

public class WorldBossRankList : SceneSingleton<WorldBossRankList>, IPressedBackKey {
    public ScrollRect scrollRect;
    public Text title;
    long infoId;

    /// <summary>
    /// Time of each id's last successful fetch; a failed request leaves it unchanged, so the next
    /// Show tries again.
    /// </summary>
    Dictionary<long, DateTime> lastUpdateTimes = new Dictionary<long, DateTime>();


    Dictionary<long, List<WorldBossRank>> ranksDictionary = new Dictionary<long, List<WorldBossRank>>();

    /// <summary>
    /// Removes any rows left in the content at load, before any pooled rows exist.
    /// </summary>
    void Awake() {
        foreach(Transform child in scrollRect.content) {
            Destroy(child.gameObject); 
        }
    }

    public void Show(long infoId, string title) {
        this.infoId = infoId;

        this.title.text = title;
        if(!ranksDictionary.ContainsKey(infoId)) {
            ranksDictionary[infoId] = new List<WorldBossRank>();
        }

        gameObject.SetActive(true);

        if (!lastUpdateTimes.ContainsKey(infoId)
            || Singleton<DataManager>.Instance.worldBossUpdateDateTime > lastUpdateTimes[infoId]) {
            RequestList();
        }
        else {
            InitList();
        }
    }

    public void Hide() {
        gameObject.SetActive(false);
    }

    void OnEnable() {
        scrollRect.normalizedPosition = new Vector2(0, 1);
        ClearContents();
    }

    void RequestList() {
        PrefabSingleton<LoadingPanel>.Instance.StartProcess();
        Singleton<MFHttpManager>.Instance.Request(GameManager.GetServerUrl() + "get_world_boss_ranks.php", new Dictionary<string, object>
        {
            { "infoId", infoId}
        },
        (networkData) => {
            if (networkData.errorCode == ProtocolError.Ok) {

                // The cached list is refilled in place; on failure it keeps its previous ranks,
                // and InitList below shows those.
                List<WorldBossRank> ranks = ranksDictionary[infoId];
                ranks.Clear();

                object[] ranksObject = (object[])networkData.items["worldBossRanks"];

                if( ranksObject.Length > 0 ) {
                    foreach(object rank in ranksObject) {
                        var r = (Datas.WorldBossRank)rank;
                        // saveTime is stored as UTC for the one-hour check in WorldBossRankItem.
                        r.saveTime = r.saveTime.ToUniversalTime();
                        ranks.Add(r);
                    }
                }

                lastUpdateTimes[infoId] = DateTime.UtcNow;
            }
            else {
                MFMsgBox.Show(Localization.Format("서버에 접속할 수 없습니다. 네트웍 연결을 확인해 주세요."));
            }

            InitList();
            PrefabSingleton<LoadingPanel>.Instance.EndProcess();
        }, false, MFHttpManager.CachePolicy.None);
    }

    void OnDisable() {
        ClearContents();
    }

    void ClearContents() {
        foreach (Transform child in scrollRect.content) {
            child.gameObject.DestroyAPS(false);
        }
    }

    void InitList() {
        var ranks = ranksDictionary[infoId];

        for (int i = 0; i < ranks.Count; i++) {
            var rankItem = WorldBossRankItem.Create(scrollRect.content, ranks[i], i + 1);
            // Setting the sibling index pins each row to its rank position within the content.
            rankItem.transform.SetSiblingIndex(i);
        }
    }

    public bool OnPressedBackKey() {
        Hide();
        return true;
    }
}
