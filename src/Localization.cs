using System.Collections.Generic;

/// <summary>
/// Translations keyed by the Korean source text; each row holds one text per local code.
/// </summary>
public class Localization
{
	public static Localization Instance = new Localization();

	public string localCode = "ko";
	Dictionary<string, Dictionary<string, object>> rows = new Dictionary<string, Dictionary<string, object>>();

	public static void SetLocalizations(Dictionary<string, object>[] localizations)
	{
		Instance.rows.Clear();
		foreach (var row in localizations)
			Instance.rows[(string)row["key"]] = row;
	}

	/// <summary>
	/// The translation for Instance.localCode, else the key itself, formatted with the arguments.
	/// </summary>
	public static string Format(string key, params object[] args)
	{
		string text = key;
		Dictionary<string, object> row;
		object translated;
		if (Instance.rows.TryGetValue(key, out row) && row.TryGetValue(Instance.localCode, out translated) && translated != null)
			text = translated.ToString();
		return args.Length == 0 ? text : string.Format(text, args);
	}
}
