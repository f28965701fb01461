namespace BELSATEC.Core
{
	/// <summary>
	/// Success is zero and every failure is negative, so callers can test for result &lt; 0.
	/// </summary>
	public enum FrontCallResult
	{
		Success = 0,
		UnknownFunction = -1,
		UnknownModule = -2,
		BadArguments = -3,
        FunctionCallFailed = -4
	}

	public interface FrontCallHandler
	{
		FrontCallResult Execute(FrontCall fc, out object[] returnValues);
	}
}
