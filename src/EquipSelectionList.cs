/*
 * Popup listing the equipment that can go into one slot of one creature, with the currently
 * equipped item first and the creature's stat summary above. Show finds the instance even when it
 * is inactive, stores the creature, the slot type and the item equipped at that moment, then
 * activates it, which runs OnEnable and UpdateUI. While open it listens for hero updates: if that
 * slot now holds a different item from the one stored by Show, the popup closes; otherwise only
 * the stats are redrawn. Disabling pops the treasure bar state, hides the equipped item's card and
 * clears the rows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using Datas;

public class EquipSelectionList : EquipDynamicList, IPressedBackKey
{
	public Text offensiveText;
	public Text defenceText;
	public Text exploreText;
	public GameObject noEquipPanel;

	EquipCard equipCard;
	Creature creature;
	EquipBase.Type equipType;
	Equip currentEquip;

	List<Equip> selectionEquips = new List<Equip>();

	/// <summary>
	/// Filled lazily by Show from FindObjectsOfTypeAll, which also returns inactive objects; the
	/// first result is taken.
	/// </summary>
	public static EquipSelectionList equipSelectionList;

	public static void Show(Creature creature, EquipBase.Type equipType)
	{
		if (equipSelectionList == null)
		{
			var equipPopupPanelAll = UnityEngine.Resources.FindObjectsOfTypeAll<EquipSelectionList>();
			equipSelectionList = equipPopupPanelAll[0];
		}

		equipSelectionList.creature = creature;
		equipSelectionList.equipType = equipType;
		equipSelectionList.currentEquip = creature.equipDictionarys[equipType];

		equipSelectionList.gameObject.SetActive(true);
		equipSelectionList.transform.SetAsLastSibling();

		ResourceManager.Instance.PlayUISound("OpenSubPanel");
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	void Awake()
	{
		// Destroys active children in the content area at start and leaves inactive ones in place.
		foreach (Transform child in scrollRect.content)
		{
			if (child.gameObject.activeSelf)
				Destroy(child.gameObject);
		}
	}

	void OnEnable()
	{
		TreasureBar.Instance.PushVisibleType(TreasureBar.VisibleType.Equip);
		Player.UpdatedHeroEvent += UpdatedHeroEvent;
		scrollRect.normalizedPosition = new Vector2(0, 1);

		UpdateUI();
	}

	void OnDisable()
	{
		TreasureBar.Instance.PopVisibleType();
		Player.UpdatedHeroEvent -= UpdatedHeroEvent;

		if (equipCard != null)
		{
			equipCard.Hide(false);
			equipCard = null;
		}

		ClearItems();
	}

	void UpdatedHeroEvent(Creature creature)
	{
		if (creature == this.creature)
		{
			if (creature.equipDictionarys[equipType] != currentEquip)
			{
				Hide();
			}
			else
			{
				UpdateDescription();
			}
		}
	}

	void UpdateDescription()
	{
		offensiveText.text = Localization.Format("전투 {0}", CurrencyConverter.ToExtensionCurrencyString(creature.offensivePoint));
		defenceText.text = Localization.Format("생존 {0}", CurrencyConverter.ToExtensionCurrencyString(creature.defencePoint));
		exploreText.text = Localization.Format("탐험 {0}", CurrencyConverter.ToExtensionCurrencyString(creature.explorePoint));
	}

	protected override List<Equip> Equips() => selectionEquips;
	protected override EquipListItem.ListType EquipListType() => EquipListItem.ListType.Equipping;
	protected override Creature EquippingHero() => creature;

	protected override void UpdateUI()
	{
		if (creature == null)
			return;

		UpdateDescription();

		selectionEquips.Clear();

		// When the slot holds an item, it is added as the first entry and a card for it is shown
		// on top once; when empty, any earlier card is hidden.
		if (creature.equipDictionarys[equipType] != null)
		{
			if (equipCard == null)
			{
				equipCard = EquipCard.ShowOnTop(creature.equipDictionarys[equipType], 0.53f, EquipCard.OpenType.EquippingShow, false, false);
			}

			selectionEquips.Add(creature.equipDictionarys[equipType]);
		}
		else
		{
			if (equipCard != null)
			{
				equipCard.Hide(false);
				equipCard = null;
			}
		}

		// Sorts the shared player list in place, so its order changes outside this popup too.
		Player.main.equips.Sort(Equip.SelectionCompare);

		int enableEquip = 0;
		for (int i = 0; i < Player.main.equips.Count; i++)
		{
			var equip = Player.main.equips[i];
			// Candidates are opened items of the slot's type that aren't on this creature and pass
			// CanEquip. The equipped item is not counted in enableEquip, so the empty message can
			// show even while something is equipped.
			if (equip.equipHeroId != creature.id && equip.isOpen && equip.equipBase.type == equipType)
			{
				if (creature.creatureBase.CanEquip(equip))
				{
					enableEquip++;
					selectionEquips.Add(equip);
				}
			}
		}

		noEquipPanel.SetActive(enableEquip == 0);

		if (noEquipPanel.gameObject.activeSelf)
		{
			var equipTypeConvertText = EquipBase.GetTypeName(equipType);

			noEquipPanel.GetComponent<Text>().text = Localization.Format("장착 가능한 장비가 없습니다({0})", equipTypeConvertText);
		}

		base.UpdateUI();
	}

	/// <summary>
	/// The back key closes the popup and reports the key as handled.
	/// </summary>
	public bool OnPressedBackKey()
	{
		Hide();
		return true;
	}
}
