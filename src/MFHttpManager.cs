/*
 * Sends JSON POST requests one at a time as coroutines and turns each reply into a NetworkData
 * callback. Request serializes the data, adds token and subToken headers and enqueues a
 * RequestInfo. RequestInQueue starts the queue head if it is not running; it is called on enqueue,
 * after each finish, and every 0.1 seconds from Update. WaitForRequest serves a cached reply or
 * sends the request, checks the reply's SUBTOKEN, and maps error codes to popups, retries or the
 * callback. FinishRequest then dequeues and moves on. All requests share the token and the
 * ServerNow clock.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Security;
using System.Collections.Generic;
using JsonFx.Json;
using CodeStage.AntiCheat.ObscuredTypes;

public class MFHttpManager : Singleton<MFHttpManager>
{
	/// <summary>
	/// Set true once a live, verified reply has supplied ServerNow.
	/// </summary>
	public static ObscuredBool isTrustServerNow = false;

	/// <summary>
	/// Starts from the device's UTC time, is replaced by the server's now on each live verified
	/// reply, and advances by unscaled frame time in Update.
	/// </summary>
	public static DateTime ServerNow = DateTime.UtcNow;
	public delegate void OsHttpRequestDelegate(NetworkData responseData);

	public enum CachePolicy
	{
		None = 0,
		Permanent = 1,
		Impermanent = 2,
	}

	/// <summary>
	/// Only the head is ever started. It stays at the head while it runs, waits on a retry or waits
	/// on a popup, so later requests wait behind it.
	/// </summary>
	public Queue requestQueue = new Queue();
	/// <summary>
	/// Keyed by url plus json like the permanent cache, but held only in this manager's memory.
	/// </summary>
	private Dictionary<string, string> impermanentCache = new Dictionary<string, string>();
	public Dictionary<string, string> commonHeaders = new Dictionary<string, string>();

	protected MFHttpManager()
	{
	}

	public class RequestInfo
	{
		public bool isRunning = false;
		public bool needRetry = true;
		private Dictionary<string, string> headers;

		public MFHttpManager.OsHttpRequestDelegate onResponseDelegate;

		public RequestInfo(string url
		                   , string json
		                   , Dictionary<string, string> headers
		                   , bool needRetry
		                   , MFHttpManager.OsHttpRequestDelegate onResponseDelegate
		                   , MFHttpManager.CachePolicy cachePolicy
		                   )
		{
			this.url = url;
			this.json = json;
			this.headers = headers;
			this.onResponseDelegate = onResponseDelegate;
			this.cachePolicy = cachePolicy;
			this.needRetry = needRetry;
		}
		
		public bool isCancel { get; private set; }
		public string url { get; private set; }
		public string json { get; private set; }
		public WWW www { get; private set; }
		public MFHttpManager.CachePolicy cachePolicy { get; private set; }
		
		public void Cancel()
		{
			if(isCancel == false)
			{
				onResponseDelegate = null;
				
				if(www != null)
					www.Dispose();
				
				isCancel = true;
			}
		}
		
		/// <summary>
		/// Posts the UTF-8 json body. After Cancel it creates nothing and returns the existing WWW,
		/// which may be null.
		/// </summary>
		public WWW CreateWWWForRequest()
		{
			if(isCancel == false)
				www = new WWW(url, Encoding.UTF8.GetBytes(json), headers);
			
			return www;
		}

	}

	/// <summary>
	/// Null until the first Request, which sets it to the device identifier. After that, any TOKEN
	/// response header replaces it.
	/// </summary>
	public string token { get; private set; }
	
	void Start()
	{
	}

	/// <summary>
	/// Encrypts the text deviceId:md5(json) with Security.AES_encrypt, using the current token as
	/// the key.
	/// </summary>
	public string MakeSubToken(string json){
		string text = UnityEngine.SystemInfo.deviceUniqueIdentifier + ":" + Security.Md5 (json);
		string encryptedText = Security.AES_encrypt (text, token);
		
		return encryptedText;
	}
	/// <summary>
	/// Decrypts the SUBTOKEN header with the token, which WaitForRequest has already replaced from
	/// this reply's TOKEN header, and splits at the first colon. The left part must equal the
	/// device identifier and the right part must equal the Md5 of the body. A missing header or a
	/// text with no colon throws, which WaitForRequest reports as -1001.
	/// </summary>
	public bool VerifySubToken(MFHttpManager.RequestInfo requestInfo){
		// 보낸 토큰 복호화 가능한지 검사
		string subTokenForAES = requestInfo.www.responseHeaders["SUBTOKEN"];
		string decryptedText = Security.AES_decrypt (subTokenForAES, token);
		int colonIndex = decryptedText.IndexOf (':');
		string sendText = decryptedText.Substring(0,colonIndex);
		string responseText = decryptedText.Substring(colonIndex+1);
		string serverJsonMd5 = Security.Md5 (requestInfo.www.text);
		if (UnityEngine.SystemInfo.deviceUniqueIdentifier != sendText || serverJsonMd5 != responseText) {
			return false;
		}
		return true;
	}


	public void Request(string url
	                    , System.Collections.Generic.IDictionary<string, object> data 
	                    , OsHttpRequestDelegate onResponseDelegate
	                    , bool needRetry = true
	                    , MFHttpManager.CachePolicy cachePolicy = MFHttpManager.CachePolicy.None
		)
	{
		JsonWriterSettings settings = new JsonWriterSettings ();
		settings.AddTypeConverter (new CustomConverter ());
		lock (requestQueue)
		{
			var stringBuilder = new StringBuilder();
			JsonWriter writer = new JsonWriter(stringBuilder, settings);
			writer.Write(data);
			
			var json = stringBuilder.ToString();
			
			Dictionary<string, string> headers = new Dictionary<string, string>(commonHeaders);
			headers["Content-Type"] = "text/json";
			headers["Content-Length"] = json.Length.ToString();
			if(token == null)
			{
				token = UnityEngine.SystemInfo.deviceUniqueIdentifier;
			}
			headers.Add("token", token);
			// The subToken uses the token as it stands now. A TOKEN header on an earlier reply
			// therefore changes the key for every request made after that reply.
			headers.Add ("subToken", MakeSubToken (json));

			var requestInfo = new MFHttpManager.RequestInfo(url, json, headers, needRetry, onResponseDelegate, cachePolicy);
			
			requestQueue.Enqueue(requestInfo);
		}
		
		// Starts the queue head only if it is not already running. A new request behind a running
		// head waits for FinishRequest.
		RequestInQueue();
	}
	
	/// <summary>
	/// Only the head can be in flight, so it alone is cancelled and its coroutine ends without a
	/// callback. The rest are dropped without ever starting.
	/// </summary>
	public void CancelAll()
	{
		lock(requestQueue)
		{
			if(requestQueue.Count > 0)
			{
				var requestInfo = (RequestInfo)requestQueue.Peek();
				
				requestInfo.Cancel();
			}
			
			requestQueue.Clear();
		}
	}

	/// <summary>
	/// Each confirmation opens the url and shows the same popup again. The popup never goes away,
	/// and the request that led here is never finished.
	/// </summary>
	public void OpenUrlLoopPopup(string message, string url){
		GameManager.TimePause ();
		MFMsgBox.Show(message, "알림", (bool isOk)=>{
			if( url!=null){
				Application.OpenURL(url);
			}
			OpenUrlLoopPopup(message, url);
			GameManager.TimeResume();
		});
	}
	
	private IEnumerator WaitForRequest(MFHttpManager.RequestInfo requestInfo)
	{
		GameManager.DebugLog("OsHttpManager request:" + requestInfo.url);
		GameManager.DebugLog("OsHttpManager json:\n" + requestInfo.json);
		NetworkData networkData = null;
		bool isCachedData= false;
		
		// Cache key example: url ".../shop" with json "{}" is stored under ".../shop{}". A hit
		// deserializes the stored body and skips the network.
		if(requestInfo.cachePolicy != MFHttpManager.CachePolicy.None)
		{
			string key = requestInfo.url + requestInfo.json;
			string res = string.Empty;
			if(requestInfo.cachePolicy == MFHttpManager.CachePolicy.Permanent){
				res = ObscuredPrefs.GetString(key, string.Empty);
			}
			else if(requestInfo.cachePolicy == MFHttpManager.CachePolicy.Impermanent && this.impermanentCache.ContainsKey(key) == true){
				res = this.impermanentCache[key];
			}
			
			if(res.Length>0)
			{
				var settings = new JsonReaderSettings();
				settings.TypeHintName = "__type";
				settings.AddTypeConverter(new CustomConverter());
				var jsonReader = new JsonReader(res, settings);
				networkData = jsonReader.Deserialize<NetworkData>();
				isCachedData = true;
				GameManager.DebugLog("OsHttpManager Caching response: " + requestInfo.url);
			}
		}
		if(networkData == null)
		{
			requestInfo.CreateWWWForRequest();
			yield return requestInfo.www;
			
			// A request cancelled while waiting ends here with no callback and no dequeue, since
			// CancelAll has already cleared the queue.
			if(requestInfo.isCancel == false)
			{
				GameManager.DebugLog ("OsHttpManager response: " + requestInfo.www.url + " response:" + requestInfo.www.text);
				if(requestInfo.www.responseHeaders.ContainsKey("TOKEN"))
				{
					// The new token is taken before VerifySubToken runs, so the SUBTOKEN must
					// decrypt with the token sent in this same reply.
					this.token = requestInfo.www.responseHeaders["TOKEN"];
				}
				
				try
				{
					if(requestInfo.www.error == null)
					{		
						
						var settings = new JsonReaderSettings();
						settings.TypeHintName = "__type";
						settings.AddTypeConverter(new CustomConverter());
						var jsonReader = new JsonReader(requestInfo.www.text, settings);
						networkData = jsonReader.Deserialize<NetworkData>();

						if(networkData == null)
							throw new System.Exception("JsonParsingError");
						if(VerifySubToken(requestInfo) == false)
							throw new System.Exception("VerifyTokenError");

						if(isCachedData == false){
							ServerNow = networkData.now.ToUniversalTime ();
							isTrustServerNow = true;
						}
						Debug.Log(networkData.errorMessage);
					}
					else
					{
						networkData = new NetworkData ();
						networkData.errorCode = -1000;
						networkData.errorMessage = requestInfo.www.error;
					}


				}
				catch(System.Exception err)
				{
					// Parse failures, a failed subToken check and any other exception in the block
					// become -1001.
					networkData = new NetworkData ();
					networkData.errorCode = -1001;
					networkData.errorMessage = err.ToString ();
					GameManager.Instance.HandleLog (err.Message, requestInfo.url+":"+requestInfo.www.text+":"+err.StackTrace, LogType.Exception);
				}
				
				// 에러가 아닌 경우 그리고 캐싱을 요청한 경우
				if(networkData.errorCode == ErrorCode.None && requestInfo.cachePolicy != MFHttpManager.CachePolicy.None)
				{
					string key = requestInfo.url + requestInfo.json;
					if(requestInfo.cachePolicy == MFHttpManager.CachePolicy.Permanent){
						ObscuredPrefs.SetString(key, requestInfo.www.text);
					}
					else if(requestInfo.cachePolicy == MFHttpManager.CachePolicy.Impermanent){
						this.impermanentCache[key] = requestInfo.www.text;
					}
				}
				requestInfo.www.Dispose();
			}
			else
				yield break;
		}
		if(networkData.errorCode != ErrorCode.None)
		{
			string apiStr = requestInfo.url;
			string[] splitedStr = requestInfo.url.Split(new char[]{'/'}, StringSplitOptions.RemoveEmptyEntries);
			if(splitedStr.Length>0){
				apiStr = splitedStr[splitedStr.Length-1];
			}
			string eventName = apiStr + "("+networkData.errorCode+")";
			GameManager.Instance.LogEvent("NetworkError", eventName, networkData.errorMessage, 1);
			Debug.Log("OsHttpManager response Error: " + networkData.errorCode + " " + networkData.errorMessage);
			if(0 < networkData.errorCode && networkData.errorCode < 100 ) // 팝업창만 뜨는 경우
			{
				// Codes 1 to 99 read items["url"]. Code 1 opens it and then finishes normally, and
				// codes 2 and 3 finish after the popup closes. Codes 4 to 7 reset, loop, quit or
				// send a report and never call FinishRequest, so the request stays at the head and
				// no later request starts. Other codes in this range fall through to
				// FinishRequest.
				string url = (string)networkData.items["url"];
				if( networkData.errorCode == 1){
					if(url!=null){
						Application.OpenURL(url);
					}
				}
				else if( networkData.errorCode == 2){
					MFMsgBox.Show(networkData.errorMessage, "알림", (bool isOk)=>{
						if(isOk && url!=null){
							Application.OpenURL(url);
						}
						FinishRequest(networkData, requestInfo);
					}, Localization.Format("확인"), Localization.Format("닫기"));
					yield break;
				}
				else if( networkData.errorCode == 3){
					MFMsgBox.Show(networkData.errorMessage, "알림", (bool isOk)=>{
						if(url!=null){
							Application.OpenURL(url);
						}
						FinishRequest(networkData, requestInfo);
						
					});
					yield break;
				}
				else if( networkData.errorCode == 4){
					GameManager.TimePause ();
					MFMsgBox.Show(networkData.errorMessage, "알림", (bool isOk)=>{
						if(url!=null){
							Application.OpenURL(url);
						}
						GameManager.TimeResume();
						GameManager.Instance.ResetGame();
					});
					yield break;
				}
				else if( networkData.errorCode == 5){
					this.OpenUrlLoopPopup(networkData.errorMessage, url);
					yield break;
				}
				else if( networkData.errorCode == 6){
					GameManager.TimePause ();
					MFMsgBox.Show(networkData.errorMessage, "알림", (bool isOk)=>{
						GameManager.Instance.QuitApplication();
					});
					yield break;
				}
				else if( networkData.errorCode == 7){
					GameManager.TimePause ();
					MFMsgBox.Show(networkData.errorMessage, "알림", (bool isOk)=>{
						if(isOk){
							GameManager.Instance.SendEmailReport("NW"+networkData.errorCode);
						}
						else{
							GameManager.Instance.QuitApplication();
						}
					}, Localization.Format("오류신고"), Localization.Format("닫기"));
					yield break;
				}

			}
			else // 에러가 발생했을 때
			{
				// Codes 100 to 999 get no special handling and reach the callback through
				// FinishRequest.
				if(100 <= networkData.errorCode && networkData.errorCode < 1000)
				{
				}
				else if(networkData.errorCode == -1000)
				{
					// With needRetry the request stays at the head with no callback, and the
					// popup's action clears isRunning so the Update poll sends it again. Without
					// needRetry the error goes to the callback.
					if(requestInfo.needRetry==true){
						GameManager.Instance.ShowNetworkRetryPopup (()=>{
							requestInfo.isRunning = false;
						});
						yield break;
					}
				}
				else if(networkData.errorCode == -1001)
				{
					if(requestInfo.needRetry==true){
						GameManager.Instance.ShowNetworkCheckAndRetryPopup(()=>{
							requestInfo.isRunning = false;
						});
						yield break;
					}
				}
				else if(GameManager.isDebug){
					MFMsgBox.Show(networkData.errorMessage+"("+networkData.errorCode+")","오류(DebugBuild)");
				}
			}
		}
		
		FinishRequest(networkData, requestInfo);
	}

	/// <summary>
	/// Calls the callback before dequeuing, so a Request made inside the callback queues behind
	/// this one and starts as soon as this one is removed. The head check stops a request cleared
	/// by CancelAll from dequeuing a different one.
	/// </summary>
	private void FinishRequest(NetworkData networkData, RequestInfo requestInfo)
	{
		if(requestInfo.onResponseDelegate != null)
			requestInfo.onResponseDelegate(networkData);
		
		if(requestQueue.Count > 0 && requestQueue.Peek() == requestInfo)
		{
			requestQueue.Dequeue();
			
			RequestInQueue();
		}
	}
	
	private void RequestInQueue()
	{
		if(requestQueue.Count > 0)
		{
			var requestInfo = (RequestInfo)requestQueue.Peek();
			
			if(requestInfo.isRunning == false)
			{
				requestInfo.isRunning = true;
				StartCoroutine(WaitForRequest(requestInfo));
			}
		}
	}
	float loopSeconds = 0;
	/// <summary>
	/// Uses unscaled time so ServerNow keeps running while the game is paused, and heads reset by
	/// retry popups restart within about 0.1 seconds.
	/// </summary>
	void Update()
	{
		ServerNow = ServerNow.AddSeconds(Time.unscaledDeltaTime);
		loopSeconds += Time.unscaledDeltaTime;
		if(loopSeconds>0.1f){
			loopSeconds = 0;
			RequestInQueue();
		}
	}
}
