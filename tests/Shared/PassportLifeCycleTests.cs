using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using DALVALIO.Component.SecurityExtension.PassportModule;

// The passport managers and the type cache of SecurityExtensionConfigure are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DALVALIO.Component.SecurityExtension.Tests
{
	/// <summary>
	/// The passport service as the configuration's AccessService: it reads each request and answers
	/// the way PassportAccessService does, with no web context.
	/// </summary>
	public class FakeAccess : IPassportAccess
	{
		public static List<PassportInfo> Requests = new List<PassportInfo>();
		public static bool Refuse;

		public string Login(string passport)
		{
			if (Refuse)
				throw new InvalidPassportException("error username or password.");
			return Answer(passport, true);
		}

		public void Logout(string passport)
		{
			Answer(passport, false);
		}

		public string DisposeAsynPassport(string passport)
		{
			return Answer(passport, true);
		}

		static string Answer(string passport, bool reply)
		{
			DefaultPassporter passporter = new DefaultPassporter();
			passporter.SetParams(true, 2, Convert.FromBase64String("kaKzxNXm94g="));
			PassportInfoPacker packer = new PassportInfoPacker();
			PassportInfo info = packer.UnpackForAccess(passporter, passport);
			Requests.Add(info);
			if (!reply)
				return null;
			return packer.PackForAccess(passporter, 2, 1, info.RequestType, new Passport(info.PassportID), "", "", info.TransactionID);
		}
	}

	public class PassportLifeCycleTests
	{
		[Fact]
		public void LogsInMakesAnAsynchronousRequestAndLogsOut()
		{
#if TICK
			TickConfigure.Load();
#endif
			FakeAccess.Requests.Clear();
			SingerPassportManager manager = SingerPassportManager.GetInstance();
			Passport passport = manager.GetPassport();
			manager.NewAsnyRequest();
			Assert.NotEqual(Guid.Empty, passport.AsynID);
			manager.DisposeAsynPassport();
			Assert.Equal(Guid.Empty, passport.AsynID);
			manager.DisposePassport();

			Assert.Equal(new[] {1, 5, 15}, FakeAccess.Requests.Select(info => info.RequestType));
			Assert.Equal("demo", FakeAccess.Requests[0].Username);
			Assert.Equal("secret", FakeAccess.Requests[0].Password);
			Assert.All(FakeAccess.Requests, info => Assert.Equal(passport.PassportID, info.PassportID));
		}

		[Fact]
		public void LogsInAgainAfterARefusedLogin()
		{
#if TICK
			TickConfigure.Load();
#endif
			FakeAccess.Requests.Clear();
			FakeAccess.Refuse = true;
			try
			{
				Assert.Throws<InvalidPassportException>(() => SingerPassportManager.GetInstance());
			}
			finally
			{
				FakeAccess.Refuse = false;
			}
			SingerPassportManager.GetInstance().DisposePassport();
			Assert.Equal(new[] {1, 15}, FakeAccess.Requests.Select(info => info.RequestType));
		}
	}
}
