using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using JsonFx.Json;
using UnityEngine;

namespace Datas
{
	public class DataManager : Singleton<DataManager>
	{
		/// <summary>
		/// Events sent by mail, by name (e.g. "QuestEvent", whose rewardValue multiplies daily quest rewards).
		/// </summary>
		public Dictionary<string, MailData> mailEvents = new Dictionary<string, MailData>();
		/// <summary>
		/// When ranks and rank infos last changed; a rank list fetched before is fetched again.
		/// </summary>
		public DateTime rankUpdateDateTime;
		public DateTime rankInfosUpdateDateTime;
		public List<WorldBossInfo> worldBossInfos = new List<WorldBossInfo>();
		public DateTime worldBossUpdateDateTime;

		/// <summary>
		/// Loads the world bosses, then raises UpdatedWorldBossEvent and calls back with the error code;
		/// retryCount is how often a failed load is tried again before that.
		/// </summary>
		public void UpdateWorldBossDatas(int retryCount, Action<int> afterUpdate = null)
		{
			MFHttpManager.Instance.Request(GameManager.GetServerUrl() + "get_world_boss_infos.php", new Dictionary<string, object>(), (NetworkData networkData) => {
				if (networkData.errorCode == ErrorCode.None)
				{
					worldBossInfos = new List<WorldBossInfo>(((object[])networkData.items["worldBossInfos"]).Cast<WorldBossInfo>());
					worldBossUpdateDateTime = DateTime.UtcNow;
					Player.UpdatedWorldBossEvent();
				}
				else if (retryCount > 0)
				{
					UpdateWorldBossDatas(retryCount - 1, afterUpdate);
					return;
				}
				if (afterUpdate != null) afterUpdate(networkData.errorCode);
			}, false);
		}

		/// <summary>
		/// Reads a file that SaveJson wrote with the same key; null when it is missing or unreadable.
		/// </summary>
		public static T LoadJson<T>(string fileName, string key) where T : class
		{
			try
			{
				return FromJson<T>(Security.AES_decrypt(File.ReadAllText(Path.Combine(Application.persistentDataPath, fileName)), key));
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Writes the data as JSON with type hints, encrypted with the key, in Application.persistentDataPath.
		/// </summary>
		public static void SaveJson(string fileName, object data, string key)
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(Path.Combine(Application.persistentDataPath, fileName), Security.AES_encrypt(ToJson(data), key));
		}

		/// <summary>
		/// JSON with "__type" hints; the obscured types as plain values.
		/// </summary>
		public static string ToJson(object data)
		{
			var settings = new JsonWriterSettings();
			settings.TypeHintName = "__type";
			settings.AddTypeConverter(new CustomConverter());
			var json = new StringBuilder();
			new JsonWriter(json, settings).Write(data);
			return json.ToString();
		}

		public static T FromJson<T>(string json)
		{
			var settings = new JsonReaderSettings();
			settings.TypeHintName = "__type";
			settings.AddTypeConverter(new CustomConverter());
			return new JsonReader(json, settings).Deserialize<T>();
		}

		/// <summary>
		/// Sends Player.main to the server, which keeps it as the account's save data.
		/// </summary>
		public void SaveWithServer()
		{
			MFHttpManager.Instance.Request(GameManager.GetServerUrl() + "set_save_data.php", SaveParameters(), (NetworkData networkData) => { });
		}

		public IEnumerator SaveWithServerAtEndOfFrame()
		{
			yield return new WaitForEndOfFrame();
			SaveWithServer();
		}

		/// <summary>
		/// apply runs once, then the save is sent; a failed save offers a retry and sends again, and
		/// afterSaved runs once the save succeeded.
		/// </summary>
		public void SaveWithServerRetry(Action apply, Action afterSaved)
		{
			apply();
			SendSave(afterSaved);
		}

		void SendSave(Action afterSaved)
		{
			MFHttpManager.Instance.Request(GameManager.GetServerUrl() + "set_save_data.php", SaveParameters(), (NetworkData networkData) => {
				if (networkData.errorCode == ErrorCode.None)
					afterSaved();
				else
					GameManager.Instance.ShowNetworkRetryPopup(() => { SendSave(afterSaved); });
			}, false);
		}

		static Dictionary<string, object> SaveParameters()
		{
			return new Dictionary<string, object>() { { "saveData", ToJson(Player.main) } };
		}
	}
}
