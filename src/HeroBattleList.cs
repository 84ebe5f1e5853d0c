/*
 * Lists battle heroes as level-up rows and lets the player pick the level-up step with three
 * toggles. OnEnable maps Player.main.levelUpGap to a toggle (10 to the second, 100 to the third,
 * any other value to the first) and adds listeners only afterwards, so setting the initial state
 * triggers no change. Rows come from and go back to the HeroListItem pool and are rebuilt whenever
 * a hero's place changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Datas;

public class HeroBattleList : MonoBehaviour
{
	public ScrollRect scrollRect;
	public List<Toggle> gapToggles;

	List<HeroListItem> heroListItems = new List<HeroListItem>();

    void Awake()
    {
		foreach(Transform child in scrollRect.content)
		{
			Destroy(child.gameObject);
		}
	}
	
    void OnEnable()
    {
		scrollRect.normalizedPosition = new Vector2(0, 1);
		Player.UpdatedHeroPlaceEvent += UpdatedHeroPlaceEvent;

		int onIndex = 0;

		if (Player.main.levelUpGap == 10)
			onIndex = 1;
		else if (Player.main.levelUpGap == 100)
			onIndex = 2;

		gapToggles[onIndex].isOn = true;

		for (int i = 0; i < gapToggles.Count; i++)
		{
			if (onIndex != i)
				gapToggles[i].isOn = false;
		}

		foreach (var toggle in gapToggles)
		{
			toggle.onValueChanged.AddListener(OnGapChanged);
		}

		UpdateUI();
	}

	void OnDisable()
	{
		ClearItems();
		Player.UpdatedHeroPlaceEvent -= UpdatedHeroPlaceEvent;

		foreach (var toggle in gapToggles)
		{
			// Removes every listener on the toggles, not just the one added in OnEnable.
			toggle.onValueChanged.RemoveAllListeners();
		}
	}

	/// <summary>
	/// Only a toggle turning on acts; the step is read from whichever toggle is on and then
	/// broadcast.
	/// </summary>
	public void OnGapChanged(bool state)
	{
		if (state)
		{
			if (gapToggles[0].isOn)
				Player.main.levelUpGap = 1;
			else if (gapToggles[1].isOn)
				Player.main.levelUpGap = 10;
			else
				Player.main.levelUpGap = 100;

			Player.UpdatedLevelUpGapEvent(Player.main.levelUpGap);
		}
	}

	void UpdatedHeroPlaceEvent(Creature creature)
	{
		UpdateUI();
	}

	void ClearItems()
	{
		foreach(var item in heroListItems)
		{
			item.PushItemInPool();
		}
		heroListItems.Clear();
	}

	void UpdateUI()
	{
		ClearItems();

		var heroes = Player.main.GetHeroes(Creature.Type.Battle);
		heroes.Sort(Creature.NormalCompare);

		for (int i = 0; i < heroes.Count; ++i)
		{
			var hero = heroes[i];
			var heroListItem = HeroListItem.PopItemInPool();

			heroListItem.SetHero(hero, scrollRect.content, HeroListItem.ListType.LevelUp);
			heroListItem.transform.SetAsLastSibling();
			heroListItems.Add(heroListItem);
		}
	}
}
