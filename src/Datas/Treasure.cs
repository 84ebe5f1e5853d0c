/*
 * Rewards given to a player. Treasure fixes the title, color, icon and GiveTo that each kind must
 * supply. Jewel is a counted currency whose GiveTo adds its count to the player's jewel of that
 * type, passing code and log as source and reason.
 */
using System;
using UnityEngine;

namespace Datas
{
	/// <summary>
	/// Something a player is given, such as a stage's reward.
	/// </summary>
	[Serializable]
	public abstract class Treasure : MFData
	{
		public double count;

		public abstract string GetTitle();
		public abstract Color GetColor();
		public abstract Sprite GetIconSprite();
		public abstract void GiveTo(Player player);

		public string GetColorTitle()
		{
			return GetTitle().ConvertColorText(GetColor());
		}
	}

	[Serializable]
	public class Jewel : Treasure
	{
		public enum Type { Gold, HeroScroll, EquipPiece, HeroBook, WpnStone, ArmStone, AccStone, Diamond, SkyStone }
		/// <summary>
		/// GetName indexes this by the numeric Type, so its nine entries must follow the enum's
		/// order, and a new member needs a name here.
		/// </summary>
		static readonly string[] names = { "골드", "영웅 소환서", "장비 조각", "영웅서", "무기 강화석", "방어구 강화석", "장신구 강화석", "다이아", "하늘석" };

		public Type type;
		public string code = string.Empty;
		public string log = string.Empty;

		public Jewel() { }

		public Jewel(Type type, double count, string log)
		{
			this.type = type;
			this.count = count;
			this.log = log;
		}

		public static Color GetColor(Type type)
		{
			switch (type)
			{
				case Type.Gold: return Color.yellow;
				case Type.Diamond: return Color.cyan;
				default: return Color.white;
			}
		}

		public string GetName()
		{
			return Localization.Format(names[(int)type]);
		}

		public override string GetTitle()
		{
			return GetName() + " " + CurrencyConverter.ToExtensionCurrencyString(count);
		}

		public override Color GetColor()
		{
			return GetColor(type);
		}

		public override Sprite GetIconSprite()
		{
			return SceneSingleton<ResourceManager>.Instance.GetJewelSprite(type);
		}

		public override void GiveTo(Player player)
		{
			// Passes no isSave, so giving a jewel here starts no server save.
			player.AddJewel(count, type, code, log);
		}
	}
}
