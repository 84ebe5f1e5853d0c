using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The example host, set up once for every test (the engine is static, so tests run one at a time).
/// </summary>
public static class Game
{
	static Game()
	{
		Host.Setup();
		SceneManager.Register("Blank", () => { });
	}

	public static void Init()
	{
		Application.quitRequested = false;
		Time.timeScale = 1;
	}

	public static MFMsgBox Box()
	{
		return (MFMsgBox)Host.Find("MFMsgBox");
	}

	/// <summary>
	/// Closes the front box (it goes at the end of the frame).
	/// </summary>
	public static void Close(bool ok)
	{
		if (ok) Box().OnOk(); else Box().OnCancel();
		Host.RunFrame();
	}

	/// <summary>
	/// Logs out, then starts scene "Intro" on this device (a phone of its own: its requests start from its
	/// device id) and sign-in user.
	/// </summary>
	public static void StartIntro(string deviceId, string userId = null, string email = null)
	{
		Init();
		MFHttpManager.Instance.CancelAll();
		AccountManager.Instance.Logout();
		if (deviceId != SystemInfo.deviceUniqueIdentifier)
		{
			typeof(MFHttpManager).GetProperty("token").SetValue(MFHttpManager.Instance, null);
			PlayerPrefs.DeleteAll();
		}
		SystemInfo.deviceUniqueIdentifier = deviceId;
		Social.standInUserId = userId;
		Social.standInEmail = email;
		SceneManager.LoadScene("Intro");
	}

	/// <summary>
	/// Runs the login to scene "World", saying OK to the guest warning on the way.
	/// </summary>
	public static void WaitForWorld()
	{
		Assert.True(Host.RunUntil(() => {
			if (Box() != null && Box().messageText.text.StartsWith("You are logging in as a guest")) Close(true);
			return SceneManager.activeSceneName == "World" && AccountManager.Instance.isLogin;
		}));
	}

	public static int FreePort()
	{
		var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		listener.Start();
		int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}
}
