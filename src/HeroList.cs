/*
 * Keeps the hero tab labels current and plays a sound when a tab turns on. The battle tab shows
 * its count against Player.HeroBattleMax; the rest tab is hidden when no hero is resting, after
 * switching to the battle tab if it was the active one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Datas;

public class HeroList : MonoBehaviour
{
    public List<UITab> tabs;
    
	void Start()
    {
        foreach (var tab in tabs)
        {
            tab.onValueChanged.AddListener(OnToggleStateChanged);
        }

		// Plays the open sound once at start, as if a tab had just been turned on.
		OnToggleStateChanged(true);
	}
    
    void OnToggleStateChanged(bool state)
    {
        if (state)
        {
            ResourceManager.Instance.PlayUISound("OpenSubPanel");
        }
    }

	void OnEnable()
	{
		Player.UpdatedHeroPlaceEvent += UpdatedHeroPlaceEvent;
		TreasureBar.Instance.ReplaceVisibleType(TreasureBar.VisibleType.Normal);

		UpdateUI();
	}

	void OnDisable()
	{
		Player.UpdatedHeroPlaceEvent -= UpdatedHeroPlaceEvent;
	}

	void UpdatedHeroPlaceEvent(Creature creature)
	{
		UpdateUI();
	}

	void UpdateUI()
	{
		var battleHeroes = Player.main.GetHeroes(Creature.Type.Battle);
		var battleText = tabs[0].GetComponentInChildren<Text>();
		battleText.text = Localization.Format("원정") + "\n" + "(" + battleHeroes.Count + "/" + Player.HeroBattleMax + ")";

		var restHeroes = Player.main.GetHeroes(Creature.Type.Rest);
		if (restHeroes.Count == 0)
		{
			if (tabs[1].IsActive())
			{
				tabs[1].isOn = false;
				tabs[0].Activate();
			}
			tabs[1].gameObject.SetActive(false);
		}
		else
		{
			tabs[1].gameObject.SetActive(true);
			var restText = tabs[1].GetComponentInChildren<Text>();
			restText.text = Localization.Format("휴식") + "\n" + "(" + restHeroes.Count + ")";
		}
	}
}
