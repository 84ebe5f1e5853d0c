using System;
using System.Collections.Generic;
using System.Linq;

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
		public string name;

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

		public static IEnumerable<T> GetBases()
		{
			return bases.Values;
		}
	}

	/// <summary>
	/// A row of levels: the value at level L is value + valueGap * L, and the price of level L is
	/// price * priceRate^L, paid in jewelType.
	/// </summary>
	[Serializable]
	public class UpgradeBase : BaseTable<UpgradeBase>
	{
		public int maxLevel;
		public Jewel.Type jewelType;
		public double value;
		public double valueGap;
		public double customValue;
		public double price;
		public double priceRate;
		/// <summary>
		/// Used instead of the player's level when it is 0 or more, so a copy can be priced on its own.
		/// </summary>
		public int individualLevel = -1;

		/// <summary>
		/// Starts the next level: pays its price unless isFree, then levels up.
		/// </summary>
		public void StartLevelUpProgress(bool isFree)
		{
			if (!isFree) Player.main.AddJewel(-GetLvUpPrice(-1), jewelType, code, reason: "LevelUp");
			LevelUp();
		}

		[JsonFx.Json.JsonIgnore]
		public int currentLevel
		{
			get
			{
				int level = 0;
				if (individualLevel >= 0) return individualLevel;
				Player.main.upgradeLevels.TryGetValue(code, out level);
				return level;
			}
		}

		/// <summary>
		/// -1 means the current level.
		/// </summary>
		public bool isMaxLevel(int level)
		{
			if (level == -1) level = currentLevel;
			return level >= maxLevel;
		}

		/// <summary>
		/// The value at a level; -1 means the current level.
		/// </summary>
		public double GetValue(double level)
		{
			if (level == -1) level = currentLevel;
			return value + valueGap * level;
		}

		public double GetCustomValue(double level)
		{
			return customValue;
		}

		/// <summary>
		/// One level more: the copy's own level, else the player's.
		/// </summary>
		public void LevelUp()
		{
			if (individualLevel >= 0)
				individualLevel++;
			else
				Player.main.upgradeLevels[code] = currentLevel + 1;
		}

		/// <summary>
		/// The price of count levels from level on; -1 means the current level.
		/// </summary>
		public double GetLvUpPrice(int level, int count = 1)
		{
			if (level == -1) level = currentLevel;
			double sum = 0;
			for (int i = 0; i < count; i++)
				sum += price * Math.Pow(priceRate, level + i);
			return sum;
		}
	}

	[Serializable]
	public class SkillBase : BaseTable<SkillBase>
	{
		public enum BuffType { None, Attack, Defence, Speed }

		/// <summary>
		/// The Ability stat the skill raises; its icon is named after it.
		/// </summary>
		public string abilityName;
		public string description;

		public string GetDescription()
		{
			return Localization.Format(description);
		}
	}

	[Serializable]
	public class EquipBase : BaseTable<EquipBase>
	{
		public enum Type { Skin, Wpn, Arm, Acc, Pet }
		static readonly string[] gradeTitles = { "일반", "고급", "희귀", "영웅", "전설", "신화" };
		static readonly string[] typeNames = { "스킨", "무기", "방어구", "장신구", "펫" };

		public Type type;
		public int grade;
		public string levelUpCode;
		/// <summary>
		/// The Ability stat the equip raises, and by how much at level 0.
		/// </summary>
		public string abilityName;
		public double abilityValue;

		public static string GetTypeName(Type type)
		{
			return Localization.Format(typeNames[(int)type]);
		}

		/// <summary>
		/// A pet's code is its base's code; its pieces are counted under it.
		/// </summary>
		public string GetPetCode()
		{
			return code;
		}

		/// <summary>
		/// Null when no pet has that code.
		/// </summary>
		public static EquipBase GetPetBase(string petCode)
		{
			EquipBase equipBase = GetBase(petCode);
			return equipBase != null && equipBase.type == Type.Pet ? equipBase : null;
		}

		[JsonFx.Json.JsonIgnore]
		public UpgradeBase levelUpUpgradeBase { get { return UpgradeBase.GetBase(levelUpCode); } }

		/// <summary>
		/// The title of grade 1-6.
		/// </summary>
		public static string GetGradeTitle(int grade)
		{
			return Localization.Format(gradeTitles[grade - 1]);
		}

		/// <summary>
		/// A random row of that grade among the given types.
		/// </summary>
		public static EquipBase GetRandomEquipBase(int grade, List<Type> types)
		{
			List<EquipBase> rows = GetBases().Where(b => b.grade == grade && types.Contains(b.type)).ToList();
			return rows[UnityEngine.Random.Range(0, rows.Count)];
		}
	}

	[Serializable]
	public class CreatureBase : BaseTable<CreatureBase>
	{
		/// <summary>
		/// "Hero" or "Monster".
		/// </summary>
		public string type;
		public double hpMax;
		public double attack;
		public bool isBoss;
		public List<string> skillCodes = new List<string>();

		/// <summary>
		/// Heroes wear equips; monsters do not.
		/// </summary>
		public bool CanEquip(Equip equip)
		{
			return type == "Hero";
		}

		public static string MonsterCodeFromIntCode(int intCode)
		{
			return "M" + intCode.ToString("000");
		}
	}

	[Serializable]
	public class NameBase : BaseTable<NameBase> { }

	[Serializable]
	public class TipBase : BaseTable<TipBase> { }
}
