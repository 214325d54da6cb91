// Stand-in for IXSALIA.Industrial.Timemaster.Dispatcher, the client library of the terminal's
// dispatcher. An event travels as one line of UTF-8 text: Name=Value pairs joined by '&',
// values escaped with Uri.EscapeDataString, values equal to their type's default left out.
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

namespace IXSALIA.Industrial.Timemaster.Dispatcher
{
	public static class TMGeneralCodes
	{
		public const int EventWDOG = 1001;
		public const int EventShutdown = 1002;
	}

	public static class MediaSensor
	{
		public const int EVENT_SENSOR = 4110;
	}

	public static class EventClasses
	{
		public const int EVENT_LEAVE_STATE = 4320;
		public const int EVENT_PERMISSION_REQUEST = 4410;
		public const int EVENT_GUI_CLASS_CHANGE = 5100;
		public const int EVENT_GUI_CLASS_CHANGE_OK = 5110;
		public const int EVENT_GUI_BOOKING = 5200;
		public const int EVENT_GUI_ORDER_TERMINAL_OFFLINE = 5210;
		public const int EVENT_GUI_BOSS = 5220;
		public const int EVENT_GUI_WEBSERVICE_QUERY = 5230;
		public const int EVENT_GUI_TESTPAGE = 5240;
		public const int EVENT_GUI_ADMIN_PIN = 5250;
		public const int EVENT_GUI_TERMINAL_BOOKING = 5260;
		public const int EVENT_GUI_ONLINE = 5270;
		public const int EVENT_GUI_TIMEMASTER_CD_PLAYER = 5280;
		public const int EVENT_GUI_SETTINGS = 5290;
	}

	public static class ClientType
	{
		public const int DispatcherClientType = 1;
	}

	public enum ErrorCodes
	{
		ERROR_NOT_CONNECTED = 1,
		ERROR_MOP_NO_APPLICATION_TO_SWITCH_TO
	}

	public enum MediaType
	{
		EMPLOYEE_NUMBER,
		CardReader1,
		FingerScanner1,
		MagStripe1,
		Transponder1,
		StaffOffice
	}

	public static class Actuator
	{
		public enum Output
		{
			Okay = 1,
			Fail,
			AK41_4C
		}
	}

	public class TerminalAddress
	{
		private int address;

		public TerminalAddress(int aaddress)
		{
			address = aaddress;
		}

		public int Address
		{
			get { return address; }
		}
	}

	public class ConfigClass
	{
		private string host;
		private int port;
		private TerminalAddress terminalAddress;

		/// <summary>
		/// hostAndPort: "host:port"
		/// </summary>
		public ConfigClass(string hostAndPort)
		{
			int pos = hostAndPort.LastIndexOf(':');
			host = hostAndPort.Substring(0, pos);
			port = int.Parse(hostAndPort.Substring(pos + 1));
			terminalAddress = new TerminalAddress(0);
		}

		public ConfigClass(string ahost, int aport, string clientName, int clientPort, int retryCount, TerminalAddress aterminalAddress, int timeout)
		{
			host = ahost;
			port = aport;
			terminalAddress = aterminalAddress;
		}

		public string Host
		{
			get { return host; }
		}

		public int Port
		{
			get { return port; }
		}

		public TerminalAddress TerminalAddress
		{
			get { return terminalAddress; }
		}
	}

	public class DispatcherEventData
	{
		private const string TimeStampFormat = "yyyy-MM-ddTHH:mm:ss";

		public enum GuiMode
		{
			ATTENDANCE_MACHINE = 1,
			PAY_TIME_MACHINE,
			MASTER_DATA_TERMINAL,
			ATTENDANCE_BOARD,
			OFFLINE,
			BOSS,
			WEBSERVICEQUERY,
			TESTPAGE,
			ADMIN,
			ADMIN_LOGIN,
			SYSTEM,
			SYSTEM_LOGIN,
			ONLINE,
			TIMEMASTER_CD_PLAYER,
			SETTINGS,
			BOOKING_MODE_NORMAL = ATTENDANCE_MACHINE
		}

		public enum AccessPermission
		{
			Okay = 1,
			DENIAL,
			FatalError,
			ALLOWED = Okay,
			UNKNOWN_JOB_OR_STAFF = FatalError
		}

		public enum BookingTypeValues
		{
			BSE_NONE
		}

		public static class MOPState
		{
			public const int CLASS_CHANGE_OK = 1;
		}

		public DispatcherEventData(int kennung)
		{
			EventKennung = kennung;
		}

		public int EventKennung { get; set; }
		public int BookingType { get; set; }
		public int TerminalID { get; set; }
		public int MediaID { get; set; }
		public MediaType MediaType { get; set; }
		public GuiMode Mode { get; set; }
		public DateTime TimeStamp { get; set; }
		public string Text { get; set; }
		public int StaffID { get; set; }
		public AccessPermission Permission { get; set; }
		public int PageID { get; set; }
		public TimeSpan Duration { get; set; }
		public int StateID { get; set; }
		public Actuator.Output ActuatorOutput { get; set; }
		public int RebookedDepartment { get; set; }

