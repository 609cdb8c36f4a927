using System;
using System.Linq;
using DALVALIO.Component.SecurityExtension.PassportModule;

namespace Example
{
	/// <summary>
	/// Sends each word of the command line through Echo, then an asynchronous request, then logs out.
	/// The tick client takes its configuration file first.
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
#if TICK
			SingerPassportManager.LoadConfigure(args[0]);
			args = args.Skip(1).ToArray();
#endif
			EchoProxy echo = new EchoProxy();
			foreach (string word in args)
				Console.WriteLine(echo.Say(word));

			SingerPassportManager manager = SingerPassportManager.GetInstance();
			manager.NewAsnyRequest();
			Console.WriteLine(echo.Say("asynchronous"));
			manager.DisposeAsynPassport();
			manager.DisposePassport();
			Console.WriteLine("logged out");
		}
	}
}
