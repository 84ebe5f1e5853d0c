/*
 * Builds one pooled row of the world boss ranking from a WorldBossRank and a 1-based display
 * index, and places it under the given parent.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Datas;

public class WorldBossRankItem : MonoBehaviour {
    public Image backgroundImage;
    public Text rankText;
    public Text nameText;
    public Text killRateText;
    public Text challengeText;
    public Text pointText;

    public Action TouchedAction;

    public static WorldBossRankItem Create(Transform parent, WorldBossRank rank, int index) {
        GameObject obj = PoolingSystem.Instance.InstantiateAPS("WorldBossRankItem", false);
        WorldBossRankItem item = obj.GetComponent<WorldBossRankItem>();
        item.rankText.text = index.ToString();
        item.nameText.text = rank.userName;
        item.pointText.text = string.Format("{0}P", rank.point);
        item.challengeText.text = rank.battle + Localization.Format("입장");
        item.killRateText.text = rank.killRate + Localization.Format("처치");


        // The kill rate is highlighted when it is not negative and the rank was saved within the
        // last 60 minutes of server time; both branches set colour and size because a pooled row
        // can carry the previous row's style.
        if(rank.killRate >= 0 && rank.saveTime > MFHttpManager.ServerNow.AddMinutes(-60)) {
            item.killRateText.color = new Color32(246, 155, 18, 255);
            item.killRateText.fontSize = 25;
        }
        else {
            item.killRateText.color = item.pointText.color;
            item.killRateText.fontSize = 22;
        }

        // The player's own row gets a cyan background.
        if (rank.playerId == Singleton<AccountManager>.Instance.account.playerId)
            item.backgroundImage.color = new Color32(0, 234, 255, 255);
        else
            item.backgroundImage.color = Color.white;

        obj.transform.SetParent(parent, false);
        obj.SetActive(true);
        return item;
    }
}
