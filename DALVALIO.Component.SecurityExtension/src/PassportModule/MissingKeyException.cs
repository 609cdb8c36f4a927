/*
 * An exception type that only passes the caller's message on.
 */
using System;

namespace DALVALIO.Component.SecurityExtension.PassportModule
{
	public class MissingKeyException : Exception
	{
		public MissingKeyException(string message) : base(message) { }
	}
}
