using System;
using System.Collections.Generic;

namespace Datas
{
	[Serializable]
	public class Equip : MFData
	{
		public string code;
		public int level;
		public int stage;
		public string log;
		public bool isOpen;
		public Ability.PointType pointType;
		/// <summary>
		/// The id of the hero wearing it; 0 when none.
		/// </summary>
		public long equipHeroId;

		[JsonFx.Json.JsonIgnore]
		public EquipBase equipBase { get { return EquipBase.GetBase(code); } }

		/// <summary>
		/// Higher grade first, then higher level.
		/// </summary>
		public static Comparison<Equip> EquipManageCompare = (a, b) => a.equipBase.grade != b.equipBase.grade ? b.equipBase.grade.CompareTo(a.equipBase.grade) : b.level.CompareTo(a.level);
		public static Comparison<Equip> SelectionCompare = EquipManageCompare;

		public Equip() { }

		/// <summary>
		/// The level, hidden until the equip is opened.
		/// </summary>
		public string GetDisplayHiddenLv()
		{
			return isOpen ? level.ToString() : "???";
		}

		/// <summary>
		/// A new piece found at the given stage; isOpen false leaves it unopened.
		/// </summary>
		public Equip(EquipBase equipBase, int level = 0, int stage = 0, string log = "", bool isOpen = false, Ability.PointType pointType = Ability.PointType.None)
		{
			code = equipBase.code;
			this.level = level;
			this.stage = stage;
			this.log = log;
			this.isOpen = isOpen;
			this.pointType = pointType;
		}
	}
}
