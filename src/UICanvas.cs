using System.Linq;
using UnityEngine;

/// <summary>
/// The canvas of the panels. The back key goes to the front-most active panel that handles it.
/// </summary>
public class UICanvas : SceneSingleton<UICanvas>
{
	void Update()
	{
		if (!Input.GetKeyDown(KeyCode.Escape)) return;
		foreach (IPressedBackKey panel in FindObjectsOfType(typeof(MonoBehaviour)).OfType<IPressedBackKey>().Reverse())
			if (panel.OnPressedBackKey()) break;
	}
}
