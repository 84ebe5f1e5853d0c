/*
 * Runs the client login sequence for this Unity game. BeginLogin sets shared HTTP headers, fetches
 * data versions and refreshes localization. It then signs in through the Social API, posts the
 * account to the server, and loads game base tables from a cached JSON file or from the server
 * before raising LoginSuccessEvent. Each stage continues in a callback, so the order is fixed:
 * UpdateVer, UpdateLocalization, SocialLogin, polling in InvokeLoginWithCheckSocial,
 * LoginWithServer, UpdateGameData. The account, the UpdateProgress callback and the version
 * strings are instance state shared by these stages. Most failures lead to a retry popup or
 * message whose action calls ReLogin.
 */
using GooglePlayGames.BasicApi;
using System;
using System.Collections.Generic;
using UnityEngine;


public class AccountManager : Singleton<AccountManager>
{
    #region LoginSuccessEvent
    /// <summary>
    /// Starts as a no-op lambda so BeginLogin and LoginWithServer can invoke it without a null
    /// check.
    /// </summary>
    public static Action<Datas.Account> LoginSuccessEvent = (Datas.Account a) => { };
    #endregion
    #region Player Account
    /// <summary>
    /// Filled in stages: device fields in SocialLogin, socialId and email while polling, and ids,
    /// save data and server from the login response. Logout replaces it with a fresh instance.
    /// </summary>
    public Datas.Account account = new Datas.Account();
	/// <summary>
	/// Set true only after the game data has loaded. While true, BeginLogin skips the whole
	/// sequence.
	/// </summary>
	public bool isLogin { get; private set; } = false;
	/// <summary>
	/// Copied into every login request body; any "account" entry here is overwritten by the real
	/// account.
	/// </summary>
	public Dictionary<string, object> customLoginParameters = new Dictionary<string, object>();
    #endregion
    #region Login

    /// <summary>
    /// Receives (fraction, main text, info text). It is set to null after a successful login, so
    /// later stages stop reporting.
    /// </summary>
    public Action<float, string, string> UpdateProgress = null;
    string localDataVersion = null;
    /// <summary>
    /// Filled by UpdateVer; UpdateGameData uses it to name the cache file and to request the
    /// matching data.
    /// </summary>
    string gameDataVersion = null;
    #region Login Social
    /// <summary>
    /// Polling counter. It starts at 1 when already authenticated, 0.7 after a successful
    /// Authenticate and 0.95 after a failed one, and grows by 0.03 each tick; reaching 1.0 ends
    /// polling. From 0.95 the ticks see 0.95, then 0.98, then about 1.01, which triggers the
    /// fallback. From 0.7 it takes roughly ten one-second ticks.
    /// </summary>
    float socialLoginProgress = 0f;
    string socialLoginRepeatString = string.Empty;
    string socialLoginRepeatInfoString = string.Empty;
    #endregion
    
    #region Login Data
    #endregion
    #endregion
    
    #region Save/Load
    #region PlayerPrefs
    #endregion
    #endregion

    #region LifeCycle
    private void Awake()
    {
    }
    #endregion

