/*
 * Drives TextToVoiceForm as the host would. Messages saved through KeyMesssageHandler appear in
 * its list, and keys held with xdotool make it speak. The sound buffers go to a RecordingHandler
 * set as FormatInfo, and translation goes over HTTP to the local server that Desktop.Init installs
 * as the default proxy. InWindow shows the form, pumps messages for 200 ms so its timers are
 * running, runs the test, and closes and disposes the form even when an assert fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ResourceStrings;
using SpeechLib;
using Xunit;
using ZalriDor.MorphVOXProPlugin.TextToVoicePlugin;
using ZalriDor.MorphVOXProPlugin.TextToVoicePlugin.KeyMessage;
using ZalriDor.MorphVOXProPlugin.TextToVoicePlugin.Translation;
using Key = SharpDX.DirectInput.Key;

namespace TextToVoicePlugin.Tests
{
	public class TextToVoiceFormTests
	{
		public TextToVoiceFormTests()
		{
			Desktop.Init();
		}

		static void SaveMessage(string message, params Key[] keys)
		{
			// Replaces every saved message with exactly one, so the window loads only that one at
			// start.
			KeyMesssageHandler.Instance.Items.Clear();
			KeyMesssageHandler.Instance.Items.Add(new KeyMessageItem(message, keys.Select(k => (int)k).ToList(), DeviceMode.Keyboard));
			KeyMesssageHandler.Instance.Save();
		}

		/// <summary>Starts the window as the host does, runs the test in it and closes it.</summary>
		static void InWindow(RecordingHandler host, Action<TextToVoiceForm> test)
		{
			TextToVoiceForm form = new TextToVoiceForm();
			form.FormatInfo = host;
			form.Show();
			try
			{
				Desktop.Pump(() => false, 200);
				test(form);
			}
			finally
			{
				form.Close();
				form.Dispose();
			}
		}

		[Fact]
		public void WindowStartsFromTheHostListsSavedMessagesAndSavesOnClose()
		{
			SaveMessage("Good game", Key.LeftControl, Key.G);
			// Deletes any settings file first, so finding exactly one after the window closes
			// shows that closing saved the settings; FirstOrDefault allows for no file yet.
			string settings = Directory.GetFiles(Desktop.ConfigHome, "SBTTVPlugin.xml", SearchOption.AllDirectories).FirstOrDefault();
			if (settings != null)
			{
				File.Delete(settings);
			}
			InWindow(new RecordingHandler(), form =>
			{
				ListView list = Desktop.Find<ListView>(form, "listMessages");
				Assert.Single(list.Items);
				Assert.Equal("Good game", list.Items[0].Text);
				Assert.Equal("LeftControl + G", list.Items[0].SubItems[1].Text);
			});
			Assert.Single(Directory.GetFiles(Desktop.ConfigHome, "SBTTVPlugin.xml", SearchOption.AllDirectories));
		}

		[Fact]
		public void BoundKeysInAnotherOrderSpeakTheMessageOnce()
		{
			SaveMessage("Hello", Key.LeftControl, Key.A);
			RecordingHandler host = new RecordingHandler();
			InWindow(host, form =>
			{
				// Presses A before Ctrl, the reverse of the binding order, and holds for 800 ms
				// across many polls.
				Desktop.Hold("a ctrl", 800);
				Assert.True(Desktop.Pump(() => host.Count > 0, 5000));
				// After the first buffer, waits another 300 ms; one buffer in total shows the long
				// hold spoke the message only once.
				Desktop.Pump(() => false, 300);
				Assert.Equal(1, host.Count);
				Assert.NotEmpty(host.Buffers[0]);
			});
		}

		[Fact]
		public void MessageIsTranslatedBeforeItIsSpoken()
		{
			SaveMessage("The house is big.", Key.LeftControl, Key.T);
			RecordingHandler host = new RecordingHandler();
			InWindow(host, form =>
			{
				ComboBox from = Desktop.Find<ComboBox>(form, "comboFrom");
				ComboBox to = Desktop.Find<ComboBox>(form, "comboTo");
				Assert.Equal(UiStrings.NONE, from.Items[0].ToString());
				// Items are found by ISOCode rather than by position or display text.
				from.SelectedItem = from.Items.Cast<TranslationNameHolder>().Single(l => l.ISOCode == "en");
				to.SelectedItem = to.Items.Cast<TranslationNameHolder>().Single(l => l.ISOCode == "es");
				Desktop.Hold("ctrl t", 300);
				// Ten seconds allows for the HTTP round trip and the external translation process
				// before speech.
				Assert.True(Desktop.Pump(() => host.Count > 0, 10000));
			});
			SettingsManager settings = SettingsManager.Instance;
			// Synthesises the expected Spanish with the same voice settings through the same
			// SpeakToBuffer call, so byte equality shows it was the translated text that was
			// spoken.
			byte[] spanish = VoiceParameters.SpeakToBuffer(new SpVoice(), settings.LastTTSVoice, settings.VoiceSpeed, settings.VoiceVolume,
				"La casa es grande.", SpeechVoiceSpeakFlags.SVSFDefault);
			Assert.Equal(spanish, host.Buffers[0]);
		}

		[Fact]
		public void VoicePreviewReachesTheHostDoubledAndOkKeepsTheChoices()
		{
			RecordingHandler host = new RecordingHandler();
			InWindow(host, form =>
			{
				// Works the modal dialog from inside its own message loop.
				VoiceParameters dialog = null;
				// Counts 100 ms ticks. After 150 ticks, about 15 seconds, the driver clicks Cancel
				// so a missing buffer cannot hang the modal loop.
				int ticks = 0;
				Timer driver = new Timer();
				driver.Interval = 100;
				driver.Tick += delegate
				{
					ticks++;
					dialog = dialog ?? Application.OpenForms.OfType<VoiceParameters>().FirstOrDefault();
					if (dialog == null)
					{
						return;
					}
					if (ticks > 150)
					{
						driver.Stop();
						Desktop.Find<Button>(dialog, "btnCancel").PerformClick();
					}
					else if (host.Count > 0)
					{
						driver.Stop();
						Desktop.Find<Button>(dialog, "btnOK").PerformClick();
					}
					else if (dialog.Speed != 2)
					{
						dialog.Speed = 2;
						dialog.Volume = 60;
						ComboBox voices = Desktop.Find<ComboBox>(dialog, "comboVoices");
						voices.SelectedItem = voices.Items.Cast<TTSVoiceHolder>().First(v => v.TTSVoice.Id == "en-us");
						Desktop.Find<Button>(dialog, "btnTest").PerformClick();
					}
				};
				driver.Start();
				// Returns only after the driver has closed the dialog, because the click runs the
				// dialog's modal loop.
				Desktop.Find<Button>(form, "btnVoice").PerformClick();
				driver.Dispose();
			});

			// Rebuilds the preview the dialog should speak: the same voice, rate and volume, with
			// PREVIEW_TEXT filled in with speed and volume, spoken as XML into memory.
			SpVoice voice = new SpVoice();
			voice.Voice = new SpObjectToken("en-us", "");
			voice.Rate = 2;
			voice.Volume = 60;
			voice.AudioOutputStream = new SpMemoryStream();
			voice.Speak(string.Format(UiStrings.PREVIEW_TEXT, 2, 60), SpeechVoiceSpeakFlags.SVSFIsXML);
			byte[] samples = (byte[])voice.AudioOutputStream.GetData();
			List<byte> doubled = new List<byte>();
			// Each 2-byte sample is written twice: [s0,s1,s2,s3] becomes
			// [s0,s1,s0,s1,s2,s3,s2,s3]. A trailing odd byte fails i + 1 < Length and is dropped.
			for (int i = 0; i + 1 < samples.Length; i += 2)
			{
				doubled.AddRange(new[] { samples[i], samples[i + 1], samples[i], samples[i + 1] });
			}
			Assert.Equal(doubled.ToArray(), host.Buffers[0]);

			// Reloads from disk so the asserts check what OK saved, not only what is held in
			// memory.
			SettingsManager.Instance.Load();
			Assert.Equal(2, SettingsManager.Instance.VoiceSpeed);
			Assert.Equal(60, SettingsManager.Instance.VoiceVolume);
			Assert.Equal("en-us", SettingsManager.Instance.LastTTSVoice);

			// Owned by another window than the main one, the dialog has no handler to stop.
			using (Form other = new Form())
			using (VoiceParameters alone = new VoiceParameters())
			{
				other.Show();
				alone.Show(other);
				// The test button must not throw without a handler; the pump lets any queued work
				// run before closing.
				Desktop.Find<Button>(alone, "btnTest").PerformClick();
				Desktop.Pump(() => false, 300);
				alone.Close();
			}
		}

		[Fact]
		public void QuickMessageOkIsEnabledOnlyWithText()
		{
			using (QuickMessageDialog dlg = new QuickMessageDialog())
			{
				dlg.Show();
				Button ok = Desktop.Find<Button>(dlg, "btnOK");
				TextBox text = Desktop.Find<TextBox>(dlg, "txtMessage");
				// OK follows the text: it is disabled while the box is empty and enabled once it
				// has text.
				Assert.False(ok.Enabled);
				text.Text = "Hi there";
				Assert.True(ok.Enabled);
				text.Text = "";
				Assert.False(ok.Enabled);
				text.Text = "Hi there";
				ok.PerformClick();
				Assert.Equal("Hi there", dlg.Item.Message);
			}
			using (QuickMessageDialog dlg = new QuickMessageDialog())
			{
				// A preset item with a message enables OK as soon as the dialog is shown.
				dlg.Item = new KeyMessageItem("kept", new List<int>(), DeviceMode.None);
				dlg.Show();
				Assert.True(Desktop.Find<Button>(dlg, "btnOK").Enabled);
			}
		}
	}
}
