/*
 * Provides a dialog for choosing a SAPI voice, a speed and a volume, with a preview that repeats a
 * spoken sample through the owning form's stream buffer handler. On load, the form takes that
 * handler from a TextToVoiceForm owner, fills the voice list and syncs the track bars with the
 * number boxes. The Preview button starts a background thread that turns text into audio with
 * SpeakToBuffer and waits for playback to end, repeating until stopped. Stopping is done by a
 * shared flag, a stop request to the handler and a thread interrupt. When the thread ends,
 * PreviewFinished sends StopTalking back to the UI thread.
 */
using System;
using System.Windows.Forms;
using ZalriDor.MorphVOX.PluginInterface;
using SpeechLib;
using System.Threading;
using ResourceStrings;

namespace ZalriDor.MorphVOXProPlugin.TextToVoicePlugin
{
	/// <summary>
	/// Wraps a voice token so that the combo box shows the voice's description.
	/// </summary>
	public class TTSVoiceHolder
	{
		SpObjectToken m_TTSVoice;

		public TTSVoiceHolder(SpObjectToken ttsVoice)
		{
			m_TTSVoice = ttsVoice;
		}

		public SpObjectToken TTSVoice
		{
			get { return m_TTSVoice; }
		}

		public override string ToString()
		{
			return m_TTSVoice.GetDescription(49);
		}

	}

	public class VoiceParameters : Form
	{
		SpObjectToken m_SelectedTTSVoice;
		string m_Text;
		IAppPlugStreamSoundBufferHandler m_StreamBufferHandler;
		internal delegate void PreviewFinishedHandler(object sender);
		internal event PreviewFinishedHandler PreviewFinished;
		Thread m_PreviewThread;
		/// <summary>
		/// Written by the UI thread and polled by the preview thread between repetitions and during
		/// each playback wait.
		/// </summary>
		bool m_StopPreview = false;
		byte[] m_PreviewBuffer;
		/// <summary>
		/// Set while a number box pushes its value to its track bar, so the nested change coming
		/// back from the bar does not push again.
		/// </summary>
		bool m_UpdatingValues = false;
		/// <summary>
		/// The preview thread reads these copies and m_Text, not the controls themselves;
		/// SetPreviewText refreshes all three.
		/// </summary>
		int m_Speed;
		int m_Volume;

		public VoiceParameters()
		{
			m_Text = string.Empty;
			InitializeComponent();
			if (!DesignMode)
			{
				PreviewFinished += new PreviewFinishedHandler(HideInProcessControl);
			}
		}

		internal void OnPreviewFinished(object sender)
		{
			if (PreviewFinished != null)
			{
				PreviewFinished(sender);
			}
		}

		public int Speed
		{
			get { return (int)numSpeedEdit.Value; }
			set { numSpeedEdit.Value = value; }
		}

		public int Volume
		{
			get { return (int)numVolumeEdit.Value; }
			set { numVolumeEdit.Value = value; }
		}

		/// <summary>
		/// The voice picked in the list, null while the list is empty.
		/// </summary>
		public SpObjectToken SelectedTTSVoice
		{
			get { return m_SelectedTTSVoice; }
		}


		private void VoiceParameters_Load(object sender, EventArgs e)
		{
			if (DesignMode)
			{
				return;
			}

			Form ownerForm = Owner;
			if (ownerForm is TextToVoiceForm)
			{
				TextToVoiceForm parent = ownerForm as TextToVoiceForm;
				// With any other owner, the handler stays null, so a preview thread ends at once
				// and only raises PreviewFinished.
				m_StreamBufferHandler = parent.FormatInfo;
			}
			// Voices are loaded first, then the bars and the preview fields are synced, so every
			// value is ready before a preview can start.
			LoadVoices();
			SetSpeedInternal();
			SetVolumeInternal();
		}

		void LoadVoices()
		{
			comboVoices.Items.Clear();
			try
			{
				SpVoice voice = new SpVoice();

				ISpeechObjectTokens voices = voice.GetVoices(string.Empty, string.Empty);
				foreach (ISpeechObjectToken voiceToken in voices)
				{
					TTSVoiceHolder voxHolder = new TTSVoiceHolder(voiceToken as SpObjectToken);
					comboVoices.Items.Add(voxHolder);
					// If several tokens match the saved Id, the last match is selected; selecting
					// a voice runs comboVoices_SelectedIndexChanged, which sets
					// m_SelectedTTSVoice.
					if (voxHolder.TTSVoice.Id == SettingsManager.Instance.LastTTSVoice)
					{
						comboVoices.SelectedIndex = comboVoices.Items.Count - 1;
					}
				}
				if (comboVoices.SelectedIndex < 0)
				{
					// When no voices exist, this throws, and the catch leaves the list empty with
					// no voice selected.
					comboVoices.SelectedIndex = 0;
				}
			}
			catch
			{
			}
		}

