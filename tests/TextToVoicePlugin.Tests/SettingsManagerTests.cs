/*
 * Tests persistence of the SettingsManager singleton to SBTTVPlugin.xml. SettingsFile saves first
 * so the file exists, then searches the test run's config folder recursively for it, because the
 * subfolder is the manager's choice.
 */
using System.Drawing;
using System.IO;
using Xunit;
using ZalriDor.MorphVOXProPlugin.TextToVoicePlugin;

namespace TextToVoicePlugin.Tests
{
	public class SettingsManagerTests
	{
		static readonly SettingsManager Settings = SettingsManager.Instance;

		public SettingsManagerTests()
		{
			Desktop.Init();
		}

		static string SettingsFile()
		{
			Settings.Save();
			return Directory.GetFiles(Desktop.ConfigHome, "SBTTVPlugin.xml", SearchOption.AllDirectories)[0];
		}

		[Fact]
		public void EveryKindOfValueSurvivesSaveAndLoad()
		{
			// One value of each stored kind: a string, a negative int, a fractional double, a bool
			// and a colour with alpha.
			Settings.LastTTSVoice = "en-us";
			Settings.VoiceSpeed = -4;
			Settings.OutputFontSize = 13.25;
			Settings.KeyboardFeedback = true;
			Settings.OutputColor = Color.FromArgb(10, 20, 30, 40);
			Settings.Save();

			Settings.LastTTSVoice = "de";
			Settings.VoiceSpeed = 7;
			Settings.OutputFontSize = 9.0;
			Settings.KeyboardFeedback = false;
			Settings.OutputColor = Color.White;
			Settings.Load();

			Assert.Equal("en-us", Settings.LastTTSVoice);
			Assert.Equal(-4, Settings.VoiceSpeed);
			Assert.Equal(13.25, Settings.OutputFontSize);
			Assert.True(Settings.KeyboardFeedback);
			// Compares ToArgb because Color equality also weighs how a colour was made, not only
			// its components.
			Assert.Equal(Color.FromArgb(10, 20, 30, 40).ToArgb(), Settings.OutputColor.ToArgb());
		}

		[Fact]
		public void DefaultIsStoredOnFirstReadAndColourAsFourInts()
		{
			// An empty preference list makes every read fall back to its default. Reading
			// VoiceVolume and InputColor is expected to write their defaults into the file, while
			// the unread VoiceSpeed stays absent.
			File.WriteAllText(SettingsFile(), "<Config><Prefs><ArrayOfPrefsItem /></Prefs></Config>");
			Settings.Load();

			Assert.Equal(100, Settings.VoiceVolume);
			Assert.Equal(Color.Black.ToArgb(), Settings.InputColor.ToArgb());
			string saved = File.ReadAllText(SettingsFile());

			Assert.Contains("<Key>VoiceVolume</Key>", saved);
			Assert.Contains("<Key>InputColor_a</Key>", saved);
			Assert.Contains("<Key>InputColor_b</Key>", saved);
			Assert.DoesNotContain("<Key>InputColor</Key>", saved);
			Assert.DoesNotContain("VoiceSpeed", saved);
		}

		[Fact]
		public void BrokenFileIsDeletedAndClearRemovesOnlyTheFile()
		{
			Settings.VoiceSpeed = 3;
			string file = SettingsFile();
			// Truncated XML: Load is expected to delete the file and leave the in-memory values as
			// they were.
			File.WriteAllText(file, "<Config><Prefs>");
			Settings.Load();
			Assert.False(File.Exists(file));
			Assert.Equal(3, Settings.VoiceSpeed);

			file = SettingsFile();
			Settings.Clear();
			Assert.False(File.Exists(file));
			Assert.Equal(3, Settings.VoiceSpeed);
		}
	}
}
