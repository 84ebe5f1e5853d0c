using System;
using System.Collections.Generic;
using System.Linq;

namespace Datas
{
	/// <summary>
	/// The player's saved state. The events are static delegate fields with empty defaults, so they
	/// can be raised from anywhere without a null check.
	/// </summary>
	[Serializable]
	public class Player : MFData
	{
		public static Player main;

		public static Action<CreatureSprite> DieOrLiveCreatureEvent = delegate { };
		public static Action<Stage> ArrivedStageEvent = delegate { };
		public static Action<Stage> VictoryStageEvent = delegate { };
		public static Action<Stage> DefeatStageEvent = delegate { };
		public static Action<Stage> RewardedStageEvent = delegate { };
		public static Action<Equip> AddedEquipEvent = delegate { };
		public static Action<Equip> RemovedEquipEvent = delegate { };
		public static Action<Equip> UpdatedEquipEvent = delegate { };
		public static Action<Creature> UpdatedHeroEvent = delegate { };
		public static Action<Creature> UpdatedHeroPlaceEvent = delegate { };
		public static Action<int> UpdatedLevelUpGapEvent = delegate { };
		public static Action<string> UpdatedQuestEvent = delegate { };
		public static Action UpdatedMailEvent = delegate { };
		public static Action UpdatedWorldBossEvent = delegate { };

		/// <summary>
		/// Heroes in battle at most, as in "(3/5)".
		/// </summary>
		public const int HeroBattleMax = 5;
		public const int EquipBagMax = 100;

		public List<Creature> heroes = new List<Creature>();
		public List<Equip> equips = new List<Equip>();
		public List<Equip> equipsInStore = new List<Equip>();
		/// <summary>
		/// Pieces of pets the player has no pet of yet, by the pet's code.
		/// </summary>
		public Dictionary<string, int> petPieces = new Dictionary<string, int>();
		/// <summary>
		/// How many levels a hero goes up at a time: 1, 10 or 100.
		/// </summary>
		public int levelUpGap = 1;
		/// <summary>
		/// Grade boxes opened in a row without a top grade, by the box's base grade.
		/// </summary>
		public int[] gradeBoxFailCounts = new int[7];
		public Dictionary<string, double> jewels = new Dictionary<string, double>();
		public Dictionary<string, int> materials = new Dictionary<string, int>();
		/// <summary>
		/// The player's level of each UpgradeBase code (stats, quests); a missing code is level 0.
		/// </summary>
		public Dictionary<string, int> upgradeLevels = new Dictionary<string, int>();
		public Dictionary<string, double> questValues = new Dictionary<string, double>();
		public int currentStage = 1;
		public int topClearStage;
		public DateTime previousDateTime;
		public DateTime weekDungeonDateTime;
		public List<string> weekDungeonRewards = new List<string>();
		public int weekDungeonTry;
		public string userName = string.Empty;
		/// <summary>
		/// The player id of the player who recommended this one; 0 until set.
		/// </summary>
		public long recommender;
		/// <summary>
		/// World bosses whose reward was taken, by id.
		/// </summary>
		public List<long> worldBossRewardedKeys = new List<long>();

		[JsonFx.Json.JsonIgnore]
		public double gold { get { return GetJewel(Jewel.Type.Gold); } }

		/// <summary>
		/// A new player: every hero of the tables, the first three in battle.
		/// </summary>
		public static Player NewPlayer()
		{
			Player player = new Player();
			player.userName = Singleton<AccountManager>.Instance.account.name;
			foreach (UpgradeBase quest in UpgradeBase.GetBases().Where(b => b.code.StartsWith("Quest")))
				player.questValues[quest.code] = 0;
			foreach (CreatureBase creatureBase in CreatureBase.GetBases().Where(b => b.type == "Hero"))
			{
				Creature hero = new Creature(creatureBase.code, Creature.Side.Left);
				hero.id = player.heroes.Count + 1;
				hero.type = player.heroes.Count < 3 ? Creature.Type.Battle : Creature.Type.Rest;
				player.heroes.Add(hero);
			}
			player.previousDateTime = MFHttpManager.ServerNow;
			player.RefreshEquipStore();
			return player;
		}

		public List<Creature> GetHeroes(Creature.Type type)
		{
			return heroes.FindAll(hero => hero.type == type);
		}

		public double GetJewel(Jewel.Type type)
		{
			double count;
			jewels.TryGetValue(type.ToString(), out count);
			return count;
		}

