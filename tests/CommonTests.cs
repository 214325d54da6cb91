/*
 * Checks three parts of the common library against real files and registry keys: writing and
 * reloading the terminal-ID file, spotting changes in it and handling a damaged file; the crypt
 * methods, which must undo themselves; and what closing the network dialog saves, applies and
 * reports. xUnit builds a new test-class instance for each test. Each constructor and Dispose
 * therefore clear the XML file in AppDataPath around every test. The network tests also create the
 * registry keys under HKEY_LOCAL_MACHINE\Comm and remove them afterwards. The changed-dialog test
 * listens on port 49155 to catch the shutdown event it expects from the close handler.
 */
using System;
using System.IO;

using IXSALIA.Industrial.Timemaster.Common;
using Microsoft.Win32;
using Xunit;

namespace IXSALIA.Industrial.Timemaster.Tests
{
	public class TerminalIDTests : IDisposable
	{
		/// <summary>
		/// The expected path of the terminal-ID file; the test compares WriteToXml's return value
		/// with it.
		/// </summary>
		private string file = Path.Combine(TM6Common.AppDataPath, "tmplus6TerminalIDs.xml");

		/// <summary>
		/// The delete here and the one in Dispose run around every test; File.Delete does nothing
		/// when the file is absent.
		/// </summary>
		public TerminalIDTests()
		{
			File.Delete(file);
		}

		public void Dispose()
		{
			File.Delete(file);
		}

		[Fact]
		public void TerminalIDsRoundTripThroughTheFile()
		{
			// The constructor removed the file, so this load starts from defaults.
			DeviceTerminalIDClass ids = DeviceTerminalIDClass.LoadNewFromXml();
			// CustomerID is set in encrypted form. LicCryptString turns "4242" into "9696": the
			// keys are 3, 8, 13 and 18, giving 3-4, 8-2, 13-4 and 18-2 taken mod 10. The decrypted
			// property must give the number back.
			ids.CustomerID = CryptMethods.LicCryptString("4242");
			Assert.Equal(4242, ids.DecryptedCustomerID);
			DeviceTerminalIDItem item = ids.AddUniqueDeviceId("100234", 3);
			item.TerminalEnableString = "K7D2M5";
			// WriteToXml must return the path it wrote, and the new file must pass the consistency
			// check.
			Assert.Equal(file, ids.WriteToXml());
			Assert.True(DeviceTerminalIDClass.CheckConsistency());

			DeviceTerminalIDClass loaded = DeviceTerminalIDClass.LoadNewFromXml();
			// Assert.Equal needs value equality here, because the reloaded object is a separate
			// instance with the same content.
			Assert.Equal(ids, loaded);
			Assert.Equal(3, loaded.GetUniqueDeviceId("100234").TerminalID);
			Assert.Null(loaded.GetUniqueDeviceId("100235"));
			// The stored entry matches the item, so no change is expected. The next item differs
			// only in its enable string and must count as changed.
			Assert.False(DeviceTerminalIDClass.EntryHasChangedForTerminal(item));

			DeviceTerminalIDItem changed = new DeviceTerminalIDItem();
			changed.UniqueDeviceId = "100234";
			changed.TerminalID = 3;
			changed.TerminalEnableString = "K7D2M6";
			Assert.True(DeviceTerminalIDClass.EntryHasChangedForTerminal(changed));
			Assert.False(loaded.FreigabePruefen(item));

			// Adding the same device ID with terminal 4 must replace the entry rather than add
			// one. After that, the original item with terminal 3 must count as changed.
			loaded.AddUniqueDeviceId("100234", 4);
			Assert.Single(loaded.AssignedIds);
			Assert.True(DeviceTerminalIDClass.EntryHasChangedForTerminal(item));
		}

		[Fact]
		public void DamagedFileIsDeletedAndDefaultsAreUsed()
		{
			// A truncated XML document: the check must fail, loading must give an object without
			// AssignedIds, and the damaged file must be gone afterwards.
			File.WriteAllText(file, "<DeviceTerminalIDClass><AssignedIds>");
			Assert.False(DeviceTerminalIDClass.CheckConsistency());
			Assert.Null(DeviceTerminalIDClass.LoadNewFromXml().AssignedIds);
			Assert.False(File.Exists(file));
		}

