/*
 * Callbacks a host implements for navigation (target defaults to "_blank"), closing and namespace
 * declarations.
 */
using System;
using System.Collections.Generic;

namespace BELSATEC.Core
{
	public interface ApplicationHandler
	{
		bool Navigate(Uri uri, string target = "_blank");
		void Closed();
		IDictionary<object, object> NamespaceDeclarations();
	}
}
