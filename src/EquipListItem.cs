using UnityEngine;
using UnityEngine.UI;
using Datas;

/// <summary>
/// A row for one equip (from the pool). A tap does what the list is for: Manage opens the equip's card,
/// Equipping puts it on the list's hero, Store buys it.
/// </summary>
public class EquipListItem : MonoBehaviour
{
	public enum ListType { Store, Equipping, Manage }

	public Text titleText;
	public Equip equip;
	ListType listType;
	Creature hero;

	public static EquipListItem Create(Equip equip, Transform parent, ListType listType, Creature hero)
	{
		GameObject itemObject = PoolingSystem.Instance.InstantiateAPS("EquipListItem");
		itemObject.transform.SetParent(parent, false);
		itemObject.transform.SetAsLastSibling();
		EquipListItem item = itemObject.GetComponent<EquipListItem>();
		item.equip = equip;
		item.listType = listType;
		item.hero = hero;
		item.titleText.text = EquipBase.GetGradeTitle(equip.equipBase.grade) + " " + Localization.Format(equip.equipBase.name) + " Lv." + equip.level
			+ (listType == ListType.Store ? " " + item.StorePrice().GetTitle() : string.Empty);
		itemObject.SetActive(true);
		return item;
	}

	public void TouchedItem()
	{
		switch (listType)
		{
			case ListType.Manage:
				// Opening a new equip moves it from New to its type.
				if (!equip.isOpen)
				{
					equip.isOpen = true;
					Player.UpdatedEquipEvent(equip);
				}
				EquipCard.Create(equip, Vector2.zero, SceneSingleton<UICanvas>.Instance.transform);
				break;
			case ListType.Equipping:
				Equip worn = hero.equipDictionarys[equip.equipBase.type];
				if (worn != null) worn.equipHeroId = 0;
				equip.equipHeroId = hero.id;
				Player.UpdatedHeroEvent(hero);
				break;
			case ListType.Store:
				Jewel price = StorePrice();
				if (Player.main.GetJewel(price.type) < price.count)
				{
					MFMsgBox.Show(Localization.Format("{0}이(가) 부족합니다.", price.GetName()));
					return;
				}
				Player.main.AddJewel(-price.count, price.type, equip.code, reason: "EquipStore");
				Player.main.equipsInStore.Remove(equip);
				Player.main.AddEquip(equip, false);
				break;
		}
	}

	/// <summary>
	/// A store equip costs 1000 gold a grade.
	/// </summary>
	Jewel StorePrice()
	{
		return new Jewel(Jewel.Type.Gold, 1000 * equip.equipBase.grade, "EquipStore");
	}
}