		/// <summary>
		/// Each method must change the text, give it back on a second call, and keep digits as
		/// digits and letters as letters at each position; '-' lies outside all three ranges and
		/// passes through unchanged. Example with CryptString on "4242": the keys 7, 12, 17 and 22
		/// give 7-4, 12-2, 17-4 and 22-2 mod 10, that is "3030".
		/// </summary>
		[Theory]
		[InlineData("4242")]
		[InlineData("Ab3xZ9-q")]
		public void CryptMethodsAreTheirOwnInverse(string text)
		{
			foreach (Func<string, string> crypt in new Func<string, string>[] { CryptMethods.CryptString, CryptMethods.LicCryptString })
			{
				string crypted = crypt(text);
				Assert.NotEqual(text, crypted);
				Assert.Equal(text, crypt(crypted));
				for (int i = 0; i < text.Length; i++)
				{
					Assert.Equal(char.IsDigit(text[i]), char.IsDigit(crypted[i]));
					Assert.Equal(char.IsLetter(text[i]), char.IsLetter(crypted[i]));
				}
			}
		}
	}

	public class NetworkSettingsTests : IDisposable
	{
		private string settingsFile = Path.Combine(TM6Common.AppDataPath, "tmplus6Settings.xml");

		/// <summary>
		/// Rebuilds the adapter key with DHCP on and an empty global TCP/IP key, then removes the
		/// settings file; writing under HKEY_LOCAL_MACHINE needs administrator rights.
		/// </summary>
		public NetworkSettingsTests()
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Comm\DM9CE1\Parms\TcpIp"))
				key.SetValue("EnableDHCP", 1);
			Registry.LocalMachine.CreateSubKey(@"Comm\Tcpip\Parms").Close();
			File.Delete(settingsFile);
		}

		public void Dispose()
		{
			// Removes the whole Comm tree, including the values the code under test was made to
			// write.
			Registry.LocalMachine.DeleteSubKeyTree("Comm");
			File.Delete(settingsFile);
		}

		/// <summary>
		/// The key must exist. A missing value gives null, and the unchanged-dialog test relies on
		/// that.
		/// </summary>
		private static object RegistryValue(string keyName, string valueName)
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
				return key.GetValue(valueName);
		}

		[Fact]
		public void ChangedDialogIsSavedAppliedAndShutsDown()
		{
			// before is taken while DHCP is still on, so the later registry write is the
			// difference the close handler must detect.
			NetworkSettingsHolder before = NetworkSettings.Load();
			Assert.True(before.EnableDHCP);
			NetworkSettings.ShowNetworkSettingsDialog();
			// the user switches DHCP off in the dialog
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Comm\DM9CE1\Parms\TcpIp", true))
				key.SetValue("EnableDHCP", 0);

			bool changed = false;
			// The shutdown request goes to port 49155, so the listener must be up before the
			// handler runs. Next accepts that connection and expects only EventKennung, because
			// ToByteArray leaves out every property still at its default.
			using (LoopbackDispatcher supervisor = new LoopbackDispatcher(49155))
			{
				NetworkSettings.HandleNetworkDialogClosed(before, delegate(object o) { changed = true; });
				Assert.Equal("EventKennung=1002", supervisor.Next());
			}
			Assert.True(changed);
			// DWORD values come back boxed as int, so 0 compares equal. The setting is expected in
			// both keys, together with an IP address and the saved settings file.
			Assert.Equal(0, RegistryValue(@"Comm\DM9CE1\Parms\TcpIp", "EnableDHCP"));
			Assert.Equal(0, RegistryValue(@"Comm\Tcpip\Parms", "EnableDHCP"));
			Assert.NotNull(RegistryValue(@"Comm\DM9CE1\Parms\TcpIp", "IpAddress"));
			Assert.False(TM6Common.LoadNewFromXml().DHCPEnabled);
			Assert.True(File.Exists(settingsFile));
		}

		[Fact]
		public void UnchangedDialogSavesNothing()
		{
			// With no registry change and no listener, nothing may be reported, written to the
			// registry or saved to the file.
			bool changed = false;
			NetworkSettings.HandleNetworkDialogClosed(NetworkSettings.Load(), delegate(object o) { changed = true; });
			Assert.False(changed);
			Assert.Null(RegistryValue(@"Comm\DM9CE1\Parms\TcpIp", "IpAddress"));
			Assert.False(File.Exists(settingsFile));
		}
	}
}
