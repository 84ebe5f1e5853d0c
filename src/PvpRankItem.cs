/*
 * Builds one ranking row from a pooled prefab and fills it from a Rank: badge, position, name and
 * points. Sky ranks show a floor and no win/loss text, and other types show a streak plus wins and
 * losses. A streak saved within the last hour is highlighted, and the local player's row is
 * tinted. The detail button forwards to the callback given at creation.
 */
using UnityEngine;
using UnityEngine.UI;
using Datas;
using System;
using MilkShake;

public class PvpRankItem : MonoBehaviour
{
	public Image backgroundImage;
    public Image icon;
    public Text rankText;
    public Text nameText;
    public Text winStreak;
	public Text winLoseText;
    public Text pointText;
    public Action TouchedAction;

    static public PvpRankItem Create(Transform parent, Rank rank, Action TouchedAction)
    {
		var prefab = PoolingSystem.Instance.InstantiateAPS("PvpRankItem");
        var item = prefab.GetComponent<PvpRankItem>();
        item.icon.sprite = SceneSingleton<ResourceManager>.Instance.GetRankBadge(rank.rank);
        item.rankText.text = rank.rank.ToString();
        item.nameText.text = rank.userName;
        item.pointText.text = Localization.Format("{0}점", rank.point);

        if (rank.type == RankInfo.Type.Sky)
        {
			item.winStreak.text = Localization.Format("{0}층", rank.floor);
			item.winLoseText.text = string.Empty;
        }
        else
        {
            item.winStreak.text = Localization.Format("{0}연승", rank.winStreak);
			item.winLoseText.text = Localization.Format("{0}승\n{1}패", rank.win, rank.lose);
        }

        // The highlight needs a streak of at least one and a saveTime later than server time minus
        // 60 minutes. For example, a streak saved 59 minutes ago is highlighted, and one saved 61
        // minutes ago uses the point text's color at size 22.
        if (rank.winStreak >= 1 && rank.saveTime > MFHttpManager.ServerNow.AddMinutes(-60))
        {
            item.winStreak.color = new UnityEngine.Color32(246, 155, 18, 255);
            item.winStreak.fontSize = 25;
        }
        else
        {
            // Both branches set color and size, so no earlier styling carries over to this row.
            item.winStreak.color = item.pointText.color;
			item.winStreak.fontSize = 22;
        }

        item.TouchedAction = TouchedAction;

        if (rank.playerId == Singleton<AccountManager>.Instance.account.playerId)
            item.backgroundImage.color = new UnityEngine.Color32(0,234,255, 255);
        else
            item.backgroundImage.color = UnityEngine.Color.white;

        prefab.transform.SetParent(parent, false);
        prefab.SetActive(true);
        return item;
    }

    public void TouchedDetailButton()
    {
        // Depends on Create having stored a callback for this row.
        TouchedAction.Invoke();
    }
}