		public byte[] ToByteArray()
		{
			StringBuilder line = new StringBuilder();
			foreach (PropertyInfo property in GetType().GetProperties())
			{
				object value = property.GetValue(this, null);
				object defaultValue = property.PropertyType.IsValueType ? Activator.CreateInstance(property.PropertyType) : null;
				if (value == null || value.Equals(defaultValue))
					continue;
				string text;
				if (value is DateTime)
					text = ((DateTime)value).ToString(TimeStampFormat, CultureInfo.InvariantCulture);
				else
					text = Convert.ToString(value, CultureInfo.InvariantCulture);
				if (line.Length > 0)
					line.Append('&');
				line.Append(property.Name).Append('=').Append(Uri.EscapeDataString(text));
			}
			return Encoding.UTF8.GetBytes(line.ToString());
		}

		public static DispatcherEventData FromByteArray(byte[] data)
		{
			DispatcherEventData result = new DispatcherEventData(0);
			foreach (string pair in Encoding.UTF8.GetString(data).Trim().Split('&'))
			{
				int pos = pair.IndexOf('=');
				PropertyInfo property = pos > 0 ? typeof(DispatcherEventData).GetProperty(pair.Substring(0, pos)) : null;
				if (property == null)
					throw new FormatException(string.Format("Ungültiges Feld: {0}", pair));
				string text = Uri.UnescapeDataString(pair.Substring(pos + 1));
				Type type = property.PropertyType;
				object value;
				if (type.IsEnum)
					value = Enum.Parse(type, text);
				else if (type == typeof(DateTime))
					value = DateTime.ParseExact(text, TimeStampFormat, CultureInfo.InvariantCulture);
				else if (type == typeof(TimeSpan))
					value = TimeSpan.Parse(text, CultureInfo.InvariantCulture);
				else
					value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
				property.SetValue(result, value, null);
			}
			return result;
		}
	}

	public class DispatcherClient : IDisposable
	{
		private ConfigClass config;
		private TcpClient tcp;
		private NetworkStream stream;
		private int eventCounter = 0;

		/// <summary>
		/// Each line received from the dispatcher, as the event's bytes.
		/// </summary>
		public event Action<byte[]> DataReceived;

		public DispatcherClient(ConfigClass aconfig)
		{
			config = aconfig;
			tcp = new TcpClient(config.Host, config.Port);
			stream = tcp.GetStream();
			Thread reader = new Thread(Read);
			reader.IsBackground = true;
			reader.Start(new StreamReader(stream, Encoding.UTF8));
		}

		public TerminalAddress ClientTMAddress
		{
			get { return config.TerminalAddress; }
		}

		private void Read(object reader)
		{
			try
			{
				string line;
				while ((line = ((StreamReader)reader).ReadLine()) != null)
				{
					Action<byte[]> handler = DataReceived;
					if (line.Length > 0 && handler != null)
						handler(Encoding.UTF8.GetBytes(line));
				}
			}
			catch (IOException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
		}

		public bool SendEvent(int clientType, byte[] data, int kennung, out int eventID, out bool handlerAssigned, out int errorCode)
		{
			lock (this)
			{
				eventID = ++eventCounter;
				handlerAssigned = false;
				errorCode = (int)ErrorCodes.ERROR_NOT_CONNECTED;
				if (tcp == null)
					return false;
				try
				{
					byte[] line = new byte[data.Length + 1];
					data.CopyTo(line, 0);
					line[data.Length] = (byte)'\n';
					stream.Write(line, 0, line.Length);
				}
				catch (IOException)
				{
					return false;
				}
				handlerAssigned = true;
				errorCode = 0;
				return true;
			}
		}

		public void Dispose()
		{
			lock (this)
			{
				if (tcp != null)
				{
					tcp.Close();
					tcp = null;
				}
			}
		}
	}

	public static class Common
	{
		/// <summary>
		/// Stands in for asking the terminal's supervisor to end the terminal programs:
		/// sends EventShutdown through the dispatcher at localhost:49155.
		/// </summary>
		public static void SendSupervisorShutdown()
		{
			using (DispatcherClient client = new DispatcherClient(new ConfigClass("localhost:49155")))
			{
				DispatcherEventData shutdown = new DispatcherEventData(TMGeneralCodes.EventShutdown);
				int eventID, errorCode;
				bool handlerAssigned;
				client.SendEvent(ClientType.DispatcherClientType, shutdown.ToByteArray(), shutdown.EventKennung, out eventID, out handlerAssigned, out errorCode);
			}
		}
	}
}
