/*
 * Runs the login path from scene Intro to World on separate simulated devices. Each test starts
 * with Game.StartIntro and most finish with Game.WaitForWorld. The tests cover the guest warning,
 * a social sign-in storing its id, cached tables being reused on a second login, a guest being
 * asked to sign in on a device that has a social account, recovery from a token the server does
 * not know, and a retry after the server was unreachable. Request traffic is observed through
 * Debug.logged and through Host.server's account list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LoginTests
{
	[Fact]
	public void GuestLoginWarnsThenLoadsWorldWithServerDataAndTranslations()
	{
		// A device id with no sign-in user shows the guest warning, and the player is not logged
		// in until it is closed.
		Game.StartIntro("guest-phone-1");
		Assert.True(Host.RunUntil(() => Game.Box() != null));
		Assert.Equal("You are logging in as a guest. Deleting the game may lose your data.", Game.Box().messageText.text);
		Assert.False(AccountManager.Instance.isLogin);
		Game.Close(true);
		Game.WaitForWorld();
		var account = AccountManager.Instance.account;
		Assert.True(account.id > 0 && account.playerId > 0);
		Assert.Equal("s1", (string)account.server);
		Assert.Equal("s1", MFHttpManager.Instance.commonHeaders["server"]);
		Assert.Equal("", (string)account.socialId);
		Assert.Equal("Start game", Host.Find("LocalText").GetComponent<Text>().text);
		Assert.NotNull(Datas.UpgradeBase.GetBase("HeroAtkStat"));
		Assert.NotNull(Datas.CreatureBase.GetBase("H001"));
	}

	[Fact]
	public void SocialLoginSavesSocialIdAndSendsTheEmail()
	{
		Game.StartIntro("social-phone-1", "g-test-1", "tester@example.com");
		Game.WaitForWorld();
		Assert.Null(Game.Box());
		Assert.Equal("g-test-1", (string)AccountManager.Instance.account.socialId);
		Assert.Equal("g-test-1", ObscuredPrefs.GetString("SocialId", ""));
		// Searches the server's stored accounts for one that pairs this social id with the email
		// passed to StartIntro.
		Assert.True(Host.RunUntil(() => Host.server.accounts.Any(a => (string)a["socialId"] == "g-test-1" && (string)a["email"] == "tester@example.com")));
	}

	[Fact]
	public void SecondLoginReadsTablesFromTheCacheAndLoginWhileLoggedInSendsNothing()
	{
		// StartIntro clears prefs and the token only when the device id changes. So the second
		// start with the same id keeps them, and the login sends login_v2.php but not
		// get_game_datas.php.
		Game.StartIntro("debug-device");
		Game.WaitForWorld();
		Assert.True(GameManager.isDebug);
		Assert.NotEmpty(Directory.GetFiles(Application.persistentDataPath));

		var requests = new List<string>();
		Debug.logged += requests.Add;
		Game.StartIntro("debug-device");
		Game.WaitForWorld();
		Assert.Contains(requests, l => l.Contains("login_v2.php"));
		Assert.DoesNotContain(requests, l => l.Contains("get_game_datas.php"));

		requests.Clear();
		AccountManager.Instance.ReLogin();
		Game.WaitForWorld();
		// ReLogin sends the login again, with an empty socialId for this guest and server s1.
		Assert.Contains(requests, l => l.Contains("\"socialId\":\"\"") && l.Contains("\"server\":\"s1\""));

		requests.Clear();
		bool raised = false;
		AccountManager.LoginSuccessEvent += a => raised = true;
		// When already logged in, BeginLogin raises LoginSuccessEvent before any frame runs, and
		// it neither queues nor logs a request.
		AccountManager.Instance.BeginLogin("s1", null);
		Debug.logged -= requests.Add;
		Assert.True(raised);
		Assert.Empty(MFHttpManager.Instance.requestQueue);
		Assert.Empty(requests);
	}

	[Fact]
	public void GuestOnADeviceWithASocialAccountIsAskedToSignIn()
	{
		Game.StartIntro("social-device");
		Assert.True(Host.RunUntil(() => Game.Box() != null));
		Game.Close(true);
		// After the guest warning, a second box asks the player to sign in. The user id is set
		// only then, so the sign-in started by OK picks it up and lands on account 2.
		Assert.True(Host.RunUntil(() => Game.Box() != null && Game.Box().messageText.text.StartsWith("This device has an account")));
		Social.standInUserId = "g-social-2";
		Game.Close(true);
		Game.WaitForWorld();
		Assert.Equal(2L, (long)AccountManager.Instance.account.id);
	}

	[Fact]
	public void AnUnknownTokenExpiresTheLoginAndOkLogsInAgain()
	{
		Game.StartIntro("token-phone", "g-token");
		Game.WaitForWorld();
		// A new server instance on another port replaces the old one, which is then stopped.
		// ReLogin with the old token is answered with the expired-login box, and OK logs in again
		// with the same social id.
		var old = Host.server;
		Host.server = GameServer.Server.Start(0);
		GameManager.serverUrl = Host.server.Url;
		old.Stop();
		AccountManager.Instance.ReLogin();
		Assert.True(Host.RunUntil(() => Game.Box() != null));
		Assert.Equal("Your login has expired. Please log in again.", Game.Box().messageText.text);
		Game.Close(true);
		Assert.True(Host.RunUntil(() => AccountManager.Instance.isLogin));
		Assert.Equal("g-token", (string)AccountManager.Instance.account.socialId);
	}

	[Fact]
	public void ServerDownShowsRetryAndRetryGoesOnOnceItIsUp()
	{
		// Nothing listens on this port, so the first login fails and shows a retry box. A server
		// is started on that same port before OK, so the retry gets through.
		int port = Game.FreePort();
		GameManager.serverUrl = "http://127.0.0.1:" + port + "/";
		Game.StartIntro("down-phone", "g-down");
		Assert.True(Host.RunUntil(() => Game.Box() != null));
		Assert.False(AccountManager.Instance.isLogin);
		var up = GameServer.Server.Start(port);
		try
		{
			Game.Close(true);
			Game.WaitForWorld();
		}
		finally
		{
			// The finally block restores the shared server url even when an assertion fails,
			// because later tests use it.
			up.Stop();
			GameManager.serverUrl = Host.server.Url;
		}
	}
}
