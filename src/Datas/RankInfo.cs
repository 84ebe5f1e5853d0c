using System;
using System.Collections.Generic;

namespace Datas
{
	public class RankInfo
	{
		public enum Type { Pvp, Sky }
	}

	/// <summary>
	/// Rewards of a band of ranks: one rank (rank == rankTo), a top-rate band (isRate, rankTo the rate),
	/// or ranks rank~rankTo; up to three jewels.
	/// </summary>
	[Serializable]
	public class RankReward : MFData
	{
		public int rank;
		public float rankTo;
		public bool isRate;
		public Jewel.Type rewardType1;
		public Jewel.Type rewardType2;
		public Jewel.Type rewardType3;
		public double rewardValue1;
		public double rewardValue2;
		public double rewardValue3;

		/// <summary>
		/// An empty slot (value 0) gives a jewel with count 0.
		/// </summary>
		public static Treasure GetTreasure(Jewel.Type type, double value)
		{
			return new Jewel(type, value, "RankReward");
		}
	}
}
