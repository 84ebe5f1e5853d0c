using UnityEngine.UI;

/// <summary>
/// The bottom menu; the dim buttons cover the dungeon and PvP menus.
/// </summary>
public class BottomPanel : SceneSingleton<BottomPanel>
{
	public Button dungeonDimButton;
	public Button pvpDimButton;
}
