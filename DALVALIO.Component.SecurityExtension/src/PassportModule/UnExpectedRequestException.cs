using System;

namespace DALVALIO.Component.SecurityExtension.PassportModule
{
	/// <remarks> 
	/// Unexpected request exception. when unexpected request is occured, pass a passport.
	/// </remarks>
	public class UnExpectedRequestException : Exception
	{
		/// <summary>
		/// Takes no arguments, so every instance carries the same fixed message.
		/// </summary>
		public UnExpectedRequestException ():
			base ("unexpected request.")
		{
		}
	}
}