    #region Login
    public static string SocialTypeName()
    {
        return Localization.Format("구글플레이");
    }
    /// <summary>
    /// The cast to string lets the socialId field be measured directly; an empty id means guest or
    /// not yet signed in.
    /// </summary>
    public bool IsSocialLogin()
    {
        return ((string)account.socialId).Length > 0;
    }
    /// <summary>
    /// Clears the server along with the rest of the account, which is why ReLogin reads the server
    /// first.
    /// </summary>
    public void Logout()
    {
        account = new global::Datas.Account();
        GooglePlayGames.PlayGamesPlatform.Instance.SignOut();        
        isLogin = false;
	}
    /// <summary>
    /// Headers are refreshed on every call, even when already logged in, so later requests carry
    /// the current locale and build.
    /// </summary>
    public void BeginLogin(string server, Action<float, string, string> UpdateProgress)
    {
        this.UpdateProgress = UpdateProgress;
        if (UpdateProgress != null) UpdateProgress(0f, "LOADING...", string.Empty);
		MFHttpManager.Instance.commonHeaders["localCode"] = Localization.Instance.localCode;
		MFHttpManager.Instance.commonHeaders["versionName"] = GameManager.Instance.buildInfo.versionName;
		MFHttpManager.Instance.commonHeaders["versionCode"] = GameManager.Instance.buildInfo.versionCode;
        // Already logged in: drop the progress callback and report success with the existing
        // account at once.
        if (isLogin == true)
        {
            this.UpdateProgress = null;
            LoginSuccessEvent(account);
            return;
        }

		// Stored before the version check so that ReLogin can recover it after a failure.
		account.server = server;
        UpdateVer((bool updateVerSuccess) => {
            if (updateVerSuccess)
            {
				SocialLogin();
            }
            else
            {
                GameManager.Instance.ShowNetworkCheckAndRetryPopup(() => { ReLogin(); });
            }
        });
    }
    /// <summary>
    /// Passes whatever UpdateProgress currently holds, which is null once a login has completed.
    /// </summary>
    public void ReLogin()
    {
        string server = account.server;
		this.Logout();
		this.BeginLogin(server, UpdateProgress);
    }
    void SocialLogin()
    {
        account.deviceId = SystemInfo.deviceUniqueIdentifier;
        account.deviceType = "Android";
		account.localCode = Localization.Instance.localCode;
		account.deviceModel = SystemInfo.deviceModel;
		// AlarmOn defaults to 1 when the preference has never been set.
		account.notificationOn = UnityEngine.PlayerPrefs.GetInt("AlarmOn", 1);
        Debug.Log("Check authenticated");
        socialLoginRepeatInfoString = string.Empty;
        if (UpdateProgress != null)
            UpdateProgress(0, Localization.Format("{0} 접속중...", SocialTypeName()), socialLoginRepeatInfoString);
        // Already signed in: a single delayed check with progress at 1, so the check either uses
        // the live id or falls back to stored data.
        if (UnityEngine.Social.localUser.authenticated == true)
        {
            socialLoginProgress = 1f;
            Invoke("InvokeLoginWithCheckSocial", 0.5f);
        }
        else
        {
            socialLoginRepeatString = Localization.Format("{0} 접속중...", SocialTypeName());
            Debug.Log("Start Authenticate");
            // Whatever the result, polling starts after 2 seconds and repeats every second,
            // re-reading authenticated on each tick.
            UnityEngine.Social.localUser.Authenticate((bool success) => {
                GameManager.Instance.LogEvent("SocicalAuth" + success, SystemInfo.deviceModel, account.deviceId);
                Debug.Log("Authenticate Message(" + success + ")");
                if (success == true)
                {
                    socialLoginProgress = 0.7f;
                    socialLoginRepeatString = Localization.Format("{0} 로딩중...", SocialTypeName());
                }
                else
                {
                    socialLoginProgress = 0.95f;
                }
                InvokeRepeating("InvokeLoginWithCheckSocial", 2f, 1f);
            });
        }
    }

