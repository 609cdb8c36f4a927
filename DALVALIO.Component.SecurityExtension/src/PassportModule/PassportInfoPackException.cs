using System;

namespace DALVALIO.Component.SecurityExtension.PassportModule
{
	/// <remarks> 
	/// This class is passport information packager exception. when the
	/// packager occur exception, it will throw this exception. 
	/// </remarks>
	public class PassportInfoPackException : Exception
	{
		/// <summary>
		/// construct function.
		/// </summary>
		/// <param name="ex">original exception</param>
		public PassportInfoPackException (Exception ex):
			base ("pack or unpack passport has a exception",ex)
		{
		}
	}
}
