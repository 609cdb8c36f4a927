/*
 * Drives the shared account manager through add, validate, modify, delete and list. It then saves
 * to a temporary file, clears, and loads the file back to check that only the remaining account
 * returns, with its changed password.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using DALVALIO.Component.SecurityExtension.Cryptography;
using DALVALIO.Component.SecurityExtension.Util;

namespace DALVALIO.Component.SecurityExtension.Tests
{
	public class AccountManagerTests
	{
		[Fact]
		public void KeepsAccountsAndRoundTripsThemThroughTheEncryptedFile()
		{
			AccountManager manager = AccountManager.GetInstance();
			// Clear gives a known empty start, whatever an earlier use of the same instance left
			// behind.
			manager.Clear();
			manager.AddAccount("demo", "secret");
			manager.AddAccount("guest", "guest");
			Assert.Throws<ArgumentException>(() => manager.AddAccount("demo", "other"));
			Assert.True(manager.ValidateAccount("demo", "secret"));
			Assert.False(manager.ValidateAccount("demo", "wrong"));
			Assert.False(manager.ValidateAccount("nobody", "secret"));

			manager.ModifyAccount("demo", "changed");
			Assert.True(manager.ValidateAccount("demo", "changed"));
			Assert.Throws<ArgumentException>(() => manager.ModifyAccount("nobody", "x"));
			manager.DeleteAccount("guest");
			Assert.Equal(new[] {"demo"}, manager.GetAccountList().Cast<string>());

			string file = Path.GetTempFileName();
			manager.Save(file);
			DES zeroKey = new DES();
			zeroKey.SetKey(new byte[8]);
			Assert.DoesNotContain("demo", Encoding.Unicode.GetString(zeroKey.Decrypt(File.ReadAllBytes(file))));
			manager.Clear();
			Assert.Equal(0, manager.Count);
			manager.Load(file);
			File.Delete(file);
			// A Count of 1 after Load shows that only the saved account came back.
			Assert.Equal(1, manager.Count);
			Assert.True(manager.ValidateAccount("demo", "changed"));
		}
	}
}
