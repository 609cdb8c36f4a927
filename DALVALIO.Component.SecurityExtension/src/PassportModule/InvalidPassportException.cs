/*
 * Exception thrown when a passport transaction or asynchronous ID check fails.
 */
using System;

namespace DALVALIO.Component.SecurityExtension.PassportModule
{
	/// <summary>
	/// InvalidPassportException 的摘要说明。
	/// </summary>
	public class InvalidPassportException : Exception
	{
		public InvalidPassportException() : base("invalid passport") 
		{
		}
		public InvalidPassportException(string message) : base(message) 
		{
		}
	}
}
