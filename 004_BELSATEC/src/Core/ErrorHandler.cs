/*
 * Reports network errors by status, XAML errors with the text split around the faulty part, and
 * generic typed errors.
 */
using System.Collections.Generic;

namespace BELSATEC.Core
{
	public interface ErrorHandler
	{
		void ShowNetworkError(int status, string statusText);
		void ShowXamlError(List<string> messages, string firstPart, string errorPart, string lastPart,
			string stackTrace);
		void ShowGenericError(string errorType, string errorSubType, List<string> messages, string stackTrace);
	}
}
