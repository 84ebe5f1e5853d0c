/*
 * Serializable build description whose version fields default to the text 0 and whose other
 * strings start empty.
 */
using System;

namespace Datas
{
    [Serializable]
	public class BuildInfo : MFData
	{
        public Boolean isPaid;
        public String versionName = "0";
        public String versionCode = "0";
		public String packageName = string.Empty;
		public String productName = string.Empty;
		public String platform = string.Empty;
        public Int64 lastUpdateTime;
	}
}
