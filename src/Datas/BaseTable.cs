using System;
using System.Collections.Generic;

namespace Datas
{
	/// <summary>
	/// A game table whose rows come from the server, found by code.
	/// </summary>
	[Serializable]
	public class BaseTable<T> : MFData where T : BaseTable<T>
	{
		static Dictionary<string, T> bases = new Dictionary<string, T>();

		public string code;

		public static void SetBases(T[] rows)
		{
			bases.Clear();
			foreach (var row in rows)
				bases[row.code] = row;
		}

		/// <summary>
		/// Null when no row has the code.
		/// </summary>
		public static T GetBase(string code)
		{
			T row;
			bases.TryGetValue(code, out row);
			return row;
		}
	}

	[Serializable]
	public class UpgradeBase : BaseTable<UpgradeBase> { }

	[Serializable]
	public class SkillBase : BaseTable<SkillBase>
	{
		public enum BuffType { None, Attack, Defence, Speed }
	}

	[Serializable]
	public class EquipBase : BaseTable<EquipBase>
	{
		static readonly string[] gradeTitles = { "일반", "고급", "희귀", "영웅", "전설", "신화" };

		/// <summary>
		/// The title of grade 1-6.
		/// </summary>
		public static string GetGradeTitle(int grade)
		{
			return Localization.Format(gradeTitles[grade - 1]);
		}
	}

	[Serializable]
	public class CreatureBase : BaseTable<CreatureBase> { }

	[Serializable]
	public class NameBase : BaseTable<NameBase> { }

	[Serializable]
	public class TipBase : BaseTable<TipBase> { }
}
