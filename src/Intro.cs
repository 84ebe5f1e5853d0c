using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start of scene "Intro": logs in, then fades out to scene "World".
/// </summary>
public class Intro : MonoBehaviour
{
	public Text progressText;

	void Start()
	{
		AccountManager.LoginSuccessEvent += OnLoginSuccess;
		AccountManager.Instance.BeginLogin(string.Empty, (float progress, string message, string info) => {
			progressText.text = message + " " + (int)(progress * 100) + "% " + info;
		});
	}

	void OnDestroy()
	{
		AccountManager.LoginSuccessEvent -= OnLoginSuccess;
	}

	void OnLoginSuccess(Datas.Account account)
	{
		((FadeInOutPanel)FindObjectOfType(typeof(FadeInOutPanel))).FadeOut("World");
	}
}
