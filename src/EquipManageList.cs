/*
 * Shows the player's equipment filtered by the selected category tab, and keeps both the list and
 * each tab's count in step with player equipment events. In Awake each serialized EquipTypeButton
 * wires its button to SelectTypeButton. Selecting a tab highlights it, rebuilds equipItems from
 * Player.main.equips, then sorts and draws through the base list's UpdateUI. OnEnable subscribes
 * to the add, remove and update events, refreshes every tab count and selects the first tab, so
 * typeButtons needs at least one entry. OnDisable unsubscribes and clears the drawn rows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using Datas;

public class EquipManageList : EquipDynamicList
{

	/// <summary>
	/// Tab set up in the inspector; Init must run before anything else uses it, because button,
	/// text and activeImage are filled only there.
	/// </summary>
	[Serializable]
	public class EquipTypeButton
	{
		public Type type;
		public GameObject gameObject;

		[NonSerialized]
		public Button button;
		[NonSerialized]
		public Text text;
		[NonSerialized]
		public Image activeImage;

		/// <summary>
		/// Apart from New, each name must match an EquipBase.Type member name exactly: GetName and
		/// UpdateEquipItems convert by Enum.Parse on the name, which throws for an unknown name,
		/// and IsIncludeType compares the name strings.
		/// </summary>
		public enum Type
		{
			New = 0,
			Skin,
			Wpn,
			Arm,
			Acc,
			Pet,
		}

		[NonSerialized]
		int equipCount = 0;

		public void Init(UnityAction call)
		{
			button = gameObject.GetComponent<Button>();
			text = gameObject.GetComponentInChildren<Text>();
			// Expects a child named Active holding an Image; SelectTypeButton toggles it as the
			// selection highlight.
			activeImage = gameObject.transform.Find("Active").GetComponent<Image>();

			equipCount = 0;
			button.onClick.AddListener(call);
		}

		public string GetName()
		{
			if (type == Type.New)
				return Localization.Format("신규");
			else
				return EquipBase.GetTypeName((EquipBase.Type)Enum.Parse(typeof(EquipBase.Type), type.ToString()));
		}

		/// <summary>
		/// New matches only unopened equipment, and every other tab matches only opened equipment
		/// of the same type name, so an item never falls under both New and a typed tab.
		/// </summary>
		public bool IsIncludeType(Equip equip)
		{
			if (type == Type.New)
			{
				if (equip.isOpen == false)
					return true;
			}
			else
			{
				if (type.ToString() == equip.equipBase.type.ToString() && equip.isOpen)
					return true;
			}

			return false;
		}

		public void UpdateButtonText()
		{
			equipCount = 0;
			// Pet and Skin tabs show no count; their label is blanked.
			if (type != Type.Pet && type != Type.Skin)
			{
				for (int i = 0; i < Player.main.equips.Count; i++)
				{
					if (IsIncludeType(Player.main.equips[i]))
					{
						equipCount++;
					}
				}
				text.text = equipCount.ToString();
			}
			else
			{
				text.text = string.Empty;
			}
		}
	}

	public List<EquipTypeButton> typeButtons = new List<EquipTypeButton>();
	public Button sortOrderButton;
	public GameObject noEquipPanel;

	EquipTypeButton selectedTypeButton;
	List<Equip> equipItems = new List<Equip>();

	void Awake()
	{
		foreach(var typeButton in typeButtons)
		{
			// Each lambda captures its own loop variable, so every button selects its own tab.
			typeButton.Init(() =>
			{
				SelectTypeButton(typeButton);
			});
		}
	}

	public void SelectTypeButton(EquipTypeButton button)
	{
		selectedTypeButton = button;

		foreach (EquipTypeButton eb in typeButtons)
		{
			if (eb == button)
			{
				eb.activeImage.gameObject.SetActive(true);
			}
			else
			{
				eb.activeImage.gameObject.SetActive(false);
			}
		}

		// Scrolls back to the top so a newly chosen tab starts at its first item.
		scrollRect.normalizedPosition = new Vector2(0, 1);
		UpdateEquipItems();
		UpdateUI();
	}

	void OnEnable()
	{
		Player.AddedEquipEvent += AddedEquipEvent;
		Player.RemovedEquipEvent += RemovedEquipEvent;
		Player.UpdatedEquipEvent += UpdatedEquipEvent;

		foreach (var typeButton in typeButtons)
		{
			typeButton.UpdateButtonText();
		}

		SelectTypeButton(typeButtons[0]);
	}

	void OnDisable()
	{
		Player.AddedEquipEvent -= AddedEquipEvent;
		Player.RemovedEquipEvent -= RemovedEquipEvent;
		Player.UpdatedEquipEvent -= UpdatedEquipEvent;

		ClearItems();
	}

	void AddedEquipEvent(Equip equip)
	{
		// Pets get a full rebuild because UpdateEquipItems also adds entries for pets held only as
		// pieces; other types are appended only if they fit the current tab and aren't listed yet.
		if (equip.equipBase.type == EquipBase.Type.Pet)
		{
			UpdateEquipItems();
			UpdateUI();
		}
		else if (selectedTypeButton.IsIncludeType(equip) && equipItems.Contains(equip) == false)
		{
			equipItems.Add(equip);
			AddEquip(equip);
		}

		// Counts are refreshed only for tabs the new item falls under.
		foreach (var typeButton in typeButtons)
		{
			if (typeButton.IsIncludeType(equip))
				typeButton.UpdateButtonText();
		}
	}

	void RemovedEquipEvent(Equip equip)
	{
		// Runs whatever tab is selected; removing an item that isn't in equipItems leaves the list
		// unchanged.
		equipItems.Remove(equip);
		RemoveEquip(equip);

		foreach (var typeButton in typeButtons)
		{
			if (typeButton.IsIncludeType(equip))
				typeButton.UpdateButtonText();
		}
	}

	void UpdatedEquipEvent(Equip equip)
	{
		// Counts on all tabs are refreshed only while the New tab is selected.
		if (selectedTypeButton.type == EquipTypeButton.Type.New)
		{
			foreach (var typeButton in typeButtons)
			{
				typeButton.UpdateButtonText();
			}
		}
	}

	void UpdateEquipItems()
	{
		equipItems.Clear();

		if (selectedTypeButton.type == EquipTypeButton.Type.New)
		{
			foreach (var equip in Player.main.equips)
			{
				if (equip.isOpen == false)
				{
					equipItems.Add(equip);
				}
			}
		}
		else
		{
			EquipBase.Type type = (EquipBase.Type)Enum.Parse(typeof(EquipBase.Type), selectedTypeButton.type.ToString());

			foreach (var equip in Player.main.equips)
			{
				if (equip.isOpen)
				{
					if (equip.equipBase.type == type)
					{
						equipItems.Add(equip);
					}
				}
			}
			if (type == EquipBase.Type.Pet)
			{
				#region 펫 피스만 가지고 있는 펫 추가
				// For each pet code in petPieces with no matching listed pet, a fresh Equip is
				// built from its base so the pet still appears; codes whose base lookup returns
				// null are skipped.
				foreach (string petCode in Player.main.petPieces.Keys)
				{
					var equip = equipItems.Find((x) => { return (x.equipBase.GetPetCode() == petCode); });
					if (equip == null)
					{
						var equipBase = EquipBase.GetPetBase(petCode);
						if (equipBase != null)
							equipItems.Add(new Equip(equipBase));
					}
				}
				#endregion
			}
		}
	}

	protected override void UpdateUI()
	{
		// Sorted before the base class draws, since Equips() hands it this same list.
		equipItems.Sort(Equip.EquipManageCompare);
		base.UpdateUI();

		// With nothing to show, the panel text names the selected tab through GetName.
		if (equipItems.Count == 0)
		{
			noEquipPanel.GetComponent<Text>().text = string.Format(Localization.Format("보유한 {0} 장비가 없습니다"),
				selectedTypeButton.GetName());
			noEquipPanel.SetActive(true);
		}
		else
		{
			noEquipPanel.SetActive(false);
		}
	}

	protected override List<Equip> Equips() => equipItems;
	protected override EquipListItem.ListType EquipListType() => EquipListItem.ListType.Manage;
}
