using System;

public static class CurrencyConverter
{
	static readonly string[] units = { "", "K", "M", "B", "T" };

	/// <summary>
	/// Short form of a large number: 999 stays "999", 12345 gives "12.35K"; past T the units run aa, ab, ...
	/// </summary>
	public static string ToExtensionCurrencyString(double value)
	{
		if (Math.Abs(value) < 1000) return value.ToString("0");
		int unit = (int)Math.Floor(Math.Log10(Math.Abs(value)) / 3);
		string unitName = unit < units.Length ? units[unit]
			: ((char)('a' + (unit - units.Length) / 26)).ToString() + (char)('a' + (unit - units.Length) % 26);
		return (value / Math.Pow(1000, unit)).ToString("0.##") + unitName;
	}
}
