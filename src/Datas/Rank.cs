using System;
using System.Collections.Generic;

namespace Datas
{
	/// <summary>
	/// Another player's entry in a ranking, with the heroes that player fights with.
	/// </summary>
	[Serializable]
	public class Rank : MFData
	{
		public List<Creature> heroList = new List<Creature>();
	}
}
