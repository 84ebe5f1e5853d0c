using System;
using System.Collections.Generic;

namespace Datas
{
	/// <summary>
	/// A stage: its monsters (servants and bosses, by code) and its rewards.
	/// </summary>
	[Serializable]
	public class Stage : MFData
	{
		public enum StageType { Expedition, Dungeon, WorldBoss }

		public StageType stageType;
		public int level;
		public int grade = 1;
		public List<string> servantCodes = new List<string>();
		public List<string> bossCodes = new List<string>();
		public List<Treasure> rewardTreasures = new List<Treasure>();
		public bool isEndStage;
		/// <summary>
		/// Set when the stage is played with another player's heroes.
		/// </summary>
		public Rank playerRank;

		public string GetTitle()
		{
			switch (stageType)
			{
				case StageType.Dungeon: return Localization.Format("{0} 던전", EquipBase.GetGradeTitle(grade));
				case StageType.WorldBoss: return Localization.Format("월드보스");
				default: return Localization.Format("원정");
			}
		}

		public string GetFullTitle()
		{
			return GetTitle() + " STAGE " + level;
		}

		/// <summary>
		/// The kill rate of a battle: a victory kills the stage's monsters once, a defeat none.
		/// </summary>
		public decimal GetResultPoint(bool victory)
		{
			return victory ? 1m : 0m;
		}

		public Treasure GetFirstTreasure()
		{
			return rewardTreasures[0];
		}

		public List<Creature> CreateServants()
		{
			return servantCodes.ConvertAll(code => new Creature(code, Creature.Side.Right));
		}

		public List<Creature> CreateBosses()
		{
			return bossCodes.ConvertAll(code => new Creature(code, Creature.Side.Right));
		}
	}

	/// <summary>
	/// The stage being played and its time limit: limitTime 0 means none, currentTime is the time left.
	/// </summary>
	public class StageInfo
	{
		public Stage stage;
		public float limitTime;
		public float currentTime;

		public StageInfo(Stage stage)
		{
			this.stage = stage;
			limitTime = stage.stageType == Stage.StageType.Expedition ? 0 : 60;
			currentTime = limitTime;
		}
	}
}
