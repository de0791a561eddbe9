// Stand-in for the host program: it does the host's part only. It creates the plug-in's main
// window, hands it a sound-buffer handler that writes each buffer as a WAV file, and shows it.
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ZalriDor.MorphVOX.PluginInterface;
using ZalriDor.MorphVOXProPlugin.TextToVoicePlugin;

namespace Host
{
	/// <summary>Writes each buffer (44100 Hz, 16-bit, mono) to speech-N.wav in a folder.</summary>
	class WavFileHandler : IAppPlugStreamSoundBufferHandler
	{
		readonly string m_Folder;
		int m_Count;

		public WavFileHandler(string folder)
		{
			m_Folder = folder;
		}

		public void PreviewStreamBuffer(byte[] buffer)
		{
			string path = Path.Combine(m_Folder, string.Format("speech-{0}.wav", Interlocked.Increment(ref m_Count)));
			using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
			{
				writer.Write(new char[] { 'R', 'I', 'F', 'F' });
				writer.Write(36 + buffer.Length);
				writer.Write(new char[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
				writer.Write(16);
				writer.Write((short)1);
				writer.Write((short)1);
				writer.Write(44100);
				writer.Write(44100 * 2);
				writer.Write((short)2);
				writer.Write((short)16);
				writer.Write(new char[] { 'd', 'a', 't', 'a' });
				writer.Write(buffer.Length);
				writer.Write(buffer);
			}
			Console.WriteLine("wrote {0} ({1} bytes of sound)", path, buffer.Length);
		}

		public void StopStreamBuffer()
		{
		}

		public bool IsPlayingAsync()
		{
			return false;
		}
	}

	static class Program
	{
		/// <summary>Usage: Host.exe FOLDER, the folder that receives the WAV files.</summary>
		[STAThread]
		static void Main(string[] args)
		{
			string folder = args.Length > 0 ? args[0] : ".";
			Directory.CreateDirectory(folder);
			TextToVoiceForm form = new TextToVoiceForm();
			form.FormatInfo = new WavFileHandler(folder);
			Application.Run(form);
		}
	}
}
