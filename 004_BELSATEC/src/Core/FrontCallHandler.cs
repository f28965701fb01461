namespace BELSATEC.Core
{
	/// <summary>
	/// Success is zero and every failure is negative, so callers can test for result &lt; 0;
	/// Deferred (the call ends later) is positive.
	/// </summary>
	public enum FrontCallResult
	{
		Success = 0,
		UnknownFunction = -1,
		UnknownModule = -2,
		BadArguments = -3,
        FunctionCallFailed = -4,
		NotAvailable = -5,
		Deferred = 1
	}

	public interface FrontCallHandler
	{
		FrontCallResult Execute(FrontCall fc, out object[] returnValues);
	}
}
