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
}
