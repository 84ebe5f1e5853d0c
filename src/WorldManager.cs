using UnityEngine;
using Datas;

/// <summary>
/// Scene "World": the player from the account's save data (a new one when there is none), then the expedition.
/// </summary>
public class WorldManager : SceneSingleton<WorldManager>
{
	/// <summary>
	/// Set to run the pause handling on the next frame, as after the game was closed for a while.
	/// </summary>
	public bool needPauseProcess { get; set; }

	void Awake()
	{
		string saveData = Singleton<AccountManager>.Instance.account.saveData;
		Player.main = string.IsNullOrEmpty(saveData) ? Player.NewPlayer() : DataManager.FromJson<Player>(saveData);
	}

	void Start()
	{
		SceneSingleton<BattleField>.Instance.StartFellowshipStage();
	}

	void Update()
	{
		if (needPauseProcess)
		{
			needPauseProcess = false;
			Player.main.CheckForResetTimeContents();
		}
	}

	/// <summary>
	/// Rebirth: the expedition starts over from that stage.
	/// </summary>
	public void ReturnGame(int stageLevel)
	{
		Player.main.currentStage = stageLevel;
		SceneSingleton<BattleField>.Instance.StartFellowshipStage();
	}

	public void ResetGame()
	{
		Player.main = Player.NewPlayer();
		SceneSingleton<BattleField>.Instance.StartFellowshipStage();
	}

	public void GotoIntro()
	{
		((FadeInOutPanel)FindObjectOfType(typeof(FadeInOutPanel))).FadeOut("Intro");
	}
}
