using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Datas;

/// <summary>
/// Another player's details from a ranking: name, rank, points and heroes.
/// </summary>
public class PvpPlayerPanel : MonoBehaviour
{
	public Text nameText;
	public Text rankText;
	public Text pointText;
	public Text heroesText;

	/// <summary>
	/// The flag (a battle button) is off for the only caller, and this panel has none.
	/// </summary>
	public void UpdateUI(Rank rank, bool withBattle)
	{
		nameText.text = rank.userName;
		rankText.text = Localization.Format("{0}위", rank.rank);
		pointText.text = Localization.Format("{0}점", rank.point);
		heroesText.text = string.Join(", ", rank.heroList.Select(hero => Localization.Format(hero.creatureBase.name)));
	}
}
