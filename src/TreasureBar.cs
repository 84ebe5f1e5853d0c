using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using Datas;

/// <summary>
/// The player's jewels that the open panel is about. Panels replace the visible type, or push one and
/// pop it when they close.
/// </summary>
public class TreasureBar : SceneSingleton<TreasureBar>
{
	public enum VisibleType { Normal, UpGrade, Equip }

	static readonly Dictionary<VisibleType, Jewel.Type[]> jewelTypes = new Dictionary<VisibleType, Jewel.Type[]>()
	{
		{ VisibleType.Normal, new[] { Jewel.Type.Gold, Jewel.Type.Diamond } },
		{ VisibleType.UpGrade, new[] { Jewel.Type.WpnStone, Jewel.Type.ArmStone, Jewel.Type.AccStone } },
		{ VisibleType.Equip, new[] { Jewel.Type.EquipPiece, Jewel.Type.Diamond } },
	};

	public Text text;
	List<VisibleType> visibleTypes = new List<VisibleType>() { VisibleType.Normal };

	public VisibleType visibleType { get { return visibleTypes[visibleTypes.Count - 1]; } }

	public void ReplaceVisibleType(VisibleType type)
	{
		visibleTypes[visibleTypes.Count - 1] = type;
	}

	public void PushVisibleType(VisibleType type)
	{
		visibleTypes.Add(type);
	}

	public void PopVisibleType()
	{
		if (visibleTypes.Count > 1) visibleTypes.RemoveAt(visibleTypes.Count - 1);
	}

	void Update()
	{
		text.text = string.Join("  ", jewelTypes[visibleType].Select(type => new Jewel(type, Player.main.GetJewel(type), string.Empty).GetTitle()));
	}
}
