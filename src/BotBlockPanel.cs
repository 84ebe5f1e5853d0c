/// <summary>
/// Every few unattended clears, asks the player to tap before going on.
/// </summary>
public class BotBlockPanel : SceneSingleton<BotBlockPanel>
{
	const int checkInterval = 5;
	static int checkCount = 0;

	public static void CheckAndShow()
	{
		checkCount++;
		if (checkCount % checkInterval == 0) Instance.gameObject.SetActive(true);
	}

	public void TouchedOkButton()
	{
		gameObject.SetActive(false);
	}
}
