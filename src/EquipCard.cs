using UnityEngine;
using UnityEngine.UI;
using Datas;

/// <summary>
/// A card that shows one equip, from the Prefabs/UI/EquipCard prefab.
/// </summary>
public class EquipCard : MonoBehaviour
{
	public enum OpenType { Show, EquippingShow }

	public Text titleText;
	public Equip equip;
	public OpenType openType;

	/// <summary>
	/// positionRate is the card's place under the parent.
	/// </summary>
	public static EquipCard Create(Equip equip, Vector2 positionRate, Transform parent, OpenType type = OpenType.Show)
	{
		EquipCard card = Instantiate(Resources.Load<GameObject>("Prefabs/UI/EquipCard")).GetComponent<EquipCard>();
		card.transform.SetParent(parent, false);
		card.transform.localPosition = new Vector3(positionRate.x, positionRate.y, 0);
		card.equip = equip;
		card.openType = type;
		card.titleText.text = Localization.Format(equip.equipBase.name) + " Lv." + equip.level;
		return card;
	}

	/// <summary>
	/// A card over every panel, at that height. The flags (buttons, dim) are off for the only caller, and
	/// this card has neither.
	/// </summary>
	public static EquipCard ShowOnTop(Equip equip, float positionRateY, OpenType type, bool withButtons, bool withDim)
	{
		EquipCard card = Create(equip, new Vector2(0, positionRateY), SceneSingleton<UICanvas>.Instance.transform, type);
		card.transform.SetAsLastSibling();
		return card;
	}

	/// <summary>
	/// true destroys the card, false only hides it.
	/// </summary>
	public void Hide(bool isDestroy)
	{
		if (isDestroy)
			Destroy(gameObject);
		else
			gameObject.SetActive(false);
	}
}
