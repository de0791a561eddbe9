/*
 * Records an input combination for a quick message. On load it empties the shared handler's key
 * list and starts a 50 ms timer. Each tick polls the handler in sticky mode, and any combination
 * it returns becomes the pending capture and is shown in green. OK copies the pending keys and
 * mode into TheItem, creating an item when none was given. Closing the form stops the timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZalriDor.MorphVOXProPlugin.TextToVoicePlugin.KeyMessage
{
    /// <summary>
    /// Captures a key or button combination from the input devices while it is open.
    /// </summary>
    public class ToggleKeyDlg : Form
    {
        private KeyMessageItem _item;
        /// <summary>
        /// Null until the first poll returns a combination; while it is null, OK changes nothing.
        /// </summary>
        private KeyMessageItem _captured;

        private IContainer components;
        private Timer pollTimer;
        private Label lblPrompt;
        private Label lblKeyInputPreview;
        private Button btnCancel;
        private Button btnOK;

        public ToggleKeyDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set this before showing the dialog to have OK write into that item; when it is left
        /// null, OK creates a new one.
        /// </summary>
        public KeyMessageItem TheItem { get { return _item; } set { _item = value; } }

        private void OnLoad(object sender, EventArgs e)
        {
            // Sticky polling keeps the previous capture's keys; each capture starts from none.
            KeyMesssageHandler.Instance.Keys.Clear();
            pollTimer.Start();
        }
        private void OnPollTick(object sender, EventArgs e)
        {
            // Sticky: the last combination stays after the keys are let go.
            KeyMessageItem polled = KeyMesssageHandler.Instance.PollKeywatchers(true);
            if (polled != null)
            {
                _captured = polled;
                lblKeyInputPreview.Text = polled.DisplayKeys();
                lblKeyInputPreview.ForeColor = Color.DarkGreen;
            }
        }
        private void OkClick(object sender, EventArgs e)
        {
            if (_captured == null)
            {
                return;
            }
            if (_item == null)
            {
                _item = new KeyMessageItem();
            }
            // The handler reuses its key list, so the item gets a copy.
            _item.KeyList = new List<int>(_captured.KeyList);
            _item.Mode = _captured.Mode;
        }
        private void OnFormClosed(object sender, FormClosedEventArgs e)
        {
            // Stopped here so the timer no longer polls once the dialog has closed.
            pollTimer.Stop();
        }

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

        private void InitializeComponent()
        {
            components = new Container();
            pollTimer = new Timer(components);
            lblPrompt = new Label();
            lblKeyInputPreview = new Label();
            btnCancel = new Button();
            btnOK = new Button();
            SuspendLayout();
            // 
            // pollTimer
            // 
            pollTimer.Interval = 50;
            pollTimer.Tick += OnPollTick;
            // 
            // lblPrompt
            // 
            lblPrompt.AutoSize = true;
            lblPrompt.Location = new Point(12, 15);
            lblPrompt.Name = "lblPrompt";
            lblPrompt.Size = new Size(220, 13);
            lblPrompt.TabIndex = 0;
            lblPrompt.Text = "Press the keys or the button to use";
            // 
            // lblKeyInputPreview
            // 
            lblKeyInputPreview.BorderStyle = BorderStyle.FixedSingle;
            lblKeyInputPreview.ForeColor = SystemColors.GrayText;
            lblKeyInputPreview.Location = new Point(12, 40);
            lblKeyInputPreview.Name = "lblKeyInputPreview";
            lblKeyInputPreview.Size = new Size(297, 21);
            lblKeyInputPreview.TabIndex = 1;
            lblKeyInputPreview.Text = "None Selected";
            lblKeyInputPreview.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(234, 75);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 23);
            btnCancel.TabIndex = 3;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new Point(153, 75);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(75, 23);
            btnOK.TabIndex = 2;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += OkClick;
            // 
            // ToggleKeyDlg
            // 
            AcceptButton = btnOK;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(321, 110);
            ControlBox = false;
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            Controls.Add(lblKeyInputPreview);
            Controls.Add(lblPrompt);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Name = "ToggleKeyDlg";
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Select Input...";
            Load += OnLoad;
            FormClosed += OnFormClosed;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
