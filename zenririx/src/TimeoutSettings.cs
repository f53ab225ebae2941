/// <summary>
/// Holds one integer, zero until set, which ScriptEngineAdapter treats as a timeout in seconds when
/// positive.
/// </summary>
sealed class TimeoutSettings : ICounter
{
	private int count;

	public TimeoutSettings()
	{
	}

	public int GetCount()
	{
		return this.count;
	}

	public void SetCount(int value)
	{
		this.count = value;
	}
}
