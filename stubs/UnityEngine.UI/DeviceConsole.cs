// Stand-in for the phone's touch screen (no Unity here; stand-in only): reads device commands, one a line, and
// applies them at the start of a frame; `screen` prints what a person would read on the display.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
	public static class DeviceConsole
	{
		const string Usage = "commands: click NAME | press NAME | release NAME | type NAME TEXT | toggle NAME on|off | "
			+ "touch X Y (pixels from bottom left) | untouch | key Escape | pause | resume | screen | quit";
		const string Ramp = "@%#*+=-:.";
		const int MaxColumns = 64;
		// the pointer that presses a Selectable is another finger than the steering touch (fingerId 0)
		const int PressPointerId = 1;

		static readonly ConcurrentQueue<string> _lines = new ConcurrentQueue<string>();

		public static void Start(TextReader input)
		{
			new Thread(() =>
			{
				string line;
				while ((line = input.ReadLine()) != null) _lines.Enqueue(line);
			}) { IsBackground = true }.Start();
			EngineLoop.frameStarted += () =>
			{
				while (_lines.TryDequeue(out var line)) Execute(line);
			};
		}

		// As Unity's event system does, an exception in the game's handler is logged and the device goes on.
		public static void Execute(string line)
		{
			try
			{
				Run(line.Trim().Split(' ', 3));
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		static void Run(string[] a)
		{
			string name = a.Length > 1 ? a[1] : null;
			switch (a[0])
			{
				// A click invokes onClick alone. Unlike a tap through Unity's event system, no
				// OnPointerDown or OnPointerUp reaches the button first, so a script that acts on
				// press or release sees nothing.
				case "click" when a.Length == 2:
					var button = Find<Button>(name);
					if (button != null && button.interactable && button.isActiveAndEnabled) button.onClick.Invoke();
					else Console.WriteLine("click: no interactable button " + name);
					break;
				case "press" when a.Length == 2:
				case "release" when a.Length == 2:
					var selectable = Find<Selectable>(name);
					// Only pointerId is set. Unlike Unity's event system, the event carries no
					// position, press time or raycast, so a handler that reads them gets defaults.
					var pointer = new PointerEventData { pointerId = PressPointerId };
					if (selectable == null) Console.WriteLine(a[0] + ": no active " + name);
					else if (a[0] == "press") selectable.OnPointerDown(pointer);
					else selectable.OnPointerUp(pointer);
					break;
				case "type" when a.Length >= 2:
					var field = Find<TMP_InputField>(name);
					if (field != null && field.interactable) field.text = a.Length > 2 ? a[2] : string.Empty;
					else Console.WriteLine("type: no interactable input field " + name);
					break;
				case "toggle" when a.Length == 3 && (a[2] == "on" || a[2] == "off"):
					var toggle = Find<Toggle>(name);
					if (toggle != null && toggle.interactable) toggle.isOn = a[2] == "on";
					else Console.WriteLine("toggle: no interactable toggle " + name);
					break;
				case "touch" when a.Length == 3 && float.TryParse(a[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
					&& float.TryParse(a[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var y):
					Input.SetTouch(new Vector2(x, y));
					break;
				case "untouch" when a.Length == 1:
					Input.EndTouch();
					break;
				case "key" when a.Length == 2 && Enum.TryParse<KeyCode>(name, true, out var key):
					Input.PressKey(key);
					break;
				case "pause" when a.Length == 1:
				case "resume" when a.Length == 1:
					Application.SetPaused(a[0] == "pause");
					break;
				case "screen" when a.Length == 1:
					Console.Write(Screen());
					break;
				case "quit" when a.Length == 1:
					Application.Quit();
					break;
				case "":
					break;
				default:
					Console.WriteLine(Usage);
					break;
			}
		}

		public static string Screen()
		{
			var s = new StringBuilder();
			foreach (var t in Object.FindObjectsOfType<TMP_Text>())
				if (t.isActiveAndEnabled && !string.IsNullOrEmpty(t.text))
					s.Append("text ").Append(t.name).Append(": ").AppendLine(t.text.Replace("\n", "\n  "));
			foreach (var f in Object.FindObjectsOfType<TMP_InputField>())
				if (f.isActiveAndEnabled)
					s.Append("input ").Append(f.name).Append(": ").AppendLine(f.text);
			foreach (var t in Object.FindObjectsOfType<Toggle>())
				if (t.isActiveAndEnabled)
					s.Append("toggle ").Append(t.name).AppendLine(t.isOn ? ": on" : ": off");
			foreach (var b in Object.FindObjectsOfType<Button>())
				if (b.isActiveAndEnabled && b.interactable)
					s.Append("button ").AppendLine(b.name);
			foreach (var r in Object.FindObjectsOfType<RawImage>())
				if (r.isActiveAndEnabled && r.texture is Texture2D tex)
				{
					s.Append("image ").Append(r.name).AppendLine(":");
					int step = (tex.width + MaxColumns - 1) / MaxColumns;
					for (int y = tex.height - 1; y >= 0; y -= step)
					{
						s.Append("  ");
						for (int x = 0; x < tex.width; x += step)
						{
							var c = tex.GetPixel(x, y);
							s.Append(Ramp[(int)Mathf.Round(Mathf.Clamp01(0.299f * c.r + 0.587f * c.g + 0.114f * c.b) * (Ramp.Length - 1))]);
						}
						s.AppendLine();
					}
				}
			return s.ToString();
		}

		static T Find<T>(string name) where T : Component
		{
			foreach (var c in Object.FindObjectsOfType<T>())
				if (c.name == name && c.gameObject.activeInHierarchy) return c;
			return null;
		}
	}
}
