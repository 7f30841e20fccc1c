/*
 * Exception type that passes its message unchanged to Exception.
 */
using System;

namespace MellaLor.Utilities.Services
{
	public class PracticeSuiteConnectionException : Exception
	{
		public PracticeSuiteConnectionException(string message) : base(message)
		{
		}
	}
}
