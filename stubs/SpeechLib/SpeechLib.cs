// Stand-in for the speech engine's COM interop (SpeechLib). There is no COM here: the members the
// plug-in calls do their work through Debian's espeak-ng.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace SpeechLib
{
	public enum SpeechVoiceSpeakFlags
	{
		SVSFDefault = 0,
		SVSFIsXML = 8
	}

	public enum SpeechStreamSeekPositionType
	{
		SSSPTRelativeToStart = 0
	}

	public interface ISpeechObjectToken
	{
		string Id { get; }
		string GetDescription(int locale);
	}

	public interface ISpeechObjectTokens : IEnumerable
	{
		int Count { get; }
	}

	/// <summary>An espeak-ng voice: Id is the name that espeak-ng -v takes.</summary>
	public class SpObjectToken : ISpeechObjectToken
	{
		readonly string m_Id;
		readonly string m_Description;

		public SpObjectToken(string id, string description)
		{
			m_Id = id;
			m_Description = description;
		}

		public string Id
		{
			get { return m_Id; }
		}

		public string GetDescription(int locale)
		{
			return m_Description;
		}
	}

	class SpObjectTokens : List<SpObjectToken>, ISpeechObjectTokens
	{
	}

	/// <summary>Holds the 16-bit samples that SpVoice speaks into it.</summary>
	public class SpMemoryStream
	{
		internal MemoryStream Data = new MemoryStream();

		public object Seek(object position, SpeechStreamSeekPositionType origin)
		{
			return Data.Seek(Convert.ToInt64(position), SeekOrigin.Begin);
		}

		public object GetData()
		{
			return Data.ToArray();
		}
	}

	public class SpVoice
	{
		public SpObjectToken Voice { get; set; }

		/// <summary>-10 to 10, 0 being espeak-ng's 175 words per minute.</summary>
		public int Rate { get; set; }

		/// <summary>0 to 100, used as espeak-ng's amplitude.</summary>
		public int Volume { get; set; } = 100;

		public SpMemoryStream AudioOutputStream { get; set; }

		/// <summary>Lists espeak-ng --voices: Language column as Id, VoiceName as description.</summary>
		public ISpeechObjectTokens GetVoices(string requiredAttributes, string optionalAttributes)
		{
			SpObjectTokens tokens = new SpObjectTokens();
			string[] lines = Run("--voices", null).Split('\n');
			for (int i = 1; i < lines.Length; i++)
			{
				string[] columns = lines[i].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (columns.Length >= 4)
				{
					tokens.Add(new SpObjectToken(columns[1], columns[3].Replace('_', ' ')));
				}
			}
			return tokens;
		}

		/// <summary>
		/// Speaks synchronously into AudioOutputStream: 22050 Hz, 16-bit, mono samples with no
		/// header. Returns the stream number, always 1.
		/// </summary>
		public int Speak(string text, SpeechVoiceSpeakFlags flags)
		{
			int wordsPerMinute = (int)(175 * Math.Pow(2, Rate / 10.0));
			string args = string.Format("--stdout -s {0} -a {1}", wordsPerMinute, Volume);
			if (Voice != null)
			{
				args += " -v " + Voice.Id;
			}
			if ((flags & SpeechVoiceSpeakFlags.SVSFIsXML) != 0)
			{
				args += " -m";
			}
			byte[] wav = RunBytes(args, text);
			// Skip the RIFF header up to the data chunk; espeak-ng leaves its length unset.
			int start = 12;
			while (start + 8 <= wav.Length && Encoding.ASCII.GetString(wav, start, 4) != "data")
			{
				start += 8 + BitConverter.ToInt32(wav, start + 4);
			}
			start = Math.Min(start + 8, wav.Length);
			AudioOutputStream.Data.SetLength(0);
			AudioOutputStream.Data.Write(wav, start, wav.Length - start);
			return 1;
		}

		public bool WaitUntilDone(int msTimeout)
		{
			return true;
		}

		static string Run(string args, string input)
		{
			return Encoding.UTF8.GetString(RunBytes(args, input));
		}

		static byte[] RunBytes(string args, string input)
		{
			ProcessStartInfo info = new ProcessStartInfo("espeak-ng", args + (input == null ? "" : " --stdin"));
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			using (Process process = Process.Start(info))
			{
				StreamWriter stdin = new StreamWriter(process.StandardInput.BaseStream, new UTF8Encoding(false));
				stdin.Write(input ?? "");
				stdin.Close();
				MemoryStream output = new MemoryStream();
				process.StandardOutput.BaseStream.CopyTo(output);
				process.WaitForExit();
				return output.ToArray();
			}
		}
	}
}
