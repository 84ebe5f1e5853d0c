/*
 * Drives MFHttpManager against a local Responder. The tests check four things: queued requests go
 * out one at a time and in order, CancelAll drops what is still waiting, both cache policies
 * answer a repeated request without a second hit, and a signature or transport failure offers a
 * retry that resends the same request. They also check how each server error code from one to
 * seven behaves. Send queues a request and appends each callback's errorCode to a shared list, and
 * the tests wait on that list's length through Host.RunUntil. Reply builds the JSON body the
 * responder returns.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class HttpManagerTests
{
	/// <summary>
	/// Queues one request whose only parameter "v" is body, so two calls with the same path and
	/// body form the same request for caching. The callback appends the answer's errorCode to
	/// codes, and codes is returned so calls can be chained.
	/// </summary>
	static List<int> Send(Responder responder, string path, List<int> codes, bool needRetry = false, MFHttpManager.CachePolicy cache = MFHttpManager.CachePolicy.None, string body = "b")
	{
		MFHttpManager.Instance.Request(responder.Url + path, new Dictionary<string, object>() { { "v", body } }, data => codes.Add(data.errorCode), needRetry, cache);
		return codes;
	}

	/// <summary>
	/// Builds a reply with the given errorCode, an errorMessage of "m" plus that code, and an
	/// items.url field. url is inserted raw, so a caller passes a quoted JSON string or leaves the
	/// literal null; for example, code 2 with the default url gives errorMessage "m2" and url null.
	/// </summary>
	static string Reply(int code, string url = "null")
	{
		return "{\"errorCode\":" + code + ",\"errorMessage\":\"m" + code + "\",\"items\":{\"url\":" + url + "}}";
	}

	[Fact]
	public void RequestsRunOneAtATimeInOrderAndCancelAllDropsTheQueue()
	{
		Game.Init();
		using var responder = new Responder();
		var codes = new List<int>();
		// Three requests are queued in one go. The responder holds each answer for about 20 ms, so
		// any overlap would push maxInFlight above one.
		Send(responder, "a.php", codes); Send(responder, "b.php", codes); Send(responder, "c.php", codes);
		Assert.True(Host.RunUntil(() => codes.Count == 3));
		Assert.Equal(new[] { "a.php", "b.php", "c.php" }, responder.paths);
		Assert.Equal(1, responder.maxInFlight);

		Send(responder, "d.php", codes); Send(responder, "e.php", codes);
		// d and e are still waiting when they are cancelled, so after a second of frames neither
		// callback has run and the count stays at three.
		MFHttpManager.Instance.CancelAll();
		Host.RunSeconds(1);
		Assert.Equal(3, codes.Count);
		Assert.Empty(MFHttpManager.Instance.requestQueue);
	}

	[Fact]
	public void CachedRequestsAnswerWithoutTheNetwork()
	{
		Game.Init();
		using var responder = new Responder();
		var codes = new List<int>();
		// Each policy sends its own body, so the four calls form two distinct requests. Only the
		// first of each pair reaches the responder, which gives two paths but four zero codes.
		foreach (var cache in new[] { MFHttpManager.CachePolicy.Permanent, MFHttpManager.CachePolicy.Impermanent })
		{
			Send(responder, "cache.php", codes, false, cache, cache.ToString());
			Send(responder, "cache.php", codes, false, cache, cache.ToString());
		}
		Assert.True(Host.RunUntil(() => codes.Count == 4));
		Assert.Equal(new[] { 0, 0, 0, 0 }, codes);
		Assert.Equal(2, responder.paths.Count);
	}

	[Fact]
	public void BadSubTokenAndTransportErrorsOfferRetryAndRunTheSameRequestAgain()
	{
		Game.Init();
		using var responder = new Responder();
		var codes = new List<int>();
		// The responder now signs a body that differs from the one it sends. Without needRetry,
		// that failure reaches the callback directly as -1001.
		responder.badSubToken = true;
		Send(responder, "sub.php", codes);
		Assert.True(Host.RunUntil(() => codes.Count == 1));
		Assert.Equal(-1001, codes[0]);

		// With needRetry, the same failure raises a box instead. Signing is corrected before OK,
		// so the resend succeeds with code 0.
		Send(responder, "sub.php", codes, true);
		Assert.True(Host.RunUntil(() => Game.Box() != null));
		responder.badSubToken = false;
		Game.Close(true);
		Assert.True(Host.RunUntil(() => codes.Count == 2));
		Assert.Equal(0, codes[1]);

		responder.status = 500;
		Send(responder, "down.php", codes, true);
		Assert.True(Host.RunUntil(() => Game.Box() != null));
		// While the retry box is up, the down.php callback has not fired, so only the two earlier
		// codes exist.
		Assert.Equal(1, codes.Count - 1);
		responder.status = 200;
		Game.Close(true);
		Assert.True(Host.RunUntil(() => codes.Count == 3));
		// There are three sub.php hits (the plain failure, the failure with retry, and its resend)
		// and two down.php hits, so each retry sends the same path again.
		Assert.Equal(new[] { "sub.php", "sub.php", "sub.php", "down.php", "down.php" }, responder.paths);
	}

	[Fact]
	public void ServerPopupCodesDoWhatTheCommentsSay()
	{
		Game.Init();
		using var responder = new Responder();
		var codes = new List<int>();
		responder.reply = path => Reply(int.Parse(path.Substring(4, 1)), "\"http://u/" + path + "\"");

		Send(responder, "code1.php", codes);
		Assert.True(Host.RunUntil(() => codes.Count == 1));
		// Code 1 opens the url at once and still reaches the callback.
		Assert.Equal("http://u/code1.php", Application.lastOpenedURL);

		Send(responder, "code2.php", codes);
		Assert.True(Host.RunUntil(() => Game.Box() != null));
		Assert.Single(codes);
		// Cancelling code 2's box lets the callback run without opening the url, so lastOpenedURL
		// stays at code 1's.
		Game.Close(false);
		Assert.True(Host.RunUntil(() => codes.Count == 2));
		Assert.Equal("http://u/code1.php", Application.lastOpenedURL);

		Send(responder, "code3.php", codes);
		Assert.True(Host.RunUntil(() => Game.Box() != null));
		Game.Close(true);
		Assert.True(Host.RunUntil(() => codes.Count == 3));
		Assert.Equal("http://u/code3.php", Application.lastOpenedURL);

		// Code 4 runs from scene Blank. Its box sets the time scale to 0, and OK loads Intro and
		// restores the time scale to 1, while the callback never runs.
		SceneManager.LoadScene("Blank");
		Send(responder, "code4.php", codes);
		Assert.True(Host.RunUntil(() => Game.Box() != null));
		Assert.Equal(0, Time.timeScale);
		Game.Close(true);
		Assert.True(Host.RunUntil(() => SceneManager.activeSceneName == "Intro"));
		Assert.Equal(1, Time.timeScale);
		Assert.Equal(3, codes.Count);
		MFHttpManager.Instance.CancelAll();
		SceneManager.LoadScene("Blank");

		// Code 5 opens the url on OK but its box stays up, so the test destroys the box itself.
		// Code 7 then opens a mailto draft without quitting, and code 6 requests a quit; none of
		// the three reaches the callback.
		Send(responder, "code5.php", codes);
		Assert.True(Host.RunUntil(() => Game.Box() != null));
		Game.Close(true);
		Assert.Equal("http://u/code5.php", Application.lastOpenedURL);
		Assert.NotNull(Game.Box());
		Object.Destroy(Game.Box().gameObject);
		Host.RunFrame();
		MFHttpManager.Instance.CancelAll();

		Send(responder, "code7.php", codes);
		Assert.True(Host.RunUntil(() => Game.Box() != null));
		Game.Close(true);
		Assert.StartsWith("mailto:?subject=NW7", Application.lastOpenedURL);
		Assert.False(Application.quitRequested);
		MFHttpManager.Instance.CancelAll();

		Send(responder, "code6.php", codes);
		Assert.True(Host.RunUntil(() => Game.Box() != null));
		Game.Close(true);
		Assert.True(Application.quitRequested);
		MFHttpManager.Instance.CancelAll();
		Assert.Equal(3, codes.Count);
		// Clears the quit request and resets the time scale so later tests start clean.
		Game.Init();
	}
}
