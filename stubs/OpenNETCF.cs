// Stand-in for the OpenNETCF Smart Device Framework: the BackgroundWorker of
// OpenNETCF.ComponentModel, and the adapters of OpenNETCF.Net.NetworkInformation,
// which hand on to System.Net.NetworkInformation (no driver to rebind here).
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace OpenNETCF.ComponentModel
{
	public delegate void DoWorkEventHandler(object sender, DoWorkEventArgs e);

	public class DoWorkEventArgs : EventArgs
	{
	}

	public class BackgroundWorker
	{
		public event DoWorkEventHandler DoWork;

		/// <summary>
		/// Starts a new thread on every call, with no busy check and no completion event;
		/// OpenNETCF's BackgroundWorker, like the desktop one, throws when busy and reports
		/// completion through RunWorkerCompleted.
		/// </summary>
		public void RunWorkerAsync()
		{
			Thread thread = new Thread(delegate() { DoWork(this, new DoWorkEventArgs()); });
			thread.IsBackground = true;
			thread.Start();
		}
	}
}

namespace OpenNETCF.Net.NetworkInformation
{
	public class GatewayIPAddressInformationCollection : List<System.Net.NetworkInformation.GatewayIPAddressInformation>
	{
	}

	public class IPInterfaceProperties
	{
		private GatewayIPAddressInformationCollection gatewayAddresses = new GatewayIPAddressInformationCollection();

		public GatewayIPAddressInformationCollection GatewayAddresses
		{
			get { return gatewayAddresses; }
		}
	}

	public class NetworkInterface
	{
		private System.Net.NetworkInformation.NetworkInterface adapter;
		private System.Net.NetworkInformation.UnicastIPAddressInformation ipv4 = null;

		private NetworkInterface(System.Net.NetworkInformation.NetworkInterface aadapter)
		{
			adapter = aadapter;
			foreach (System.Net.NetworkInformation.UnicastIPAddressInformation address in adapter.GetIPProperties().UnicastAddresses)
			{
				if (address.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
				{
					ipv4 = address;
					break;
				}
			}
		}

		public static NetworkInterface[] GetAllNetworkInterfaces()
		{
			System.Net.NetworkInformation.NetworkInterface[] adapters = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
			NetworkInterface[] result = new NetworkInterface[adapters.Length];
			for (int i = 0; i < adapters.Length; i++)
				result[i] = new NetworkInterface(adapters[i]);
			return result;
		}

		public string Name
		{
			get { return adapter.Name; }
		}

		public IPAddress CurrentIpAddress
		{
			get { return ipv4 != null ? ipv4.Address : IPAddress.Any; }
		}

		public IPAddress CurrentSubnetMask
		{
			get { return ipv4 != null && ipv4.IPv4Mask != null ? ipv4.IPv4Mask : IPAddress.Any; }
		}

		public IPInterfaceProperties GetIPProperties()
		{
			IPInterfaceProperties result = new IPInterfaceProperties();
			foreach (System.Net.NetworkInformation.GatewayIPAddressInformation gateway in adapter.GetIPProperties().GatewayAddresses)
			{
				if (gateway.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
					result.GatewayAddresses.Add(gateway);
			}
			return result;
		}

		/// <summary>
		/// Empty here; OpenNETCF's Unbind and Bind unbind and rebind the adapter's driver so that
		/// changed settings take effect.
		/// </summary>
		public void Unbind()
		{
		}

		public void Bind()
		{
		}
	}
}