		void SetSpeedInternal()
		{
			barSpeed.Value = (int)numSpeedEdit.Value;
			SetPreviewText();
		}

		void SetVolumeInternal()
		{
			barVolume.Value = (int)numVolumeEdit.Value;
			SetPreviewText();
		}


		private void HideInProcessControl(object data)
		{
			if (InvokeRequired)
			{
				PreviewFinishedHandler hic = new PreviewFinishedHandler(HideInProcessControl);
				// PreviewFinished is raised on the preview thread, so the call is posted to the UI
				// thread before the button text changes.
				BeginInvoke(hic, new Object[] { data });
				return;
			}
			StopTalking();
		}


		private void btnTest_Click(object sender, EventArgs e)
		{
			if (m_PreviewThread != null)
			{
				StopTalking();
				return;
			}
			StartTalking();
		}

		void StartTalking()
		{
			if (m_PreviewThread != null)
			{
				StopTalking();
				return;
			}

			// The flag is cleared before the thread starts, because a leftover true value would
			// end the new loop at once.
			m_StopPreview = false;
			btnTest.Text = UiStrings.STOP;
			m_PreviewThread = new Thread(new ThreadStart(ThreadPreviewProc));
			m_PreviewThread.Priority = ThreadPriority.BelowNormal;
			m_PreviewThread.Start();
		}

		public void StopTalking()
		{
			// The flag is set first and playback is stopped next, so the wait loop exits.
			// Interrupt then wakes the thread from Sleep, and Join waits at most 250 ms. The
			// reference is cleared even if the thread has not ended yet, so the next click starts
			// a new thread.
			m_StopPreview = true;
			if (m_StreamBufferHandler != null)
			{
				m_StreamBufferHandler.StopStreamBuffer();
			}
			if (m_PreviewThread != null)
			{
				m_PreviewThread.Interrupt();
				m_PreviewThread.Join(250);
				m_PreviewThread = null;
			}
			btnTest.Text = UiStrings.PREVIEW;
		}

		void ThreadPreviewProc()
		{
			try
			{
				if (m_StreamBufferHandler != null && m_SelectedTTSVoice != null)
				{
					SpVoice voice = new SpVoice();

					while (!m_StopPreview)
					{
						// The audio is rebuilt on every pass, so changes to speed, volume, text or
						// voice take effect on the next repetition.
						m_PreviewBuffer = SpeakToBuffer(voice, m_SelectedTTSVoice.Id, m_Speed, m_Volume, m_Text, SpeechVoiceSpeakFlags.SVSFIsXML);
						int n = m_PreviewBuffer.Length / 2;
						// Minimum wait before repeating: 88200 bytes of speech gives 2000 ms.
						int ms = (int)((n / 44100.0) * 1000);

						DateTime startDate = DateTime.Now;
						m_StreamBufferHandler.PreviewStreamBuffer(m_PreviewBuffer);
						TimeSpan elapsed = new TimeSpan();
						while (m_StreamBufferHandler.IsPlayingAsync() || elapsed.TotalMilliseconds < ms)
						{
							elapsed = DateTime.Now - startDate;
							if (m_StopPreview)
							{
								break;
							}
							Thread.Sleep(20);
						}
					}
				}
			}
			catch (ThreadInterruptedException)
			{
			}
			catch
			{
			}
			// Raised after every exit from the loop, including exits through an exception the
			// catch blocks absorb.
			OnPreviewFinished(this);
		}

