/*
 * Shows the equipment store from Player.main.equipsInStore and sets up its refresh button. Awake
 * starts level-up progress on the refresh upgrade when its level is zero, then binds the button so
 * that confirming refreshes the store and the list is redrawn afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Datas;

public class EquipStoreList : EquipDynamicList
{
	public UITab tabButton;
	public BuyButton refreshButton;

	void Awake()
	{
		foreach (Transform child in scrollRect.content)
		{
			if (child.gameObject.activeSelf)
				Destroy(child.gameObject);
		}

		UpgradeBase upgradeBase = UpgradeBase.GetBase("EquipBuyRefresh");
		if (upgradeBase.currentLevel == 0)
		{
			upgradeBase.StartLevelUpProgress(true);
		}

		refreshButton.Init(upgradeBase, () => {
			refreshButton.ConfirmQuestionWithAfterAction(Localization.Format("판매목록을 갱신하시겠습니까?"), () =>
			{
				Player.main.RefreshEquipStore();
			}, () => {
				UpdateUI();
			});
		});
	}
	
	void OnEnable()
	{
		Player.AddedEquipEvent += AddedEquipEvent;
		
		refreshButton.gameObject.SetActive(true);
		scrollRect.normalizedPosition = new Vector2(0, 1);

		UpdateUI();
	}

	void OnDisable()
	{
		Player.AddedEquipEvent -= AddedEquipEvent;
		
		refreshButton.gameObject.SetActive(false);
		ClearItems();
	}

	/// <summary>
	/// Redraws only when the number of drawn rows no longer matches the store size.
	/// </summary>
	void AddedEquipEvent(Equip equip)
	{
		if (equipListItems.Count != Player.main.equipsInStore.Count)
		{
			UpdateUI();
		}
	}

	protected override void UpdateUI()
	{
		base.UpdateUI();
	}

	protected override List<Equip> Equips() => Player.main.equipsInStore;
	protected override EquipListItem.ListType EquipListType() => EquipListItem.ListType.Store;
}
