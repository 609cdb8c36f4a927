/*
 * Raised by the packer when incoming data is too short or lacks its header.
 */
using System;

namespace DALVALIO.Component.SecurityExtension
{
	/// <summary>
	/// 安全扩展异常
	/// </summary>
	public class SecurityExtensionException : Exception
	{
		public SecurityExtensionException(string message) : base(message)
		{
		}
	}
}
