/*
 * Reads and writes the TCP/IP settings of the named network adapter: DHCP comes from the registry,
 * and address, mask and gateway come from the live interface. A static constructor loads them into
 * Settings on first use. The caller opens the control panel network dialog, and after it closes
 * HandleNetworkDialogClosed reloads the values. When they differ it writes them to the registry,
 * rebinds the adapter, copies them into the TM6Common XML settings and asks the supervisor to shut
 * down.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using IXSALIA.Industrial.Timemaster.Dispatcher;
using Microsoft.Win32;
using OpenNETCF.Net.NetworkInformation;

namespace IXSALIA.Industrial.Timemaster.Common
{
	/// <summary>
	/// Zeigt den Netzwerk-Dialog (connpnl.cpl) an. DHCP an/aus ist möglich. Bei DHCP aus sind IP, SubNetMask und DefaultGateway modifizierbar
	/// </summary>
	/// <remarks>Es reicht nicht, die IP in der Registry zu ändern, es muss in den Netzwerkeigenschaften der Netzwerkkarte die entsprechenden Werte (Unbind und Bind).. Sonst funktioniert die Socketverbindug nicht mehr</remarks>
	public static class NetworkSettings
	{
		/// <summary>
		/// Used both as the registry subkey under Comm and to pick the interface by name.
		/// </summary>
		public const string NetworkAdapterName = "DM9CE1";

		public static NetworkSettingsHolder Settings { get; set; }
		static NetworkSettings()
		{
			Settings = Load();
		}
		public static NetworkSettingsHolder Load()
		{
			NetworkSettingsHolder result = new NetworkSettingsHolder();
			using (RegistryKey tcpIpKey = Registry.LocalMachine.OpenSubKey("Comm").OpenSubKey(NetworkAdapterName).OpenSubKey("Parms").OpenSubKey("TcpIp", true))
			{
				// A missing value reads as 0, meaning DHCP off; only exactly 1 turns it on.
				int dhcpEnabled = (int)tcpIpKey.GetValue("EnableDHCP", 0);
				if (dhcpEnabled == 1)
					result.EnableDHCP = true;
				else
					result.EnableDHCP = false;
			}
			foreach (var networkInterface in OpenNETCF.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
			{
				if (networkInterface.Name.Equals(NetworkAdapterName))
				{
					result.IPAddress = networkInterface.CurrentIpAddress.ToString();
					result.SubNetMask = networkInterface.CurrentSubnetMask.ToString();
					GatewayIPAddressInformationCollection gwAddresses = networkInterface.GetIPProperties().GatewayAddresses;
					// Only the first gateway is kept. DefaultGateway stays null when there is
					// none, and all three address fields stay null when no interface matches.
					if (gwAddresses.Count > 0)
					{
						result.DefaultGateway = gwAddresses[0].Address.ToString();
					}
					break;
				}
			}
			return result;
		}
		[DllImport("coredll.dll", EntryPoint = "keybd_event", SetLastError = true)]
		private static extern void keybd_event(byte bVk, byte bScan, int dwFlags, int dwExtraInfo);
		[DllImport("coredll.dll", EntryPoint = "SipShowIM", SetLastError = true)]
		extern static int SipShowIM(int dwFlag);

		public static void ShowKeyboard()
		{
			SipShowIM(1);
		}
		public static void HideKeyboard()
		{
			SipShowIM(0);
		}
		public static void ShowNetworkSettingsDialog()
		{
			using (Process netConnController = Process.Start("ctlpnl.exe", "connpnl.cpl"))
			{
				// Auto-Return drücken
				Thread.Sleep(1000);
				// Flag 2 is KEYEVENTF_KEYUP, so each key gets a press and a release: 39 is the
				// right arrow and 13 is Enter.
				keybd_event(39, 0, 0, 0);
				keybd_event(39, 0, 2, 0);
				keybd_event(13, 0, 0, 0);
				keybd_event(13, 0, 2, 0);
				// Waits before showing the soft keyboard so that the dialog has time to come up
				// first.
				Thread.Sleep(500);
				ShowKeyboard();
			}
		}
		/// <summary>
		/// Both branches end with null: a changed or unchanged comparison returns null, and a null
		/// input is returned as it is.
		/// </summary>
		public static NetworkSettingsHolder HandleNetworkDialogClosed(NetworkSettingsHolder valuesBeforeDialog,
			Action<object> actionWhenSettingsWereChanged)
		{
			HideKeyboard();
			if (valuesBeforeDialog != null)
			{
				NetworkSettingsHolder valuesAfterDialog = NetworkSettings.Load();
				if (valuesBeforeDialog.EnableDHCP != valuesAfterDialog.EnableDHCP
					|| valuesBeforeDialog.IPAddress != valuesAfterDialog.IPAddress
					|| valuesBeforeDialog.SubNetMask != valuesAfterDialog.SubNetMask
					|| valuesBeforeDialog.DefaultGateway != valuesAfterDialog.DefaultGateway)
				{
					// The callback runs before anything is saved or the adapter is rebound.
					if (actionWhenSettingsWereChanged != null)
						actionWhenSettingsWereChanged(null);
					NetworkSettings.Settings = valuesAfterDialog;
					NetworkSettings.SaveAndApply(true);
					// Reloads the common settings so the network values are set on a fresh copy,
					// and then checks that copy after writing it.
					TM6Common.LoadNewFromXml();
					TM6Common.ValuesFromXml.DHCPEnabled = valuesAfterDialog.EnableDHCP;
					TM6Common.ValuesFromXml.IP = valuesAfterDialog.IPAddress;
					TM6Common.ValuesFromXml.SubnetMask = valuesAfterDialog.SubNetMask;
					TM6Common.ValuesFromXml.GatewayIP = valuesAfterDialog.DefaultGateway;
					TM6Common.ValuesFromXml.WriteToXml();
					if (TM6Common.ValuesFromXml.DHCPEnabled != valuesAfterDialog.EnableDHCP
						|| TM6Common.ValuesFromXml.IP != valuesAfterDialog.IPAddress
						|| TM6Common.ValuesFromXml.SubnetMask != valuesAfterDialog.SubNetMask
						|| TM6Common.ValuesFromXml.GatewayIP != valuesAfterDialog.DefaultGateway)
					{
						throw new InvalidOperationException("Settings not applied");
					}
					// Runs only after the values have been checked, so a mismatch throws before
					// the shutdown request.
					Dispatcher.Common.SendSupervisorShutdown();
				}
				return null;
			}
			else
			{
				return valuesBeforeDialog;
			}
		}

		/// <summary>
		/// Null or empty address values are written as empty strings. The DHCP flag goes to both
		/// the adapter key and the global Tcpip Parms key.
		/// </summary>
		public static void SaveAndApply(bool applyToNetworkAdapter)
		{
			using (RegistryKey tcpIpKey = Registry.LocalMachine.OpenSubKey("Comm").OpenSubKey(NetworkAdapterName).OpenSubKey("Parms").OpenSubKey("TcpIp", true))
			{
				tcpIpKey.SetValue("EnableDHCP", Settings.EnableDHCP ? 1 : 0);
				tcpIpKey.SetValue("DefaultGateway", String.IsNullOrEmpty(Settings.DefaultGateway) ? string.Empty : Settings.DefaultGateway);
				tcpIpKey.SetValue("IpAddress", String.IsNullOrEmpty(Settings.IPAddress) ? string.Empty : Settings.IPAddress);
				tcpIpKey.SetValue("Subnetmask", String.IsNullOrEmpty(Settings.SubNetMask) ? string.Empty : Settings.SubNetMask);
				tcpIpKey.Flush();
			}
			using (RegistryKey tcpIpKey = Registry.LocalMachine.OpenSubKey("Comm").OpenSubKey("Tcpip").OpenSubKey("Parms", true))
			{
				tcpIpKey.SetValue("EnableDHCP", Settings.EnableDHCP ? 1 : 0);
				tcpIpKey.Flush();
			}
			if (applyToNetworkAdapter)
			{
				foreach (var networkInterface in OpenNETCF.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
				{
					if (networkInterface.Name.Equals(NetworkAdapterName))
					{
						// Unbind and Bind are tried up to three times; the third failure is
						// rethrown and earlier ones go to the next attempt.
						int tryCount = 3, tryIndex;
						for (tryIndex = 1; tryIndex <= tryCount; tryIndex++)
						{
							try
							{
								networkInterface.Unbind();
								networkInterface.Bind();
							}
							catch (Exception)
							{
								if (tryIndex == tryCount)
									throw;
									continue;
							}
							break;
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Hält die aktuellen Werte der Netzwerkeinstellungen. DHCP ist auswählbar.
	/// </summary>
	public sealed class NetworkSettingsHolder
	{
		public bool EnableDHCP { get; set; }
		public string IPAddress { get; set; }
		public string SubNetMask { get; set; }
		public string DefaultGateway { get; set; }
	}
}
