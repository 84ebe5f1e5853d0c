using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Datas;

/// <summary>
/// The stage being played: the battle heroes on the left, the stage's monsters on the right. All
/// enemies dead is a victory with a reward box to open; all heroes dead, or DefeatStage, a defeat
/// (in a dungeon, only when its time runs out).
/// </summary>
public class BattleField : SceneSingleton<BattleField>
{
	public List<CreatureSprite> leftSideSprites = new List<CreatureSprite>();
	public List<CreatureSprite> rightSideSprites = new List<CreatureSprite>();
	public StageInfo stageInfo;
	public GameObject rewardBox;

	public void StartStage(Stage stage)
	{
		foreach (CreatureSprite sprite in leftSideSprites.Concat(rightSideSprites))
		{
			sprite.creatureUI.SetDeactive(true);
			sprite.gameObject.DestroyAPS();
		}
		leftSideSprites.Clear();
		rightSideSprites.Clear();
		SceneSingleton<WorldCanvas>.Instance.ClearPooled();
		rewardBox.SetActive(false);
		stageInfo = new StageInfo(stage);
		foreach (Creature hero in Player.main.GetHeroes(Creature.Type.Battle))
		{
			hero.Resurrect();
			leftSideSprites.Add(CreatureSprite.Create(hero, transform));
		}
		foreach (Creature enemy in stage.CreateServants().Concat(stage.CreateBosses()))
			rightSideSprites.Add(CreatureSprite.Create(enemy, transform));
		if (stage.stageType != Stage.StageType.Expedition) SceneSingleton<DungeonDetailPanel>.Instance.Show(stage);
		Player.ArrivedStageEvent(stage);
	}

	/// <summary>
	/// Back to the expedition, at the player's current stage.
	/// </summary>
	public void StartFellowshipStage()
	{
		SceneSingleton<DungeonDetailPanel>.Instance.Hide();
		StartStage(Player.main.GetStage(Player.main.currentStage));
	}

	void Update()
	{
		if (stageInfo == null || stageInfo.limitTime == 0 || stageInfo.stage.isEndStage) return;
		stageInfo.currentTime -= Time.deltaTime;
		if (stageInfo.currentTime <= 0) DefeatStage();
	}

	public void DiedCreature(CreatureSprite sprite)
	{
		Player.DieOrLiveCreatureEvent(sprite);
		if (stageInfo.stage.isEndStage) return;
		if (GetAllLiveEnemyCount() == 0) VictoryStage();
		// A dungeon with time left waits for the player: a paid revival goes on with the same fight.
		else if (GetAllLiveAllyCount() == 0 && stageInfo.stage.stageType == Stage.StageType.Dungeon) Player.DefeatStageEvent(stageInfo.stage);
		else if (GetAllLiveAllyCount() == 0) DefeatStage();
	}

	void VictoryStage()
	{
		Stage stage = stageInfo.stage;
		stage.isEndStage = true;
		if (stage.stageType == Stage.StageType.Expedition && stage.level > Player.main.topClearStage)
			Player.main.topClearStage = stage.level;
		rewardBox.SetActive(true);
		Player.VictoryStageEvent(stage);
	}

	/// <summary>
	/// An expedition that is lost starts its stage over.
	/// </summary>
	public void DefeatStage()
	{
		Stage stage = stageInfo.stage;
		stage.isEndStage = true;
		Player.DefeatStageEvent(stage);
		if (stage.stageType == Stage.StageType.Expedition) StartFellowshipStage();
	}

	/// <summary>
	/// A tap on the reward box: its treasures go to the player; an expedition goes on to the next stage.
	/// </summary>
	public void OpenRewardBox()
	{
		Stage stage = stageInfo.stage;
		rewardBox.SetActive(false);
		SceneSingleton<ResourceManager>.Instance.PlayUISound("OpenBox");
		foreach (Treasure treasure in stage.rewardTreasures) treasure.GiveTo(Player.main);
		stage.rewardTreasures.Clear();
		Player.RewardedStageEvent(stage);
		if (stage.stageType == Stage.StageType.Expedition)
		{
			Player.main.currentStage = stage.level + 1;
			StartFellowshipStage();
		}
	}

	public void ResurrectAllHero()
	{
		foreach (CreatureSprite sprite in leftSideSprites)
		{
			sprite.creature.Resurrect();
			Player.DieOrLiveCreatureEvent(sprite);
		}
	}

	public bool IsExistRewardBox()
	{
		return rewardBox.activeSelf;
	}

	public int GetAllEnemyCount()
	{
		return rightSideSprites.Count;
	}

	public int GetAllLiveEnemyCount()
	{
		return rightSideSprites.Count(sprite => sprite.creature.IsLive());
	}

	public int GetAllLiveAllyCount()
	{
		return leftSideSprites.Count(sprite => sprite.creature.IsLive());
	}
}
