/*
 * Runs the quick-message window: it lists the saved messages with their keys, lets the user add,
 * edit or remove them or set the voice, and speaks a message when its keys are pressed. Load reads
 * the settings and messages, starts the key watchers and then a 50 ms poll. Closing stops the
 * poll, shuts down the watchers and saves the settings. After each change the messages are saved
 * and the list is rebuilt from Items in order. Speaking reads the chosen languages and voice
 * settings on the UI thread, then translates and synthesizes on a background thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using ZalriDor.MorphVOX.PluginInterface;
using SpeechLib;
using ResourceStrings;
using ZalriDor.MorphVOXProPlugin.TextToVoicePlugin.KeyMessage;
using ZalriDor.MorphVOXProPlugin.TextToVoicePlugin.Translation;

namespace ZalriDor.MorphVOXProPlugin.TextToVoicePlugin
{
	/// <summary>
	/// The plug-in's main window. The host creates it, sets FormatInfo and shows it; pressing the
	/// keys of a quick message speaks the message through FormatInfo.
	/// </summary>
	public class TextToVoiceForm : Form
	{
		/// <summary>
		/// ISO code and name of each language in BabelFishTranslationService's pairs.
		/// </summary>
		static readonly string[,] sm_Languages = new string[,]
		{
			{ "zh", "Chinese" }, { "nl", "Dutch" }, { "en", "English" }, { "fr", "French" },
			{ "de", "German" }, { "el", "Greek" }, { "it", "Italian" }, { "ja", "Japanese" },
			{ "ko", "Korean" }, { "pt", "Portuguese" }, { "ru", "Russian" }, { "es", "Spanish" }
		};

		/// <summary>
		/// Read only by Speak, which copies it into a local before starting its thread.
		/// </summary>
		IAppPlugStreamSoundBufferHandler m_FormatInfo;
		BabelFishTranslationService m_Translator = new BabelFishTranslationService();
		/// <summary>
		/// The item returned by the previous poll, null included; pollTimer_Tick compares against
		/// it so that a held combination is spoken once.
		/// </summary>
		KeyMessageItem m_LastSpoken;

		public TextToVoiceForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The host's sound-buffer handler; VoiceParameters reads it from its owner too.
		/// </summary>
		public IAppPlugStreamSoundBufferHandler FormatInfo
		{
			get { return m_FormatInfo; }
			set { m_FormatInfo = value; }
		}

		private void TextToVoiceForm_Load(object sender, EventArgs e)
		{
			SettingsManager.Instance.Load();
			KeyMesssageHandler.Instance.Load();
			KeyMesssageHandler.Instance.InitKeyWatchers();
			comboFrom.Items.Add(new TranslationNameHolder(string.Empty, UiStrings.NONE));
			comboTo.Items.Add(new TranslationNameHolder(string.Empty, UiStrings.NONE));
			for (int i = 0; i < sm_Languages.GetLength(0); i++)
			{
				comboFrom.Items.Add(new TranslationNameHolder(sm_Languages[i, 0], sm_Languages[i, 1]));
				comboTo.Items.Add(new TranslationNameHolder(sm_Languages[i, 0], sm_Languages[i, 1]));
			}
			// Index 0 is the "None" entry, so both boxes start with no translation. The languages
			// follow from index 1, so zh is 1, nl is 2 and en is 3.
			comboFrom.SelectedIndex = 0;
			comboTo.SelectedIndex = 0;
			RefreshMessages();
			pollTimer.Start();
		}

		private void TextToVoiceForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Stopped first so that no tick polls the watchers after they are shut down.
			pollTimer.Stop();
			KeyMesssageHandler.Instance.ShutdownKeyWatchers();
			SettingsManager.Instance.Save();
		}

		void RefreshMessages()
		{
			listMessages.Items.Clear();
			foreach (KeyMessageItem item in KeyMesssageHandler.Instance.Items)
			{
				ListViewItem row = new ListViewItem(item.Message);
				row.SubItems.Add(item.DisplayKeys());
				listMessages.Items.Add(row);
			}
		}

		void SaveMessages()
		{
			KeyMesssageHandler.Instance.Save();
			RefreshMessages();
		}

		/// <summary>
		/// The key poll is paused while a dialog is open, since each poll clears the keys that
		/// ToggleKeyDlg captures.
		/// </summary>
		DialogResult ShowDialogPaused(Form dialog)
		{
			pollTimer.Stop();
			try
			{
				return dialog.ShowDialog(this);
			}
			finally
			{
				pollTimer.Start();
			}
		}

		private void btnAdd_Click(object sender, EventArgs e)
		{
			using (QuickMessageDialog dlg = new QuickMessageDialog())
			{
				if (ShowDialogPaused(dlg) == DialogResult.OK)
				{
					KeyMesssageHandler.Instance.Items.Add(dlg.Item);
					SaveMessages();
				}
			}
		}

		private void btnEdit_Click(object sender, EventArgs e)
		{
			if (listMessages.SelectedIndices.Count == 0)
			{
				return;
			}
			// MultiSelect is off, so this is the only selected row. It is also the Items index,
			// because RefreshMessages adds the rows in Items order.
			int index = listMessages.SelectedIndices[0];
			KeyMessageItem item = KeyMesssageHandler.Instance.Items[index];
			using (QuickMessageDialog dlg = new QuickMessageDialog())
			{
				// The dialog edits a copy, so Cancel leaves the message as it was.
				dlg.Item = new KeyMessageItem(item.Message, new List<int>(item.KeyList), item.Mode);
				if (ShowDialogPaused(dlg) == DialogResult.OK)
				{
					KeyMesssageHandler.Instance.Items[index] = dlg.Item;
					SaveMessages();
				}
			}
		}

		private void btnRemove_Click(object sender, EventArgs e)
		{
			if (listMessages.SelectedIndices.Count == 0)
			{
				return;
			}
			// Row and Items indexes match because RefreshMessages builds the rows in Items order.
			KeyMesssageHandler.Instance.Items.RemoveAt(listMessages.SelectedIndices[0]);
			SaveMessages();
		}

		private void btnVoice_Click(object sender, EventArgs e)
		{
			using (VoiceParameters dlg = new VoiceParameters())
			{
				dlg.Speed = SettingsManager.Instance.VoiceSpeed;
				dlg.Volume = SettingsManager.Instance.VoiceVolume;
				if (ShowDialogPaused(dlg) == DialogResult.OK)
				{
					SettingsManager.Instance.VoiceSpeed = dlg.Speed;
					SettingsManager.Instance.VoiceVolume = dlg.Volume;
					// When no voice was chosen, the saved voice id stays as it was.
					if (dlg.SelectedTTSVoice != null)
					{
						SettingsManager.Instance.LastTTSVoice = dlg.SelectedTTSVoice.Id;
					}
					SettingsManager.Instance.Save();
				}
			}
		}

		/// <summary>
		/// Speaks a message when its keys go down; it is not repeated while they are held.
		/// </summary>
		private void pollTimer_Tick(object sender, EventArgs e)
		{
			KeyMessageItem item = KeyMesssageHandler.Instance.PollAndCheckForMessages();
			// If held keys return the same item on three ticks, the message is spoken on the first
			// tick only. After a tick that returns null, a new press speaks it again.
			if (item != null && item != m_LastSpoken)
			{
				Speak(item.Message);
			}
			m_LastSpoken = item;
		}

		/// <summary>
		/// Translates the text when both languages are chosen and the pair is supported, then
		/// speaks it with the saved voice, speed and volume and hands the sound to the host. The
		/// work runs on its own thread so that the window keeps answering.
		/// </summary>
		void Speak(string text)
		{
			TranslationMode mode = null;
			// Both boxes must be past "None". A pair the translator cannot handle falls back to
			// speaking the text as typed.
			if (comboFrom.SelectedIndex > 0 && comboTo.SelectedIndex > 0)
			{
				mode = new TranslationMode(((TranslationNameHolder)comboFrom.SelectedItem).ISOCode,
					((TranslationNameHolder)comboTo.SelectedItem).ISOCode);
				if (!m_Translator.CanTranslate(mode))
				{
					mode = null;
				}
			}
			// Copied into locals on the UI thread, so the worker reads neither the controls nor
			// the settings.
			string voiceId = SettingsManager.Instance.LastTTSVoice;
			int speed = SettingsManager.Instance.VoiceSpeed;
			int volume = SettingsManager.Instance.VoiceVolume;
			IAppPlugStreamSoundBufferHandler handler = m_FormatInfo;
			Thread speakThread = new Thread(delegate()
			{
				try
				{
					string spoken = (mode == null) ? text : m_Translator.Translate(mode, text);
					handler.PreviewStreamBuffer(VoiceParameters.SpeakToBuffer(new SpVoice(), voiceId, speed, volume,
						spoken, SpeechVoiceSpeakFlags.SVSFDefault));
				}
				catch (Exception ex)
				{
					// Network, translation and speech failures are traced and dropped; an uncaught
					// exception on this thread would end the process.
					Trace.TraceWarning("Unable to speak: " + ex.Message);
				}
			});
			// A background thread does not keep the process running after the window has closed.
			speakThread.IsBackground = true;
			speakThread.Start();
		}

		#region IDisposable implementation

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Windows Form layout

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Timer pollTimer;
		private ListView listMessages;
		private ColumnHeader colMessage;
		private ColumnHeader colKeys;
		private Button btnAdd;
		private Button btnEdit;
		private Button btnRemove;
		private Button btnVoice;
		private Label lblFrom;
		private ComboBox comboFrom;
		private Label lblTo;
		private ComboBox comboTo;

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.pollTimer = new System.Windows.Forms.Timer(this.components);
			this.listMessages = new ListView();
			this.colMessage = new ColumnHeader();
			this.colKeys = new ColumnHeader();
			this.btnAdd = new Button();
			this.btnEdit = new Button();
			this.btnRemove = new Button();
			this.btnVoice = new Button();
			this.lblFrom = new Label();
			this.comboFrom = new ComboBox();
			this.lblTo = new Label();
			this.comboTo = new ComboBox();
			this.SuspendLayout();
			// 
			// pollTimer
			// 
			this.pollTimer.Interval = 50;
			this.pollTimer.Tick += new EventHandler(this.pollTimer_Tick);
			// 
			// listMessages
			// 
			this.listMessages.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.listMessages.Columns.AddRange(new ColumnHeader[] { this.colMessage, this.colKeys });
			this.listMessages.FullRowSelect = true;
			this.listMessages.HideSelection = false;
			this.listMessages.Location = new Point(12, 12);
			this.listMessages.MultiSelect = false;
			this.listMessages.Name = "listMessages";
			this.listMessages.Size = new Size(420, 200);
			this.listMessages.TabIndex = 0;
			this.listMessages.View = View.Details;
			this.colMessage.Text = "Message";
			this.colMessage.Width = 260;
			this.colKeys.Text = "Keys";
			this.colKeys.Width = 150;
			// 
			// btnAdd
			// 
			this.btnAdd.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.btnAdd.Location = new Point(12, 220);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new Size(75, 23);
			this.btnAdd.TabIndex = 1;
			this.btnAdd.Text = "Add...";
			this.btnAdd.Click += new EventHandler(this.btnAdd_Click);
			// 
			// btnEdit
			// 
			this.btnEdit.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.btnEdit.Location = new Point(93, 220);
			this.btnEdit.Name = "btnEdit";
			this.btnEdit.Size = new Size(75, 23);
			this.btnEdit.TabIndex = 2;
			this.btnEdit.Text = "Edit...";
			this.btnEdit.Click += new EventHandler(this.btnEdit_Click);
			// 
			// btnRemove
			// 
			this.btnRemove.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.btnRemove.Location = new Point(174, 220);
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.Size = new Size(75, 23);
			this.btnRemove.TabIndex = 3;
			this.btnRemove.Text = "Remove";
			this.btnRemove.Click += new EventHandler(this.btnRemove_Click);
			// 
			// btnVoice
			// 
			this.btnVoice.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnVoice.Location = new Point(357, 220);
			this.btnVoice.Name = "btnVoice";
			this.btnVoice.Size = new Size(75, 23);
			this.btnVoice.TabIndex = 4;
			this.btnVoice.Text = "Voice...";
			this.btnVoice.Click += new EventHandler(this.btnVoice_Click);
			// 
			// lblFrom, comboFrom, lblTo, comboTo
			// 
			this.lblFrom.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.lblFrom.AutoSize = true;
			this.lblFrom.Location = new Point(12, 259);
			this.lblFrom.Name = "lblFrom";
			this.lblFrom.Text = "Translate from:";
			this.comboFrom.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.comboFrom.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboFrom.Location = new Point(100, 255);
			this.comboFrom.Name = "comboFrom";
			this.comboFrom.Size = new Size(130, 21);
			this.comboFrom.TabIndex = 5;
			this.lblTo.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.lblTo.AutoSize = true;
			this.lblTo.Location = new Point(240, 259);
			this.lblTo.Name = "lblTo";
			this.lblTo.Text = "to:";
			this.comboTo.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.comboTo.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboTo.Location = new Point(265, 255);
			this.comboTo.Name = "comboTo";
			this.comboTo.Size = new Size(130, 21);
			this.comboTo.TabIndex = 6;
			// 
			// TextToVoiceForm
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(444, 290);
			this.Controls.Add(this.listMessages);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.btnEdit);
			this.Controls.Add(this.btnRemove);
			this.Controls.Add(this.btnVoice);
			this.Controls.Add(this.lblFrom);
			this.Controls.Add(this.comboFrom);
			this.Controls.Add(this.lblTo);
			this.Controls.Add(this.comboTo);
			this.Name = "TextToVoiceForm";
			this.Text = "Text To Voice";
			this.Load += new EventHandler(this.TextToVoiceForm_Load);
			this.FormClosing += new FormClosingEventHandler(this.TextToVoiceForm_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