    void InvokeLoginWithCheckSocial()
    {
        if (UnityEngine.Social.localUser.authenticated == true)
        {
            CancelInvoke("InvokeLoginWithCheckSocial");
            account.socialId = UnityEngine.Social.localUser.id;
            // The stored email is reused only when the stored SocialId matches this user, so
            // another account's email is never attached.
            if (account.socialId == CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("SocialId", string.Empty))
            {
                account.email = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("Email", string.Empty);
            }
            Debug.Log("social Login Success! ID:" + account.socialId + "\nEmail:" + account.email);
            LoginWithServer();
        }
        else if (socialLoginProgress >= 1.0f)
        {
            CancelInvoke("InvokeLoginWithCheckSocial");
			account.socialId = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("SocialId", string.Empty);
			account.email = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("Email", string.Empty);
			if (((string)account.socialId).Length > 0)
			{
				LoginWithServer();
			}
			else
			{
				account.socialId = string.Empty;
				account.email = string.Empty;
				string msg = Localization.Format("게스트 계정으로 로그인합니다. 게임을 삭제하실 경우 게임 데이터가 손실될 수 있으니 주의해 주세요.");
				// The callback ignores isOK, so the guest login proceeds whichever button is
				// pressed.
				MFMsgBox.Show(msg, string.Empty, (bool isOK) => {
					LoginWithServer();
				});
			}
        }
        else
        {
            if (UpdateProgress != null)
                UpdateProgress(socialLoginProgress, socialLoginRepeatString, socialLoginRepeatInfoString);
            socialLoginProgress += 0.03f;
        }
    }
    void LoginWithServer()
    {
        //login
		account.versionCode = GameManager.Instance.buildInfo.versionCode;
		account.versionName = GameManager.Instance.buildInfo.versionName;
		account.isFirstPaid = account.isPaid = GameManager.Instance.buildInfo.isPaid ? 1 : 0;
        if (UpdateProgress != null) UpdateProgress(0f, Localization.Format("{0} 접속중...", "SERVER"), string.Empty);
        
		// Works on a copy so the "account" entry never lands in customLoginParameters itself.
		Dictionary<string, object> parameters = new Dictionary<string, object>(customLoginParameters);
		#region base parameters

		parameters["account"] = account;
		#endregion

		// Pending requests are cancelled before the login request is sent.
		MFHttpManager.Instance.CancelAll();
		MFHttpManager.Instance.Request(GameManager.GetServerUrl() + "login_v2.php", parameters, 
            (NetworkData networkData) => 
            {
                // Reset first, so every non-success path leaves the id at zero.
                account.id = 0L;
				if (networkData != null)
				{
					if (networkData.errorCode == ErrorCode.None)
					{
						account.id = System.Convert.ToInt64(networkData.items["accountId"]);
						account.debug = System.Convert.ToInt32(networkData.items["debug"]);
                        account.mode = networkData.items["mode"].ToString();
						if (networkData.items["saveData"] != null)
						{
							account.saveData = networkData.items["saveData"].ToString();
						}
						account.playerId = System.Convert.ToInt64(networkData.items["playerId"]);
						account.lastLoginTime = networkData.items["lastLoginTime"].ToString();
						account.oldLastLoginTime = networkData.items["oldLastLoginTime"].ToString();
						// The server named in the response replaces the chosen one and becomes a
						// common header for all later requests.
						account.server = networkData.items["server"].ToString();
                        account.name = account.playerId.ToString();
						MFHttpManager.Instance.commonHeaders["server"] = account.server;

						// Saves socialId for the next launch. The email is fetched only when it
						// was not restored from prefs.
						if (IsSocialLogin())
						{
							CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString("SocialId", account.socialId);
							if (((string)account.email).Length == 0) GetEmail();
						}

						UpdateGameData((bool success) => {
							if (success)
							{
								isLogin = true;
								this.UpdateProgress = null;
								LoginSuccessEvent(account);
							}
							else
							{
								GameManager.Instance.ShowNetworkCheckAndRetryPopup(() => { ReLogin(); });
							}
						}, gameDataVersion);
					}
					else if (networkData.errorCode == 101)
					{
						MFMsgBox.Show(Localization.Format("플레이 하셨던 계정이 있습니다. 사용하셨던 아이디로 로그인 해주세요."), string.Empty,
							(bool isOk) => { ReLogin(); }, Localization.Format("로그인"));
					}
					else if (networkData.errorCode >= 300 &&
						networkData.errorCode <= 302)
					{
						MFMsgBox.Show(Localization.Format("로그인 정보가 만료되어 재 로그인이 필요합니다."), string.Empty,
							(bool isOk) => { ReLogin(); }, Localization.Format("로그인"));
					}
					else
					{
						// Codes 1 to 99 show nothing and stop the sequence here. Codes 100, 102 to
						// 299, 303 and above, and negatives get the retry popup.
						if (0 < networkData.errorCode && networkData.errorCode < 100)
						{
						}
						else
						{
							GameManager.Instance.ShowNetworkCheckAndRetryPopup(() => { ReLogin(); });
						}
					}
				}
                else
                {
                    GameManager.Instance.ShowNetworkCheckAndRetryPopup(() => { ReLogin(); }); 
                }
            }, false, MFHttpManager.CachePolicy.None);
    }

	/// <summary>
	/// Does nothing unless Play Games is authenticated. On success the email is saved to obscured
	/// prefs and sent to set_email.php, with the response ignored. On failure the placeholder
	/// "UnKnown" is set in memory only.
	/// </summary>
	public void GetEmail()
	{
		if (GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated())
		{
			GooglePlayGames.PlayGamesPlatform.Instance.GetUserEmail((CommonStatusCodes status, string email) => {
				if (status == CommonStatusCodes.Success)
				{
					account.email = email;
					CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString("Email", account.email);
					CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.Save();
					MFHttpManager.Instance.Request(GameManager.GetServerUrl() + "set_email.php",
							new Dictionary<string, object>() { { "email", email } },
							(NetworkData networkData) => { },
							false, MFHttpManager.CachePolicy.None);
				}
				else
				{
					account.email = "UnKnown";
				}
			});
		}
	}

