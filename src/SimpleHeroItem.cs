using UnityEngine;
using UnityEngine.UI;
using Datas;

/// <summary>
/// A hero's name and level in a list.
/// </summary>
public class SimpleHeroItem : MonoBehaviour
{
	public Text nameText;

	public void Init(Creature hero)
	{
		nameText.text = Localization.Format(hero.creatureBase.name) + " Lv." + hero.level;
	}
}
