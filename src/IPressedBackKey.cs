public interface IPressedBackKey
{
	/// <summary>
	/// True when the panel handled the back key.
	/// </summary>
	bool OnPressedBackKey();
}
