// Stand-in for the translation site, whose address is gone and which no network here reaches.
// The plug-in reaches it as its HTTP proxy. A POST of the form fields urltext and lp is answered
// with a page holding name="q">TEXT</textarea>: lp=en_es goes through Debian's apertium, and the
// other pairs, which no served package translates, come back as sent.
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;

namespace TranslationSite
{
	public static class TranslationSite
	{
		/// <summary>Usage: TranslationSite.exe [PORT], 8085 by default.</summary>
		static void Main(string[] args)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 8085);
			listener.Start();
			Console.WriteLine("translation stand-in on {0}", listener.LocalEndpoint);
			Serve(listener);
		}

		/// <summary>Answers one connection after another until the listener is stopped.</summary>
		public static void Serve(TcpListener listener)
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = listener.AcceptTcpClient();
				}
				catch (SocketException)
				{
					return;
				}
				using (client)
				{
					try
					{
						Answer(client.GetStream());
					}
					catch (IOException)
					{
					}
				}
			}
		}

		static void Answer(NetworkStream stream)
		{
			int length = 0;
			string line;
			while ((line = ReadLine(stream)).Length > 0)
			{
				string[] header = line.Split(new char[] { ':' }, 2);
				if (header.Length == 2 && header[0].Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
				{
					length = int.Parse(header[1].Trim());
				}
				if (line.StartsWith("Expect:", StringComparison.OrdinalIgnoreCase))
				{
					Send(stream, "HTTP/1.1 100 Continue\r\n\r\n");
				}
			}
			byte[] body = new byte[length];
			for (int read = 0; read < length; )
			{
				read += stream.Read(body, read, length - read);
			}
			NameValueCollection form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
			string text = form["urltext"] ?? "";
			string translated = form["lp"] == "en_es" ? Apertium("eng-spa", text) : text;
			Console.WriteLine("{0}: {1} -> {2}", form["lp"], text, translated);
			string page = "<html><body><textarea name=\"q\">" + HttpUtility.HtmlEncode(translated) + "</textarea></body></html>";
			byte[] content = Encoding.UTF8.GetBytes(page);
			Send(stream, string.Format("HTTP/1.1 200 OK\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: {0}\r\nConnection: close\r\n\r\n", content.Length));
			stream.Write(content, 0, content.Length);
		}

		static string Apertium(string pair, string text)
		{
			ProcessStartInfo info = new ProcessStartInfo("apertium", "-u " + pair);
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			info.StandardOutputEncoding = Encoding.UTF8;
			using (Process process = Process.Start(info))
			{
				StreamWriter stdin = new StreamWriter(process.StandardInput.BaseStream, new UTF8Encoding(false));
				stdin.Write(text);
				stdin.Close();
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output.Trim();
			}
		}

		static string ReadLine(NetworkStream stream)
		{
			StringBuilder line = new StringBuilder();
			int b;
			while ((b = stream.ReadByte()) >= 0 && b != '\n')
			{
				if (b != '\r')
				{
					line.Append((char)b);
				}
			}
			return line.ToString();
		}

		static void Send(NetworkStream stream, string text)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}
	}
}
