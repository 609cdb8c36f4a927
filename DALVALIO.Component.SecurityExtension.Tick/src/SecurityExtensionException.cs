/*
 * Exception type raised by this component, carrying only a message.
 */
using System;

namespace DALVALIO.Component.SecurityExtension
{
	public class SecurityExtensionException:Exception
	{
		public SecurityExtensionException(String message):base(message)
		{
		}
	}
}
