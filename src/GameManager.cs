using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : Singleton<GameManager>
{
	/// <summary>
	/// The game server's base address, to which "xxx.php" is appended. The host sets it.
	/// </summary>
	public static string serverUrl = string.Empty;
	public static bool isDebug { get; set; }
	static float pausedTimeScale = 1f;

	public Datas.BuildInfo buildInfo = new Datas.BuildInfo() { versionName = "1.0.0", versionCode = "1" };

	void Awake()
	{
		// A debug account (the server's data marks it) turns the debug build features on.
		AccountManager.LoginSuccessEvent += (Datas.Account account) => { isDebug = account.debug != 0; };
	}

	public static string GetServerUrl()
	{
		return serverUrl;
	}

	public static void DebugLog(string message)
	{
		if (isDebug) Debug.Log(message);
	}

	public static void TimePause()
	{
		if (Time.timeScale != 0) pausedTimeScale = Time.timeScale;
		Time.timeScale = 0;
	}

	public static void TimeResume()
	{
		Time.timeScale = pausedTimeScale;
	}

	public void LogEvent(string category, string action, string label = "", long value = 0)
	{
		Debug.Log("LogEvent " + category + " " + action + " " + label + " " + value);
	}

	public void ShowNetworkCheckAndRetryPopup(Action retry)
	{
		MFMsgBox.Show(Localization.Format("네트워크 연결을 확인해 주세요."), string.Empty, (bool isOk) => { retry(); }, Localization.Format("재시도"));
	}

	public void ShowNetworkRetryPopup(Action retry)
	{
		MFMsgBox.Show(Localization.Format("네트워크 오류가 발생했습니다."), string.Empty, (bool isOk) => { retry(); }, Localization.Format("재시도"));
	}

	public void HandleLog(string condition, string stackTrace, LogType type)
	{
		Debug.LogError(type + ": " + condition + "\n" + stackTrace);
	}

	/// <summary>
	/// Starts over from the intro, which logs in again.
	/// </summary>
	public void ResetGame()
	{
		AccountManager.Instance.Logout();
		SceneManager.LoadSceneAsync("Intro");
	}

	/// <summary>
	/// Shows an ad when one is ready; true when it was shown.
	/// </summary>
	public bool ShowAdmob(bool isReward, int placement)
	{
		if (!GoogleMobileAds.Api.InterstitialAd.IsLoaded()) return false;
		GoogleMobileAds.Api.InterstitialAd.Show();
		return true;
	}

	public void QuitApplication()
	{
		Application.Quit();
	}

	public void SendEmailReport(string code)
	{
		Application.OpenURL("mailto:?subject=" + Uri.EscapeDataString(code) + "&body=" + Uri.EscapeDataString(SystemInfo.deviceUniqueIdentifier));
	}
}
