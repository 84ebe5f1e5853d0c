using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Datas;

/// <summary>
/// A list of equip rows; UpdateUI lays them out in the order of Equips().
/// </summary>
public abstract class EquipDynamicList : MonoBehaviour
{
	public ScrollRect scrollRect;
	public List<EquipListItem> equipListItems = new List<EquipListItem>();

	protected abstract List<Equip> Equips();
	protected abstract EquipListItem.ListType EquipListType();

	/// <summary>
	/// The hero whose slot the list fills; none by default.
	/// </summary>
	protected virtual Creature EquippingHero()
	{
		return null;
	}

	protected virtual void UpdateUI()
	{
		ClearItems();
		foreach (Equip equip in Equips()) AddEquip(equip);
	}

	protected void AddEquip(Equip equip)
	{
		equipListItems.Add(EquipListItem.Create(equip, scrollRect.content, EquipListType(), EquippingHero()));
	}

	protected void RemoveEquip(Equip equip)
	{
		EquipListItem item = equipListItems.Find(i => i.equip == equip);
		if (item == null) return;
		equipListItems.Remove(item);
		item.gameObject.DestroyAPS();
	}

	protected void ClearItems()
	{
		foreach (EquipListItem item in equipListItems) item.gameObject.DestroyAPS();
		equipListItems.Clear();
	}
}
