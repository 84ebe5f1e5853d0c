/*
 * The reply shape that JsonFx fills: server time, an obscured error code and message, and
 * free-form items.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

[Serializable]
public class NetworkData : MFData 
{
	public DateTime now;

	public ObscuredInt errorCode;
	public ObscuredString errorMessage;
	public Dictionary<string, object> items;

}
