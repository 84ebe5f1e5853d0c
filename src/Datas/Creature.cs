using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Datas
{
	/// <summary>
	/// A hero of the player, or a monster of a stage.
	/// </summary>
	[Serializable]
	public class Creature : MFData
	{
		public enum Type { Battle, Rest }
		public enum Side { Left, Right }

		public long id;
		public string code;
		public Type type;
		public Side side;
		public ObscuredInt atkStat;
		public ObscuredInt vitStat;
		public double hp;
		public float coolTime;
		public List<string> passiveSkillCodes = new List<string>();

		[JsonFx.Json.JsonIgnore]
		public CreatureBase creatureBase { get { return CreatureBase.GetBase(code); } }

		public Creature() { }

		public Creature(string code, Side side)
		{
			this.code = code;
			this.side = side;
			hp = creatureBase.hpMax;
			passiveSkillCodes.AddRange(creatureBase.skillCodes);
		}

		public bool IsLive()
		{
			return hp > 0;
		}

		public void Die()
		{
			hp = 0;
		}

		public void Resurrect()
		{
			hp = creatureBase.hpMax;
		}

		public void RemoveCoolTime()
		{
			coolTime = 0;
		}

		public void UpStatAtk(int count)
		{
			atkStat += count;
		}

		public void UpStatVit(int count)
		{
			vitStat += count;
		}
	}
}
