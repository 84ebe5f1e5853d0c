/*
 * Holds one hero or monster. Its battle points are recomputed on every read from the table base
 * found by code, the upgrade tables and the equips in Player.main.equips whose equipHeroId equals
 * id. Nothing is cached, so each read of offensivePoint, defencePoint or explorePoint rebuilds the
 * slot dictionary and rescans the bag. The code constructor needs the base tables loaded, as it
 * copies hpMax and the skill codes.
 */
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
		public int level = 1;
		public float coolTime;
		public List<string> passiveSkillCodes = new List<string>();

		[JsonFx.Json.JsonIgnore]
		public CreatureBase creatureBase { get { return CreatureBase.GetBase(code); } }

		/// <summary>
		/// The player's equip worn in each slot; every slot has a key, null when empty.
		/// </summary>
		[JsonFx.Json.JsonIgnore]
		public Dictionary<EquipBase.Type, Equip> equipDictionarys
		{
			get
			{
				var worn = new Dictionary<EquipBase.Type, Equip>();
				// Find takes the first match for each slot type, so a second equip of the same
				// type on this hero is ignored.
				foreach (EquipBase.Type type in Enum.GetValues(typeof(EquipBase.Type)))
					worn[type] = Player.main.equips.Find(equip => creatureBase.CanEquip(equip) && equip.equipHeroId == id && equip.equipBase.type == type);
				return worn;
			}
		}

		[JsonFx.Json.JsonIgnore]
		public double offensivePoint { get { return creatureBase.attack + UpgradeBase.GetBase("HeroAtkStat").GetValue((int)atkStat) + EquipPoint(Ability.PointType.Attack); } }
		[JsonFx.Json.JsonIgnore]
		public double defencePoint { get { return creatureBase.hpMax + UpgradeBase.GetBase("HeroVitStat").GetValue((int)vitStat) + EquipPoint(Ability.PointType.Defence); } }
		[JsonFx.Json.JsonIgnore]
		public double explorePoint { get { return EquipPoint(Ability.PointType.Explore); } }

		/// <summary>
		/// Battle order: by id.
		/// </summary>
		public static Comparison<Creature> NormalCompare = (a, b) => a.id.CompareTo(b.id);

		public Creature() { }

		public Creature(string code, Side side)
		{
			this.code = code;
			this.side = side;
			// Starts at full health, the same value Resurrect restores.
			hp = creatureBase.hpMax;
			passiveSkillCodes.AddRange(creatureBase.skillCodes);
		}

		/// <summary>
		/// Sums the equips whose ability is of this point type, each worth abilityValue times its
		/// level table value; abilityValue 2 with GetValue(level) of 5 adds 10.
		/// </summary>
		double EquipPoint(Ability.PointType type)
		{
			double point = 0;
			foreach (Equip equip in equipDictionarys.Values)
				if (equip != null && Ability.GetPointType(equip.equipBase.abilityName) == type)
					point += equip.equipBase.abilityValue * equip.equipBase.levelUpUpgradeBase.GetValue(equip.level);
			return point;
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
			// There is no bounds check, so a negative count lowers the stat.
			atkStat += count;
		}

		public void UpStatVit(int count)
		{
			vitStat += count;
		}
	}
}
