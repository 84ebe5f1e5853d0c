using System;
using System.IO;
using System.Text;
using JsonFx.Json;
using UnityEngine;

namespace Datas
{
	public class DataManager : Singleton<DataManager>
	{
		/// <summary>
		/// Reads a file that SaveJson wrote with the same key; null when it is missing or unreadable.
		/// </summary>
		public static T LoadJson<T>(string fileName, string key) where T : class
		{
			try
			{
				string json = Security.AES_decrypt(File.ReadAllText(Path.Combine(Application.persistentDataPath, fileName)), key);
				var settings = new JsonReaderSettings();
				settings.TypeHintName = "__type";
				settings.AddTypeConverter(new CustomConverter());
				return new JsonReader(json, settings).Deserialize<T>();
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
			var settings = new JsonWriterSettings();
			settings.TypeHintName = "__type";
			settings.AddTypeConverter(new CustomConverter());
			var json = new StringBuilder();
			new JsonWriter(json, settings).Write(data);
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(Path.Combine(Application.persistentDataPath, fileName), Security.AES_encrypt(json.ToString(), key));
		}
	}
}
