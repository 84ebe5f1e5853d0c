/*
 * Runs an HttpListener on a free local port, with one background thread that accepts requests and
 * hands each one to the thread pool. Tests shape the answer through public fields: reply builds
 * the body from the path, status sets the HTTP code, and badSubToken signs a body different from
 * the one sent. paths and maxInFlight record what arrived and how many requests overlapped, and
 * both are updated under the paths lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

/// <summary>
/// A test server that answers each request with the reply the test sets, signed as the game server signs.
/// </summary>
public class Responder : IDisposable
{
	readonly HttpListener listener = new HttpListener();
	public readonly string Url;
	public readonly List<string> paths = new List<string>();
	public int inFlight, maxInFlight;
	public Func<string, string> reply = path => "{\"errorCode\":0,\"errorMessage\":\"\",\"items\":{}}";
	public bool badSubToken;
	public int status = 200;

	public Responder()
	{
		Url = "http://127.0.0.1:" + Game.FreePort() + "/";
		listener.Prefixes.Add(Url);
		listener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
	}

	void Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try { context = listener.GetContext(); } catch { return; }
			ThreadPool.QueueUserWorkItem(_ => Answer(context));
		}
	}

	void Answer(HttpListenerContext context)
	{
		try
		{
			// The path is stored without its leading slash, for example "a.php", and inFlight is
			// counted up before the 20 ms wait.
			lock (paths) { paths.Add(context.Request.Url.AbsolutePath.TrimStart('/')); maxInFlight = Math.Max(maxInFlight, ++inFlight); }
			Thread.Sleep(20);
			string token = context.Request.Headers["token"];
			// The device id is taken from the request's subToken, decrypted with the request's own
			// token. The response signature pairs that id with an MD5 of the body, and badSubToken
			// hashes the body plus a space so the check fails.
			string deviceId = Security.AES_decrypt(context.Request.Headers["subToken"], token).Split(':')[0];
			// Adds a "now" field with the current UTC time in ISO "o" format just before
			// errorCode.
			string body = reply(context.Request.Url.AbsolutePath.TrimStart('/')).Replace("{\"errorCode\"", "{\"now\":\"" + DateTime.UtcNow.ToString("o") + "\",\"errorCode\"");
			context.Response.StatusCode = status;
			context.Response.Headers["SubToken"] = Security.AES_encrypt(deviceId + ":" + Security.Md5(badSubToken ? body + " " : body), token);
			byte[] bytes = Encoding.UTF8.GetBytes(body);
			// inFlight drops before the body is written, so the 20 ms sleep is the window in which
			// requests count as overlapping.
			lock (paths) inFlight--;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
		catch (Exception) { lock (paths) inFlight = 0; }
	}

	/// <summary>
	/// Stopping the listener makes GetContext throw, which returns from the accept loop.
	/// </summary>
	public void Dispose()
	{
		listener.Stop();
	}
}
