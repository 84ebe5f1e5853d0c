using UnityEngine.UI;

/// <summary>
/// A tab of a panel: a toggle in the panel's group.
/// </summary>
public class UITab : Toggle
{
	public void Activate()
	{
		isOn = true;
	}
}
