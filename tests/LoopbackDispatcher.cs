/*
 * Plays the dispatcher for one client. The constructor only starts listening; the first Next or
 * Send blocks until it accepts a single connection, and all later calls reuse it.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace IXSALIA.Industrial.Timemaster.Tests
{
	/// <summary>
	/// The dispatcher's side of one connection on 127.0.0.1: reads the lines a program sends, sends lines to it.
	/// </summary>
	public class LoopbackDispatcher : IDisposable
	{
		private TcpListener listener;
		private TcpClient tcp;
		private StreamReader reader;
		private StreamWriter writer;

		public LoopbackDispatcher(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
		}

		public int Port
		{
			get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
		}

		private void Accept()
		{
			if (tcp == null)
			{
				tcp = listener.AcceptTcpClient();
				// A line that never arrives makes ReadLine throw an IOException after ten seconds
				// instead of hanging the test.
				tcp.ReceiveTimeout = 10000;
				reader = new StreamReader(tcp.GetStream(), Encoding.UTF8);
				writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false));
				writer.AutoFlush = true;
			}
		}

		public string Next()
		{
			Accept();
			return reader.ReadLine();
		}

		public void Send(string line)
		{
			Accept();
			// Ends the line with a bare "\n" rather than WriteLine's platform newline.
			writer.Write(line + "\n");
		}

		public void Dispose()
		{
			if (tcp != null)
				tcp.Close();
			listener.Stop();
		}
	}
}