		/// <summary>
		/// Speaks text into memory with the voice whose token Id is voiceId (SAPI's default voice if
		/// none has it) and returns the samples doubled, as the host plays them.
		/// </summary>
		internal static byte[] SpeakToBuffer(SpVoice voice, string voiceId, int speed, int volume, string text, SpeechVoiceSpeakFlags flags)
		{
			// The token list is reread on every call, so a voice picked during the
			// preview is used on the next repetition.
			ISpeechObjectTokens voices = voice.GetVoices(string.Empty, string.Empty);
			// If no token matches, the voice keeps its current setting.
			foreach (SpObjectToken voiceToken in voices)
			{
				if (voiceToken.Id == voiceId)
				{
					voice.Voice = voiceToken;
					break;
				}
			}

			SpMemoryStream stream = new SpMemoryStream();
			// Set Rate and Volume
			voice.Rate = speed;
			voice.Volume = volume;
			// Speech goes into the memory stream instead of to a device; WaitUntilDone blocks
			// until the whole text has been written there.
			voice.AudioOutputStream = stream;
			voice.Speak(text, flags);
			voice.WaitUntilDone(Timeout.Infinite);
			stream.Seek(0, SpeechStreamSeekPositionType.SSSPTRelativeToStart);

			byte[] buffer = (byte[])stream.GetData();
			int n = buffer.Length;
			byte[] hostBuffer = new byte[n * 2];
			long hostBufferPos = 0;
			// Each two-byte pair is written twice: input [1,2,3,4] gives [1,2,1,2,3,4,3,4]. With
			// an odd length, the last input byte is dropped and the final two output bytes stay
			// zero.
			for (int pos = 0; pos < (n / 2); pos++)
			{
				hostBuffer[hostBufferPos] = buffer[pos * 2];
				hostBuffer[hostBufferPos + 2] = hostBuffer[hostBufferPos];
				hostBufferPos += 1;
				hostBuffer[hostBufferPos] = buffer[(pos * 2) + 1];
				hostBuffer[hostBufferPos + 2] = hostBuffer[hostBufferPos];
				hostBufferPos += 3;
			}
			return hostBuffer;
		}

		void SetPreviewText()
		{
			m_Speed = (int)numSpeedEdit.Value;
			m_Volume = (int)numVolumeEdit.Value;
			// PREVIEW_TEXT receives speed as {0} and volume as {1}; the text is spoken with the
			// SVSFIsXML flag.
			m_Text = string.Format(UiStrings.PREVIEW_TEXT, m_Speed, m_Volume);
		}

		private void numSpeedEdit_ValueChanged(object sender, EventArgs e)
		{
			if (!m_UpdatingValues)
			{
				m_UpdatingValues = true;
				barSpeed.Value = (int)numSpeedEdit.Value;
				m_UpdatingValues = false;
			}
			SetPreviewText();
		}

		private void numVolumeEdit_ValueChanged(object sender, EventArgs e)
		{
			if (!m_UpdatingValues)
			{
				m_UpdatingValues = true;
				barVolume.Value = (int)numVolumeEdit.Value;
				m_UpdatingValues = false;
			}
			SetPreviewText();
		}

		private void barSpeed_ValueChanged(object sender, EventArgs e)
		{
			// Setting the box runs its own handler, which refreshes the preview fields; the value
			// it sends back equals the bar's current value.
			numSpeedEdit.Value = barSpeed.Value;
		}

		private void barVolume_ValueChanged(object sender, EventArgs e)
		{
			numVolumeEdit.Value = barVolume.Value;
		}

		private void VoiceParameters_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Ends any running preview before the form closes.
			StopTalking();
		}

		private void comboVoices_SelectedIndexChanged(object sender, EventArgs e)
		{
			TTSVoiceHolder holder = comboVoices.SelectedItem as TTSVoiceHolder;
			// The preview thread reads this token's Id on its next repetition.
			m_SelectedTTSVoice = holder.TTSVoice;			
		}