    /// <summary>
    /// Reports success only if both get_ver and the localization download succeed. The localization
    /// result is passed straight through.
    /// </summary>
    void UpdateVer(Action<bool> AfterAction)
    {
		MFHttpManager.Instance.Request(GameManager.GetServerUrl() + "get_ver.php", new Dictionary<string, object>(),
			(NetworkData networkData) =>
			{
				if (networkData != null && networkData.errorCode == ErrorCode.None)
				{
					localDataVersion = networkData.items["localDataVersion"].ToString();
					gameDataVersion = networkData.items["gameDataVersion"].ToString();
					UpdateLocalization((bool success) => 
                    {
						AfterAction(success);
					}, localDataVersion);
				}
				else
				{
					AfterAction(false);
				}
			}, false, MFHttpManager.CachePolicy.None);
    }

	/// <summary>
	/// The version values go both in the query string and in the body. This is the only request
	/// here made with CachePolicy.Permanent.
	/// </summary>
	void UpdateLocalization(Action<bool> AfterAction, string localDataVersion)
    {
		MFHttpManager.Instance.Request(GameManager.GetServerUrl()
			 + "get_localization.php?game_ver=" + GameManager.Instance.buildInfo.versionName
			 + "&local=" + Localization.Instance.localCode
			 + "&ver=" + localDataVersion,
			new Dictionary<string, object>() { { "localDataVersion", localDataVersion }, { "versionName", GameManager.Instance.buildInfo.versionName } },
			(NetworkData networkData) =>
			{
				if (networkData != null && networkData.errorCode == ErrorCode.None)
				{
                    Localization.SetLocalizations(networkData.items["localizations"] as Dictionary<string, object>[]);
					AfterAction(true);
				}
				else
				{
					AfterAction(false);
				}
			}, false, MFHttpManager.CachePolicy.Permanent);
    }

    /// <summary>
    /// Both the cached path and the fresh download register the six base tables through here. A
    /// missing key or a wrong array type gives null to SetBases.
    /// </summary>
    void LoadGameData(NetworkData gameBaseDatas)
    {
		Datas.UpgradeBase.SetBases(gameBaseDatas.items["upgradeBases"] as Datas.UpgradeBase[]);
		Datas.SkillBase.SetBases(gameBaseDatas.items["skillBases"] as Datas.SkillBase[]);
		Datas.EquipBase.SetBases(gameBaseDatas.items["equipBases"] as Datas.EquipBase[]);
		Datas.CreatureBase.SetBases(gameBaseDatas.items["creatureBases"] as Datas.CreatureBase[]);
		Datas.NameBase.SetBases(gameBaseDatas.items["nameBases"] as Datas.NameBase[]);
		Datas.TipBase.SetBases(gameBaseDatas.items["tipBases"] as Datas.TipBase[]);
	}
    void UpdateGameData(Action<bool> AfterAction, string gameDataVersion)
    {
		if (UpdateProgress != null) UpdateProgress(0f, Localization.Format("{0} 로딩중...", "DATA"), string.Empty);


		// For example, versionName "1.2.0" and gameDataVersion "15" give "1.2.0_15", so a new
		// build or data version misses the old cache.
		string dataFileName = GameManager.Instance.buildInfo.versionName + "_" + gameDataVersion;

        // On a cache hit no request is made.
        var cachedData = Datas.DataManager.LoadJson<NetworkData>(dataFileName, dataFileName);
        if (cachedData != null)
        {
			LoadGameData(cachedData);
			AfterAction(true);
        }
        else
        {
			MFHttpManager.Instance.Request(GameManager.GetServerUrl() + "get_game_datas.php",
					new Dictionary<string, object>() { { "gameDataVersion", gameDataVersion }, { "versionName", GameManager.Instance.buildInfo.versionName } },
			(NetworkData networkData) =>
			{
				if (networkData != null && networkData.errorCode == ErrorCode.None)
				{
                    // Properties are locked on four tables before the data is written to the cache
                    // and loaded.
                    foreach (var upgradeBase in networkData.items["upgradeBases"] as Datas.UpgradeBase[])
					{
						upgradeBase.LockProperties();
                    }
					foreach (var skillBase in networkData.items["skillBases"] as Datas.SkillBase[])
					{
						skillBase.LockProperties();
					}
					foreach (var equipBase in networkData.items["equipBases"] as Datas.EquipBase[])
					{
						equipBase.LockProperties();
					}
					foreach (var creatureBase in networkData.items["creatureBases"] as Datas.CreatureBase[])
                    {
						creatureBase.LockProperties();
                    }
					Datas.DataManager.SaveJson(dataFileName, networkData, dataFileName);
                    LoadGameData(networkData);


					AfterAction(true);
				}
				else
				{
					AfterAction(false);
				}
			}, false, MFHttpManager.CachePolicy.None);
		}
        return;
    }

    static MFHttpManager.OsHttpRequestDelegate asb;
    #endregion


    #region Play
    #endregion
}
