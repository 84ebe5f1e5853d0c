using System;
using System.Collections.Generic;

namespace Datas
{
	/// <summary>
	/// A world boss (a dimension gate) that every player fights together until endTime; its results are
	/// final EndDelayMinutes later.
	/// </summary>
	[Serializable]
	public class WorldBossInfo : MFData
	{
		public const int EndDelayMinutes = 10;

		public long id;
		public string bossCode;
		public int level;
		public int equipGrade;
		public double pointRate;
		public double jewelRate;
		public Jewel.Type jewelType;
		public long finderId;
		public string finderName;
		public long winnerId;
		public bool isCompleted;
		/// <summary>
		/// How much of the boss all players have beaten, in percent.
		/// </summary>
		public double progress;
		public DateTime endTime;
		/// <summary>
		/// This player's entry; battle 0 when the player has not fought it.
		/// </summary>
		public WorldBossRank worldBossRank = new WorldBossRank();

		public bool IsEnd()
		{
			return MFHttpManager.ServerNow >= endTime;
		}

		public bool IsEndDelayTime()
		{
			return IsEnd() && MFHttpManager.ServerNow < endTime.AddMinutes(EndDelayMinutes);
		}

		public bool IsRewarded()
		{
			return Player.main.worldBossRewardedKeys.Contains(id);
		}

		/// <summary>
		/// Ended, final, fought by this player and not rewarded yet.
		/// </summary>
		public bool IsNeedReward()
		{
			return IsEnd() && !IsEndDelayTime() && worldBossRank.battle > 0 && !IsRewarded();
		}

		public bool IsFinder()
		{
			return finderId == Singleton<AccountManager>.Instance.account.playerId;
		}

		public string GetRemainTimeText()
		{
			if (IsEnd()) return Localization.Format("종료");
			return Localization.Format("남은시간 {0}", (endTime - MFHttpManager.ServerNow).ToString(@"hh\:mm\:ss"));
		}

		public string GetProgressText()
		{
			return Localization.Format("진행도 {0}%", Math.Floor(progress));
		}

		public string GetFinderText()
		{
			return Localization.Format("발견자 {0}", finderName);
		}

		public Stage MakeStage()
		{
			return new Stage() { stageType = Stage.StageType.WorldBoss, level = level, grade = equipGrade, bossCodes = new List<string>() { bossCode } };
		}

		public EquipDice GetEquipDice()
		{
			return new EquipDice() { grade = equipGrade, stage = level, log = "WorldBoss" + id, count = 1 };
		}

		/// <summary>
		/// jewelRate x this player's points, x1.5 when the boss was completed.
		/// </summary>
		public Jewel GetJewel()
		{
			double count = Math.Floor(jewelRate * worldBossRank.point * (isCompleted ? 1.5 : 1));
			return new Jewel(jewelType, count, "WorldBoss" + id) { code = "WorldBoss" + id };
		}
	}

	/// <summary>
	/// A player's entry in a world boss ranking.
	/// </summary>
	[Serializable]
	public class WorldBossRank : MFData
	{
		public long playerId;
		public string userName;
		public int point;
		public int battle;
		public float killRate;
		public DateTime saveTime { get; set; }
	}

	/// <summary>
	/// An equip of a grade to be rolled when it is given.
	/// </summary>
	[Serializable]
	public class EquipDice : Treasure
	{
		static readonly UnityEngine.Color32[] gradeColors = { new UnityEngine.Color32(255, 255, 255, 255), new UnityEngine.Color32(120, 220, 90, 255), new UnityEngine.Color32(80, 160, 255, 255), new UnityEngine.Color32(190, 100, 255, 255), new UnityEngine.Color32(255, 160, 40, 255), new UnityEngine.Color32(255, 70, 70, 255) };

		public int grade;
		public int stage;
		public string log;

		public EquipBase GetEquipBase()
		{
			return EquipBase.GetRandomEquipBase(grade, new List<EquipBase.Type>() { EquipBase.Type.Wpn, EquipBase.Type.Arm, EquipBase.Type.Acc });
		}

		public override string GetTitle()
		{
			return Localization.Format("{0} 장비", EquipBase.GetGradeTitle(grade));
		}

		public override UnityEngine.Color GetColor()
		{
			return gradeColors[grade - 1];
		}

		public override UnityEngine.Sprite GetIconSprite()
		{
			return UnityEngine.Resources.Load<UnityEngine.Sprite>("Sprites/EquipDice/" + grade);
		}

		public override void GiveTo(Player player)
		{
			player.AddEquip(new Equip(GetEquipBase(), 0, stage, log), false);
		}
	}
}
