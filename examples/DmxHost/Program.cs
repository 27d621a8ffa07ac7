// Example host: does the kernel's part for one DMX plug-in and no more.
// usage: DmxHost.exe <plugin.dll> [--interface N] [--out P] [--in P] [--frame v,v,...] [--wait S] ["Name=value" ...]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using DMXLIB;

namespace DmxHost
{
	/// <summary>The host's list of this machine's IPv4 addresses, loopback included.</summary>
	class MachineAddresses : IIPAddressProvider
	{
		/// <summary>
		/// Filled only by TrackAddress, which clears it before each add, so it holds at most one
		/// address.
		/// </summary>
		public readonly List<string> Used = new List<string>();

		public IEnumerable<ObjectContainer> PossibleIPAddresses
		{
			get
			{
				// Built anew on each read from every IPv4 unicast address of every interface,
				// shown as "address (interface name)" or "(Loopback)", with the bare address
				// string as the tag.
				return NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses
					.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
					.Select(a => new ObjectContainer(string.Format("{0} ({1})", a.Address, n.NetworkInterfaceType == NetworkInterfaceType.Loopback ? "Loopback" : n.Name), a.Address.ToString())));
			}
		}

		public IEnumerable<string> UsedIPAddresses { get { return Used; } }
	}

	/// <summary>Writes the plug-ins' log lines (debug left out) to the console.</summary>
	class ConsoleLog : ILog
	{
		static bool Write(string level, string message, Exception e, object[] args)
		{
			// The message is formatted only when args are given, so braces without args print as
			// they stand; an exception adds its Message after a colon, e.g. Warn("port {0}", 3)
			// prints "[warn] port 3".
			Console.WriteLine("[{0}] {1}{2}", level, args == null || args.Length == 0 ? message : string.Format(message, args), e == null ? "" : ": " + e.Message);
			return true;
		}

		/// <summary>
		/// Debug reports itself off, and its calls print nothing and return false; every other
		/// level writes and returns true.
		/// </summary>
		public bool IsDebugEnabled { get { return false; } }
		public bool IsInfoEnabled { get { return true; } }
		public bool IsWarnEnabled { get { return true; } }
		public bool IsErrorEnabled { get { return true; } }
		public bool IsFatalEnabled { get { return true; } }
		public bool Debug(string message, params object[] args) { return false; }
		public bool Debug(string message, Exception e, params object[] args) { return false; }
		public bool Info(string message, params object[] args) { return Write("info", message, null, args); }
		public bool Info(string message, Exception e, params object[] args) { return Write("info", message, e, args); }
		public bool Warn(string message, params object[] args) { return Write("warn", message, null, args); }
		public bool Warn(string message, Exception e, params object[] args) { return Write("warn", message, e, args); }
		public bool Error(string message, params object[] args) { return Write("error", message, null, args); }
		public bool Error(string message, Exception e, params object[] args) { return Write("error", message, e, args); }
		public bool Fatal(string message, params object[] args) { return Write("fatal", message, null, args); }
		public bool Fatal(string message, Exception e, params object[] args) { return Write("fatal", message, e, args); }
	}

	static class Program
	{
		/// <summary>The address an IP user is bound to counts as used: by this host's one interface.</summary>
		static void TrackAddress(IDMXInterface itf, string parameter, MachineAddresses addresses)
		{
			// Interfaces that use no IP address leave the used list as it is.
			if (!(itf is IIPAddressUser))
				return;
			var value = itf.GetParameter(parameter);
			// The value may be a wrapped container or a container; its tag, the bare address
			// string, is what gets compared.
			var tag = value is ObjectContainerWrapper ? ((ObjectContainerWrapper)value).Member.Tag : value is ObjectContainer ? ((ObjectContainer)value).Tag : null;
			// A tag matching none of this machine's addresses leaves the list unchanged.
			if (tag is string && addresses.PossibleIPAddresses.Any(a => Equals(a.Tag, tag)))
			{
				addresses.Used.Clear();
				addresses.Used.Add((string)tag);
			}
		}

		static int Main(string[] args)
		{
			// Without a plug-in path the usage is printed with exit code 2, the same as for an
			// unknown argument.
			if (args.Length == 0)
			{
				Console.WriteLine("usage: DmxHost.exe <plugin.dll> [--interface N] [--out P] [--in P] [--frame v,v,...] [--wait S] [\"Name=value\" ...]");
				return 2;
			}
			// Defaults: first offered interface, output port 0, no input port (-1), one second of
			// waiting, no frame.
			int index = 0, outPort = 0, inPort = -1;
			double wait = 1;
			byte[] frame = null;
			var parameters = new List<KeyValuePair<string, string>>();
			// Starts after the plug-in path; each option reads the following argument as its
			// value.
			for (int i = 1; i < args.Length; i++)
			{
				switch (args[i])
				{
					case "--interface": index = int.Parse(args[++i]); break;
					case "--out": outPort = int.Parse(args[++i]); break;
					case "--in": inPort = int.Parse(args[++i]); break;
					case "--wait": wait = double.Parse(args[++i], CultureInfo.InvariantCulture); break;
					// Values are decimal, or hexadecimal with a 0x prefix: "255,0x80,0" gives
					// bytes FF, 80, 00.
					case "--frame": frame = args[++i].Split(',').Select(v => v.StartsWith("0x") ? Convert.ToByte(v.Substring(2), 16) : byte.Parse(v)).ToArray(); break;
					default:
						int eq = args[i].IndexOf('=');
						// Anything else must be Name=value with a non-empty name; the value is
						// everything after the first '=', so "A=b=c" sets A to "b=c".
						if (eq <= 0)
						{
							Console.WriteLine("unknown argument: " + args[i]);
							return 2;
						}
						parameters.Add(new KeyValuePair<string, string>(args[i].Substring(0, eq), args[i].Substring(eq + 1)));
						break;
				}
			}

			var log = new ConsoleLog();
			var addresses = new MachineAddresses();
			// The kernel finds plug-ins by their factories: public, concrete, with a parameterless constructor.
			var factories = Assembly.LoadFrom(args[0]).GetTypes()
				.Where(t => typeof(IDMXInterfaceFactory).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
				.Select(t => (IDMXInterfaceFactory)Activator.CreateInstance(t)).ToList();
			// The interfaces of all factories share one running numbering, which --interface picks
			// from.
			var offered = new List<Tuple<IDMXInterfaceFactory, DMXInterfaceMetadata>>();
			foreach (var f in factories)
			{
				// Each factory gets the logger before initialize, and is initialized before its
				// Interfaces are read.
				f.Logger = log;
				f.initialize();
				foreach (var meta in f.Interfaces)
				{
					Console.WriteLine("interface {0}: {1} ({2}), ports out [{3}] in [{4}]", offered.Count, meta.InterfaceID, meta.ToDisplayString(),
						string.Join(",", meta.OutputPorts), string.Join(",", meta.InputPorts));
					offered.Add(Tuple.Create(f, meta));
				}
			}
			// An index past the list disposes all factories and exits with 1 before any interface
			// is created.
			if (index >= offered.Count)
			{
				Console.WriteLine("no interface {0} offered", index);
				factories.ForEach(f => f.Dispose());
				return 1;
			}

			var factory = offered[index].Item1;
			var chosen = offered[index].Item2;
			// A generic entry is cloned before its instance number is set, so the offered metadata
			// stays unchanged; this host always asks for instance 1.
			if (chosen.GenericInterface)
			{
				chosen = chosen.Clone(false);
				chosen.GenericInstanceNumber = 1;
			}
			var itf = factory.CreateInterface(chosen);
			if (itf == null)
			{
				Console.WriteLine("the factory created no interface");
				factories.ForEach(f => f.Dispose());
				return 1;
			}
			// From here the finally block disposes the interface and then every factory, on
			// success and on any exception.
			try
			{
				// Logger and address provider are set first so the interface has both while it
				// initializes.
				itf.Logger = log;
				var ipUser = itf as IIPAddressUser;
				if (ipUser != null)
					ipUser.AddressProvider = addresses;
				itf.initialize();
				// Before any change, each named parameter's current value is tracked, so an
				// address the interface already holds counts as used.
				foreach (var kv in parameters)
					TrackAddress(itf, kv.Key, addresses);

				var known = itf.Parameters.ToList();
				foreach (var p in known)
					Console.WriteLine("parameter \"{0}\" ({1}) = {2}", p.Name, p.ParameterType.Name, itf.GetParameter(p.Name));
				foreach (var kv in parameters)
				{
					// Names must match exactly, case included.
					var p = known.FirstOrDefault(c => c.Name == kv.Key);
					if (p == null)
						throw new ArgumentException("unknown parameter \"" + kv.Key + "\"");
					// A choice is picked by its text or by the value behind it; anything else is converted to the parameter's type.
					object value = p.EnumValues != null
						? p.EnumValues.FirstOrDefault(e => e.ToString() == kv.Value || (e is ObjectContainerWrapper && Equals(((ObjectContainerWrapper)e).Member.Tag, kv.Value)))
						: Convert.ChangeType(kv.Value, p.ParameterType, CultureInfo.InvariantCulture);
					// Null comes only from a choice list without a match; a failed conversion
					// throws from ChangeType and is caught below.
					if (value == null)
						throw new ArgumentException(string.Format("\"{0}\" is no choice of \"{1}\"", kv.Value, kv.Key));
					// SetParameter runs only when TestParameter accepts; either refusal ends with
					// exit code 1 through the catch.
					if (!itf.TestParameter(p.Name, value) || !itf.SetParameter(p.Name, value))
						throw new ArgumentException(string.Format("\"{0}\" refused \"{1}\"", kv.Key, kv.Value));
					// Tracking after the set makes a newly chosen address the one used address.
					TrackAddress(itf, p.Name, addresses);
					Console.WriteLine("set \"{0}\" = {1}", p.Name, itf.GetParameter(p.Name));
				}

				// Input events are subscribed before enabling: block changes print as hex bytes,
				// single changes as one hex value.
				itf.DMXInChanged += (s, e) => Console.WriteLine("in port {0} @{1}: {2}", e.Port, e.Address, BitConverter.ToString(e.Value));
				itf.DMXInSingleChanged += (s, e) => Console.WriteLine("in port {0} @{1}: {2:X2}", e.Port, e.Address, e.Value);
				// The output port is switched on only when there is a frame to send, the input
				// port only when --in was given.
				if (frame != null)
					itf.SetOutputState(outPort, true);
				if (inPort >= 0)
					itf.SetInputState(inPort, true);
				itf.Enabled = true;
				Console.WriteLine("enabled: {0}", itf.Enabled);
				// The frame goes to the chosen port from address 0, followed by PortComplete and
				// then InterfaceComplete.
				if (frame != null)
				{
					itf.SendDMX(outPort, 0, frame);
					itf.PortComplete(outPort);
					itf.InterfaceComplete();
					Console.WriteLine("sent port {0}: {1}", outPort, BitConverter.ToString(frame));
				}
				// Waits --wait seconds, fractions allowed (0.5 gives 500 ms), for input events,
				// then disables before disposal.
				Thread.Sleep(TimeSpan.FromSeconds(wait));
				itf.Enabled = false;
				return 0;
			}
			catch (Exception e)
			{
				// Only the exception's message is shown.
				Console.WriteLine("failed: " + e.Message);
				return 1;
			}
			finally
			{
				// The interface goes first, then every factory, including those not chosen.
				itf.Dispose();
				factories.ForEach(f => f.Dispose());
			}
		}
	}
}