		#region IDisposable implementation

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			//Unsubscribe from form events.
			PreviewFinished -= new PreviewFinishedHandler(HideInProcessControl);
			//Dispose of form components
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			//Let the base class clean up
			base.Dispose(disposing);
		}

		#endregion

		#region Windows Form Designer generated code

		private System.ComponentModel.IContainer components = null;
		private Button btnCancel;
		private Button btnOK;
		private GroupBox grpVoice;
		private Label lblSpeed;
		private Label lblVolume;
		private TrackBar barVolume;
		private TrackBar barSpeed;
		private ComboBox comboVoices;
		private Button btnTest;
		private Label lblVoice;
		private NumericUpDown numVolumeEdit;
		private NumericUpDown numSpeedEdit;

		/// <summary>
		/// The speed box allows -10 to 10, matching the speed bar's minimum of -10; volume starts
		/// at 100, the volume bar's maximum.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VoiceParameters));
			this.btnCancel = new Button();
			this.btnOK = new Button();
			this.grpVoice = new GroupBox();
			this.numVolumeEdit = new NumericUpDown();
			this.numSpeedEdit = new NumericUpDown();
			this.barVolume = new TrackBar();
			this.barSpeed = new TrackBar();
			this.comboVoices = new ComboBox();
			this.btnTest = new Button();
			this.lblVoice = new Label();
			this.lblSpeed = new Label();
			this.lblVolume = new Label();
			this.grpVoice.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numVolumeEdit)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numSpeedEdit)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.barVolume)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.barSpeed)).BeginInit();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Name = "btnOK";
			this.btnOK.UseVisualStyleBackColor = true;
			// 
			// grpVoice
			// 
			resources.ApplyResources(this.grpVoice, "grpVoice");
			this.grpVoice.Controls.Add(this.numVolumeEdit);
			this.grpVoice.Controls.Add(this.numSpeedEdit);
			this.grpVoice.Controls.Add(this.barVolume);
			this.grpVoice.Controls.Add(this.barSpeed);
			this.grpVoice.Controls.Add(this.comboVoices);
			this.grpVoice.Controls.Add(this.btnTest);
			this.grpVoice.Controls.Add(this.lblVoice);
			this.grpVoice.Controls.Add(this.lblSpeed);
			this.grpVoice.Controls.Add(this.lblVolume);
			this.grpVoice.Name = "grpVoice";
			this.grpVoice.TabStop = false;
			// 
			// numVolumeEdit
			// 
			resources.ApplyResources(this.numVolumeEdit, "numVolumeEdit");
			this.numVolumeEdit.Name = "numVolumeEdit";
			this.numVolumeEdit.Value = new decimal(new int[] { 100, 0, 0, 0 });
			this.numVolumeEdit.ValueChanged += new EventHandler(this.numVolumeEdit_ValueChanged);
			// 
			// numSpeedEdit
			// 
			resources.ApplyResources(this.numSpeedEdit, "numSpeedEdit");
			this.numSpeedEdit.Maximum = new decimal(new int[] { 10, 0, 0, 0 });
			this.numSpeedEdit.Minimum = new decimal(new int[] { 10, 0, 0, -2147483648 });
			this.numSpeedEdit.Name = "numSpeedEdit";
			this.numSpeedEdit.ValueChanged += new EventHandler(this.numSpeedEdit_ValueChanged);
			// 
			// barVolume
			// 
			resources.ApplyResources(this.barVolume, "barVolume");
			this.barVolume.Maximum = 100;
			this.barVolume.Name = "barVolume";
			this.barVolume.TickFrequency = 5;
			this.barVolume.Value = 100;
			this.barVolume.ValueChanged += new EventHandler(this.barVolume_ValueChanged);
			// 
			// barSpeed
			// 
			resources.ApplyResources(this.barSpeed, "barSpeed");
			this.barSpeed.Minimum = -10;
			this.barSpeed.Name = "barSpeed";
			this.barSpeed.ValueChanged += new EventHandler(this.barSpeed_ValueChanged);
			// 
			// comboVoices
			// 
			resources.ApplyResources(this.comboVoices, "comboVoices");
			this.comboVoices.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboVoices.FormattingEnabled = true;
			this.comboVoices.Name = "comboVoices";
			this.comboVoices.SelectedIndexChanged += new EventHandler(this.comboVoices_SelectedIndexChanged);
			// 
			// btnTest
			// 
			resources.ApplyResources(this.btnTest, "btnTest");
			this.btnTest.Name = "btnTest";
			this.btnTest.UseVisualStyleBackColor = true;
			this.btnTest.Click += new EventHandler(this.btnTest_Click);
			// 
			// lblVoice
			// 
			resources.ApplyResources(this.lblVoice, "lblVoice");
			this.lblVoice.Name = "lblVoice";
			// 
			// lblSpeed
			// 
			resources.ApplyResources(this.lblSpeed, "lblSpeed");
			this.lblSpeed.Name = "lblSpeed";
			// 
			// lblVolume
			// 
			resources.ApplyResources(this.lblVolume, "lblVolume");
			this.lblVolume.Name = "lblVolume";
			// 
			// VoiceParameters
			// 
			this.AcceptButton = this.btnOK;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.grpVoice);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "VoiceParameters";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.Load += new EventHandler(this.VoiceParameters_Load);
			this.FormClosing += new FormClosingEventHandler(this.VoiceParameters_FormClosing);
			this.grpVoice.ResumeLayout(false);
			this.grpVoice.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numVolumeEdit)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numSpeedEdit)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.barVolume)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.barSpeed)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
