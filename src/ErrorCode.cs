/// <summary>
/// Server error codes. Success is 0; the others sit in 100-999, which MFHttpManager hands to the callback.
/// </summary>
public static class ErrorCode
{
	public const int None = 0;
	public const int RecommenderNotExist = 110;
}

public static class ProtocolError
{
	public const int Ok = 0;
	public const int MaintenanceServer = 500;
	public const int WorldBossTimeOver = 601;
	public const int OverBattleCount = 602;
	public const int UpdatedData = 603;
}