		/// <summary>
		/// code names the jewel's source (a reward's code) and reason why it was given, for the log;
		/// isSave saves to the server at the end of the frame, with what the caller changes after adding.
		/// </summary>
		public void AddJewel(double count, Jewel.Type type, string code = "", string reason = "", bool isSave = false)
		{
			jewels[type.ToString()] = GetJewel(type) + count;
			if (isSave) DataManager.Instance.StartCoroutine(DataManager.Instance.SaveWithServerAtEndOfFrame());
		}

		/// <summary>
		/// Sets every jewel to the same count.
		/// </summary>
		public void ResetJewel(int count)
		{
			foreach (Jewel.Type type in Enum.GetValues(typeof(Jewel.Type)))
				jewels[type.ToString()] = count;
		}

		/// <summary>
		/// Adds the equip once; AddedEquipEvent is raised unless isSilent, also when it was added before.
		/// </summary>
		public void AddEquip(Equip equip, bool isSilent)
		{
			if (!equips.Contains(equip)) equips.Add(equip);
			if (!isSilent) AddedEquipEvent(equip);
		}

		/// <summary>
		/// The store's stock anew: six weapons, armours and accessories of grades 1-3.
		/// </summary>
		public void RefreshEquipStore()
		{
			equipsInStore.Clear();
			for (int i = 0; i < 6; i++)
				equipsInStore.Add(new Equip(EquipBase.GetRandomEquipBase(1 + i % 3, new List<EquipBase.Type>() { EquipBase.Type.Wpn, EquipBase.Type.Arm, EquipBase.Type.Acc }), 1, 0, "Store", true));
		}

		public bool IsEquipSpace(int count)
		{
			return equips.Count + count <= EquipBagMax;
		}

		public void AddMaterial(string code, int count, string reason = "")
		{
			int have;
			materials.TryGetValue(code, out have);
			materials[code] = have + count;
		}

		public void AddQuestValue(string code, int value)
		{
			questValues[code] += value;
			UpdatedQuestEvent(code);
		}

		/// <summary>
		/// Once the quest's progress reaches its target: its reward (times a "QuestEvent" mail event's
		/// value for daily quests), and its next level.
		/// </summary>
		public void RewardQuest(string code)
		{
			UpgradeBase quest = UpgradeBase.GetBase(code);
			if (quest.isMaxLevel(-1) || questValues[code] < quest.GetValue(-1)) return;
			double reward = quest.GetLvUpPrice(-1);
			MailData mailData;
			if (code.StartsWith("QuestDay") && DataManager.Instance.mailEvents.TryGetValue("QuestEvent", out mailData))
				reward *= mailData.rewardValue;
			AddJewel(reward, quest.jewelType, code, reason: "Quest");
			quest.LevelUp();
			UpdatedQuestEvent(code);
		}

		/// <summary>
		/// Expedition stage of this level: three servants and a boss from the monster table, and gold.
		/// </summary>
		public Stage GetStage(int level)
		{
			List<CreatureBase> servants = CreatureBase.GetBases().Where(b => b.type == "Monster" && !b.isBoss).ToList();
			List<CreatureBase> bosses = CreatureBase.GetBases().Where(b => b.type == "Monster" && b.isBoss).ToList();
			Stage stage = new Stage() { stageType = Stage.StageType.Expedition, level = level };
			for (int i = 0; i < 3; i++) stage.servantCodes.Add(servants[level % servants.Count].code);
			stage.bossCodes.Add(bosses[level % bosses.Count].code);
			stage.rewardTreasures.Add(new Jewel(Jewel.Type.Gold, level * 10, "Stage"));
			return stage;
		}

		/// <summary>
		/// After midnight (server time, UTC) the daily quests start over, and after the start of a week
		/// (Sunday) the weekly ones: their progress and levels. Then previousDateTime becomes now.
		/// </summary>
		public void CheckForResetTimeContents()
		{
			DateTime now = MFHttpManager.ServerNow;
			if (previousDateTime < now.Date) ResetQuests("QuestDay");
			if (previousDateTime < now.Date.AddDays(-(int)now.DayOfWeek)) ResetQuests("QuestWeek");
			previousDateTime = now;
		}

		void ResetQuests(string prefix)
		{
			foreach (string code in questValues.Keys.Where(c => c.StartsWith(prefix)).ToList()) questValues[code] = 0;
			foreach (string code in upgradeLevels.Keys.Where(c => c.StartsWith(prefix)).ToList()) upgradeLevels.Remove(code);
		}
	}
}
