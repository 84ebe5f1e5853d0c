using System;
using System.Collections.Generic;

namespace Datas
{
	/// <summary>
	/// A player's entry in a ranking, with the heroes that player fights with.
	/// </summary>
	[Serializable]
	public class Rank : MFData
	{
		public long playerId;
		public string userName;
		public RankInfo.Type type;
		public int rank;
		public int point;
		public int win;
		public int lose;
		public int winStreak;
		public int floor;
		public DateTime saveTime;
		/// <summary>
		/// The heroes' codes as the server sends them; InitFromServer makes heroList from them.
		/// </summary>
		public List<string> heroCodes = new List<string>();
		[JsonFx.Json.JsonIgnore]
		public List<Creature> heroList = new List<Creature>();

		public void InitFromServer()
		{
			heroList = heroCodes.ConvertAll(code => new Creature(code, Creature.Side.Left));
		}
	}
}
