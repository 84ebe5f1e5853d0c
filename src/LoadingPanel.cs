/// <summary>
/// Shown while any process runs; extra EndProcess calls are ignored.
/// </summary>
public class LoadingPanel : PrefabSingleton<LoadingPanel>
{
	int processCount = 0;

	public void StartProcess()
	{
		processCount++;
		gameObject.SetActive(true);
	}

	public void EndProcess()
	{
		if (processCount > 0) processCount--;
		if (processCount == 0) gameObject.SetActive(false);
	}
}
