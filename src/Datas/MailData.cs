using System;

namespace Datas
{
	/// <summary>
	/// A mail event; rewardValue is its reward multiplier.
	/// </summary>
	[Serializable]
	public class MailData : MFData
	{
		public int rewardValue;
	}
}
