using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZalriDor.MorphVOX.PluginInterface;

// The plug-in's singletons and the one X display are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TextToVoicePlugin.Tests
{
	/// <summary>
	/// The test run's surroundings: settings and messages in a folder of its own, keys and buttons
	/// pressed on the X display with xdotool, and the translation stand-in as the HTTP proxy.
	/// </summary>
	static class Desktop
	{
		public static readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "ttv-tests-" + Guid.NewGuid().ToString("N"));

		static Desktop()
		{
			Directory.CreateDirectory(ConfigHome);
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
			Environment.SetEnvironmentVariable("HOME", ConfigHome);
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Thread server = new Thread(() => TranslationSite.TranslationSite.Serve(listener));
			server.IsBackground = true;
			server.Start();
			WebRequest.DefaultWebProxy = new WebProxy("http://" + listener.LocalEndpoint);
		}

		/// <summary>Runs the static constructor; every test class calls it first.</summary>
		public static void Init()
		{
		}

		public static void Xdo(string args)
		{
			using (Process xdotool = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false }))
			{
				xdotool.WaitForExit();
			}
		}

		/// <summary>Holds the keys down (xdotool names) while the window's timers run for ms.</summary>
		public static void Hold(string keys, int ms)
		{
			try
			{
				foreach (string key in keys.Split(' '))
				{
					Xdo("keydown " + key);
					Pump(() => false, 100);
				}
				Pump(() => false, ms);
			}
			finally
			{
				Xdo("keyup " + keys);
			}
		}

		/// <summary>Handles window messages until done says so or ms have passed.</summary>
		public static bool Pump(Func<bool> done, int ms)
		{
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				if (done())
				{
					return true;
				}
				Thread.Sleep(10);
			}
			return done();
		}

		public static T Find<T>(Control parent, string name) where T : Control
		{
			return (T)parent.Controls.Find(name, true)[0];
		}
	}

	/// <summary>The host's side: keeps each buffer the plug-in hands over.</summary>
	class RecordingHandler : IAppPlugStreamSoundBufferHandler
	{
		public readonly List<byte[]> Buffers = new List<byte[]>();

		public int Count
		{
			get { lock (Buffers) { return Buffers.Count; } }
		}

		public void PreviewStreamBuffer(byte[] buffer)
		{
			lock (Buffers)
			{
				Buffers.Add(buffer);
			}
		}

		public void StopStreamBuffer()
		{
		}

		public bool IsPlayingAsync()
		{
			return false;
		}
	}
}
