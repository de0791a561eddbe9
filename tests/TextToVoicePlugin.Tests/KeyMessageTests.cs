/*
 * Tests the shared KeyMesssageHandler singleton: saving and loading messages to its file,
 * filtering key codes read from that file, and capturing keys and buttons pressed on the X display
 * through xdotool by polling. The constructor calls Desktop.Init, so files go to the test run's
 * own config folder. Items and Keys live in the singleton and carry over between tests and test
 * classes. Tests therefore clear Items before building their own list, and bracket polling with
 * InitKeyWatchers and ShutdownKeyWatchers in try/finally.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using SharpDX.DirectInput;
using Xunit;
using ZalriDor.MorphVOXProPlugin.TextToVoicePlugin.KeyMessage;

namespace TextToVoicePlugin.Tests
{
	public class KeyMessageTests
	{
		/// <summary>
		/// The same Instance is also used by TextToVoiceFormTests, so anything left in Items or
		/// Keys here is seen there.
		/// </summary>
		static readonly KeyMesssageHandler Handler = KeyMesssageHandler.Instance;

		public KeyMessageTests()
		{
			Desktop.Init();
		}

		/// <summary>
		/// Turns DirectInput Key values into the int codes KeyMessageItem stores, in the order
		/// given, so expected lists compare by value with KeyList.
		/// </summary>
		static List<int> Keys(params Key[] keys)
		{
			return new List<int>(System.Array.ConvertAll(keys, k => (int)k));
		}

		[Fact]
		public void DisplayKeysPerMode()
		{
			Assert.Equal("LeftControl + A", new KeyMessageItem("", Keys(Key.LeftControl, Key.A), DeviceMode.Keyboard).DisplayKeys());
			// The stored button index is zero-based and shown plus one: index 2 becomes "Mouse
			// Button 3", and pedal index 0 becomes "Pedal Button 1".
			Assert.Equal("Mouse Button 3", new KeyMessageItem("", new List<int> { 2 }, DeviceMode.Mouse).DisplayKeys());
			Assert.Equal("Joystick Button 5", new KeyMessageItem("", new List<int> { 4 }, DeviceMode.Joystick).DisplayKeys());
			Assert.Equal("Pedal Button 1", new KeyMessageItem("", new List<int> { 0 }, DeviceMode.Pedal).DisplayKeys());
			Assert.Equal("", new KeyMessageItem("", new List<int>(), DeviceMode.None).DisplayKeys());
		}

		[Fact]
		public void MessagesOfEachModeSurviveSaveAndLoad()
		{
			Handler.Items.Clear();
			// The text holds <, > and & to prove XML escaping on save, and the keys are given
			// non-modifier first so the kept order can be checked.
			Handler.Items.Add(new KeyMessageItem("Hello <there> & you", Keys(Key.A, Key.LeftControl), DeviceMode.Keyboard));
			Handler.Items.Add(new KeyMessageItem("mouse", new List<int> { 3 }, DeviceMode.Mouse));
			Handler.Items.Add(new KeyMessageItem("stick", new List<int> { 9 }, DeviceMode.Joystick));
			Handler.Items.Add(new KeyMessageItem("pedal", new List<int> { 1 }, DeviceMode.Pedal));
			Handler.Items.Add(new KeyMessageItem("unbound", new List<int>(), DeviceMode.None));
			Handler.Save();
			// Clearing before Load means the five items asserted below can only have come from the
			// file.
			Handler.Items.Clear();
			Handler.Load();

			Assert.Equal(5, Handler.Items.Count);
			Assert.Equal("Hello <there> & you", Handler.Items[0].Message);
			Assert.Equal(Keys(Key.A, Key.LeftControl), Handler.Items[0].KeyList);
			Assert.Equal(DeviceMode.Keyboard, Handler.Items[0].Mode);
			Assert.Equal(new[] { 3 }, Handler.Items[1].Keys);
			Assert.Equal(DeviceMode.Mouse, Handler.Items[1].Mode);
			Assert.Equal(DeviceMode.Joystick, Handler.Items[2].Mode);
			Assert.Equal(DeviceMode.Pedal, Handler.Items[3].Mode);
			Assert.Empty(Handler.Items[4].KeyList);
			Assert.Equal(DeviceMode.None, Handler.Items[4].Mode);
		}

		[Fact]
		public void BadAndNegativeKeysInTheFileAreDropped()
		{
			// Writes Messsages.xml straight into the handler's directory. "x1" is not a number and
			// -3 is negative, so both are expected to be dropped, while 30 and 0 are kept in file
			// order; zero counts as a valid code.
			File.WriteAllText(Path.Combine(Handler.GetDirectory(true), "Messsages.xml"),
				"<KeyMessages><Message><MessageText>hi</MessageText><KeyList><Key>x1</Key><Key>-3</Key><Key>30</Key><Key>0</Key></KeyList>" +
				"<Mode>Keyboard</Mode></Message></KeyMessages>");
			Handler.Load();

			Assert.Equal(new[] { 30, 0 }, Handler.Items[0].Keys);
		}

		[Fact]
		public void KeyboardCaptureRules()
		{
			Handler.InitKeyWatchers();
			try
			{
				// Navigation keys are dropped; a modifier is added.
				Desktop.Xdo("keydown ctrl Tab");
				KeyMessageItem polled = Handler.PollKeywatchers(true);
				Desktop.Xdo("keyup ctrl Tab");
				// Tab is gone and only the control key remains.
				Assert.Equal(Keys(Key.LeftControl), polled.KeyList);
				Assert.Equal(DeviceMode.Keyboard, polled.Mode);

				// A new key takes the place of the previous one; the modifiers stay.
				Desktop.Xdo("keydown ctrl a");
				// This first poll records Ctrl+A. After A goes up and B and Shift go down, the
				// next poll gives [B, LeftControl, LeftShift]: B takes A's place at the front and
				// the modifiers follow.
				Handler.PollKeywatchers(true);
				Desktop.Xdo("keyup a");
				Desktop.Xdo("keydown b");
				Desktop.Xdo("keydown shift");
				polled = Handler.PollKeywatchers(true);
				Desktop.Xdo("keyup ctrl b shift");
				Assert.Equal(Keys(Key.B, Key.LeftControl, Key.LeftShift), polled.KeyList);

				// Sticky keeps the last combination once the keys are up; otherwise it is cleared.
				Assert.Null(Handler.PollKeywatchers(true));
				// With sticky true the poll returns null once all keys are up, yet Handler.Keys
				// still holds the last combination; the poll with false then empties it.
				Assert.Equal(Keys(Key.B, Key.LeftControl, Key.LeftShift), Handler.Keys);
				Assert.Null(Handler.PollKeywatchers(false));
				Assert.Empty(Handler.Keys);
			}
			finally
			{
				Handler.ShutdownKeyWatchers();
			}
		}

		[Fact]
		public void MouseCaptureRules()
		{
			Handler.InitKeyWatchers();
			try
			{
				// Captures X first, so that the later asserts can show left and right clicks leave
				// keyboard keys alone while the middle button replaces them.
				Desktop.Xdo("mousemove 1000 700 keydown x");
				Handler.PollKeywatchers(true);
				Desktop.Xdo("keyup x");

				// Left and right buttons are ordinary clicks and are not taken.
				Desktop.Xdo("mousedown 1");
				Assert.Null(Handler.PollKeywatchers(true));
				Desktop.Xdo("mouseup 1 mousedown 3");
				Assert.Null(Handler.PollKeywatchers(true));
				Desktop.Xdo("mouseup 3");
				Assert.Equal(Keys(Key.X), Handler.Keys);

				// The middle button is; the change of device clears the keyboard keys.
				Desktop.Xdo("mousedown 2");
				// X button 2 is the middle button; its label matches the one DisplayKeysPerMode
				// expects for stored index 2.
				KeyMessageItem polled = Handler.PollKeywatchers(true);
				Desktop.Xdo("mouseup 2");
				Assert.Equal(DeviceMode.Mouse, polled.Mode);
				Assert.Equal("Mouse Button 3", polled.DisplayKeys());
			}
			finally
			{
				Handler.ShutdownKeyWatchers();
			}
		}

		[Fact]
		public void ToggleKeyDlgKeepsACopyOnOkAndNothingOnCancel()
		{
			Handler.InitKeyWatchers();
			try
			{
				using (ToggleKeyDlg dlg = new ToggleKeyDlg())
				{
					dlg.Show();
					// Hold pumps window messages while the keys are down, so the dialog's own
					// timers do the polling that fills the preview label, non-modifier key first.
					Desktop.Hold("ctrl c", 300);
					Assert.Equal("C + LeftControl", Desktop.Find<Label>(dlg, "lblKeyInputPreview").Text);
					Desktop.Find<Button>(dlg, "btnOK").PerformClick();

					Assert.Equal(Keys(Key.C, Key.LeftControl), dlg.TheItem.KeyList);
					// OK must store a copy of the handler's key list, not the list itself, so
					// later polls cannot change the saved item.
					Assert.NotSame(Handler.Keys, dlg.TheItem.KeyList);
					Assert.Equal(DeviceMode.Keyboard, dlg.TheItem.Mode);
				}
				KeyMessageItem item = new KeyMessageItem("kept", Keys(Key.F1), DeviceMode.Keyboard);
				using (ToggleKeyDlg dlg = new ToggleKeyDlg())
				{
					// The dialog starts from an existing item. Cancel must leave that same object
					// in TheItem with its F1 binding untouched, even though V was previewed.
					dlg.TheItem = item;
					dlg.Show();
					Desktop.Hold("v", 300);
					Assert.Equal("V", Desktop.Find<Label>(dlg, "lblKeyInputPreview").Text);
					Desktop.Find<Button>(dlg, "btnCancel").PerformClick();

					Assert.Same(item, dlg.TheItem);
					Assert.Equal(Keys(Key.F1), item.KeyList);
				}
			}
			finally
			{
				Handler.ShutdownKeyWatchers();
			}
		}
	}
}
