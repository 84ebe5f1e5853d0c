using UnityEngine;

/// <summary>
/// Sounds and sprites by name (blank placeholders here); what it plays is logged.
/// </summary>
public class ResourceManager : SceneSingleton<ResourceManager>
{
	public void PlayUISound(string soundName)
	{
		Resources.Load<AudioClip>("Sounds/UI/" + soundName);
		Debug.Log("PlayUISound " + soundName);
	}

	public void StartMusic(Datas.StageInfo stageInfo)
	{
		Resources.Load<AudioClip>("Sounds/Music/" + stageInfo.stage.stageType);
		Debug.Log("StartMusic " + stageInfo.stage.stageType);
	}

	public Sprite GetJewelSprite(Datas.Jewel.Type type)
	{
		return Resources.Load<Sprite>("Sprites/Jewel/" + type);
	}

	/// <summary>
	/// Ranks 1-3 have their own badge; the others share badge 0.
	/// </summary>
	public Sprite GetRankBadge(int rank)
	{
		return Resources.Load<Sprite>("Sprites/RankBadge/" + (rank >= 1 && rank <= 3 ? rank : 0));
	}

	public Sprite GetSkillSprite(string abilityName)
	{
		return Resources.Load<Sprite>("Sprites/Skill/" + abilityName);
	}
}
