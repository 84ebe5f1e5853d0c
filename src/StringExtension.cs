using UnityEngine;

public static class StringExtension
{
	/// <summary>
	/// True when the text holds only letters (of any language) and digits.
	/// </summary>
	public static bool IsLangOrDigit(this string text)
	{
		foreach (char c in text)
			if (!char.IsLetterOrDigit(c)) return false;
		return true;
	}

	public static string ConvertColorText(this string text, Color color)
	{
		Color32 c = color;
		return "<color=#" + c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2") + c.a.ToString("X2") + ">" + text + "</color>";
	}
}
