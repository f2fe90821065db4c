// Stand-in for Unity's UnityEngine.Ping and PlayerPrefs (no Unity here): a real ICMP echo in the background;
// preferences kept in a file (UNITY_PLAYERPREFS, else ~/.config/arena/playerprefs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class Ping
	{
		volatile bool _done;
		volatile int _time = -1;

		public Ping(string address)
		{
			ip = address;
			Task.Run(async () =>
			{
				try
				{
					using var p = new System.Net.NetworkInformation.Ping();
					var reply = await p.SendPingAsync(address, 2000);
					if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
						_time = (int)reply.RoundtripTime;
				}
				catch (Exception) { }
				_done = true;
			});
		}

		public string ip { get; }
		public bool isDone => _done;
		public int time => _time;
	}

	public static class PlayerPrefs
	{
		internal static Dictionary<string, string> _values;

		static string Path => Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS") is string p && p != ""
			? p
			: System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "arena", "playerprefs");

		static Dictionary<string, string> Values
		{
			get
			{
				if (_values != null)
					return _values;
				_values = new Dictionary<string, string>();
				if (File.Exists(Path))
					foreach (var line in File.ReadAllLines(Path))
					{
						int tab = line.IndexOf('\t');
						if (tab > 0)
							_values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
					}
				return _values;
			}
		}

		public static bool HasKey(string key) => Values.ContainsKey(key);

		public static void SetInt(string key, int value) => Values[key] = value.ToString(CultureInfo.InvariantCulture);
		public static void SetString(string key, string value) => Values[key] = value;

		/// <summary>
		/// Values keep no type in this stub. A value set with SetString that parses as an integer
		/// comes back from GetInt, and GetString returns an int's text. Unity keeps the types apart
		/// and gives the default value instead.
		/// </summary>
		public static int GetInt(string key, int defaultValue = 0) =>
			Values.TryGetValue(key, out var v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v : defaultValue;

		public static void Save()
		{
			if (_values == null)
				return;
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path)));
			var lines = new List<string>();
			foreach (var kv in _values)
				lines.Add(Uri.EscapeDataString(kv.Key) + "\t" + Uri.EscapeDataString(kv.Value));
			File.WriteAllLines(Path, lines);
		}
	}
}
