using UnityEngine;
using UnityEngine.UI;
using Datas;

/// <summary>
/// A row for one hero (from the pool). In a LevelUp list a tap raises the hero by Player.levelUpGap levels.
/// </summary>
public class HeroListItem : MonoBehaviour
{
	public enum ListType { LevelUp }

	public Text nameText;
	Creature hero;
	ListType listType;

	public static HeroListItem PopItemInPool()
	{
		return PoolingSystem.Instance.InstantiateAPS("HeroListItem").GetComponent<HeroListItem>();
	}

	public void PushItemInPool()
	{
		gameObject.DestroyAPS();
	}

	public void SetHero(Creature hero, Transform parent, ListType listType)
	{
		this.hero = hero;
		this.listType = listType;
		transform.SetParent(parent, false);
		UpdateText();
		gameObject.SetActive(true);
	}

	public void TouchedLevelUp()
	{
		hero.level += Player.main.levelUpGap;
		UpdateText();
		Player.UpdatedHeroEvent(hero);
	}

	void UpdateText()
	{
		nameText.text = Localization.Format(hero.creatureBase.name) + " Lv." + hero.level;
	}
}
