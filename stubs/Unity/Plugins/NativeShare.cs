// Stand-in for the native share-sheet plug-in: logs the text that would be shared.
public class NativeShare
{
	public void ShareText(string text)
	{
		UnityEngine.Debug.Log("NativeShare: " + text);
	}
}
