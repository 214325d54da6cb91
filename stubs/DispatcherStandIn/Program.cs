// Stand-in for the terminal's dispatcher (a host program): listens on 127.0.0.1 (port argument,
// default 49155), relays each line from one client to all other clients and prints it;
// each line typed on the console goes to all clients.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DispatcherStandIn
{
	public class Program
	{
		private static List<StreamWriter> clients = new List<StreamWriter>();

		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 49155;
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine(string.Format("Dispatcher-Stand-in auf 127.0.0.1:{0}", port));
			Thread acceptThread = new Thread(delegate()
			{
				while (true)
				{
					TcpClient tcp = listener.AcceptTcpClient();
					StreamWriter writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false));
					writer.AutoFlush = true;
					lock (clients)
						clients.Add(writer);
					Console.WriteLine("Client verbunden");
					Thread readThread = new Thread(Read);
					readThread.IsBackground = true;
					readThread.Start(new object[] { new StreamReader(tcp.GetStream(), Encoding.UTF8), writer });
				}
			});
			acceptThread.IsBackground = true;
			acceptThread.Start();
			string line;
			while ((line = Console.ReadLine()) != null)
				Relay(line, null);
		}

		private static void Read(object state)
		{
			StreamReader reader = (StreamReader)((object[])state)[0];
			StreamWriter from = (StreamWriter)((object[])state)[1];
			try
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					Console.WriteLine("< " + line);
					Relay(line, from);
				}
			}
			catch (IOException)
			{
			}
			lock (clients)
				clients.Remove(from);
			Console.WriteLine("Client getrennt");
		}

		private static void Relay(string line, StreamWriter from)
		{
			lock (clients)
			{
				foreach (StreamWriter client in clients.ToArray())
				{
					if (client == from)
						continue;
					try
					{
						client.WriteLine(line);
					}
					catch (IOException)
					{
						clients.Remove(client);
					}
				}
			}
		}
	}
}
