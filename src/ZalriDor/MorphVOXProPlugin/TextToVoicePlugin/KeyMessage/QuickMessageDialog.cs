/*
 * Dialog for editing a message's text and its trigger input; the caller sets Item before showing
 * it and reads Item back after an OK result. The OK button stays disabled while the text box is
 * empty. The Select... button hands the current item to ToggleKeyDlg and adopts the item that
 * dialog returns on OK. On OK the text is written into the item, and when no item exists yet one
 * is created with no keys and mode None.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ZalriDor.MorphVOXProPlugin.TextToVoicePlugin.KeyMessage
{
    public class QuickMessageDialog : Form
    {
        private KeyMessageItem _item;

        private IContainer components;
        private TextBox txtMessage;
        private Label lblMessage;
        private Label lblKeys;
        private Button btnToggleKey;
        private Button btnCancel;
        private Button btnOK;
        private Label lblKeyInputPreview;

        public QuickMessageDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// On OK the dialog writes the message text into this same object, so a caller passing an
        /// existing item sees it changed in place.
        /// </summary>
        public KeyMessageItem Item { get { return _item; } set { _item = value; } }

        /// <summary>
        /// Runs when the form loads, after the caller has had the chance to set Item.
        /// </summary>
        private void OnLoad(object sender, EventArgs e)
        {
            btnOK.Enabled = false;
            if (Item != null)
            {
                txtMessage.Text = Item.Message;
                ValidateKeyView();
                if (txtMessage.Text.Length > 0)
                {
                    btnOK.Enabled = true;
                }
            }
        }
        private void BtnToggleKey_Click(object sender, EventArgs e)
        {
            ToggleKeyDlg dlg = new ToggleKeyDlg();
            dlg.TheItem = _item;
            // A cancelled selection leaves _item and the preview as they were.
            if (DialogResult.OK == dlg.ShowDialog(this))
            {
                _item = dlg.TheItem;
                if ((_item != null) && (_item.KeyList.Count() > 0))
                {
                    lblKeyInputPreview.Text = _item.DisplayKeys();
                    lblKeyInputPreview.ForeColor = Color.DarkGreen;
                }
                else
                {
                    lblKeyInputPreview.Text = "None Selected";
                    lblKeyInputPreview.ForeColor = Color.DarkGray;
                }
            }
            dlg.Dispose();
            ValidateOKButton();
        }
        /// <summary>
        /// Runs before the form closes, since btnOK carries DialogResult.OK.
        /// </summary>
        private void OkClick(object sender, EventArgs e)
        {
            if (_item == null)
            {
                _item = new KeyMessageItem(txtMessage.Text, new List<int>(), DeviceMode.None);
            }
            _item.Message = txtMessage.Text;
        }
        private void OnTextChanged(object sender, EventArgs e)
        {
            ValidateOKButton();
        }

        private void ValidateKeyView()
        {
            if (_item != null)
            {
                if (_item.KeyList.Count() > 0)
                {
                    lblKeyInputPreview.Text = _item.DisplayKeys();
                    lblKeyInputPreview.ForeColor = Color.DarkGreen;
                    return;
                }
            }
            lblKeyInputPreview.Text = "None Selected";
            lblKeyInputPreview.ForeColor = Color.DarkGray;
        }
        private void ValidateOKButton()
        {
            if (txtMessage.Text.Length > 0)
            {
                btnOK.Enabled = true;
            }
            else
            {
                btnOK.Enabled = false;
            }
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

        /// <summary>
        /// txtMessage accepts up to 512 characters. ControlBox is off, so the title bar has no
        /// close box; OK and Cancel, also reached through Enter and Escape, close the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            txtMessage = new TextBox();
            lblMessage = new Label();
            lblKeys = new Label();
            btnToggleKey = new Button();
            btnCancel = new Button();
            btnOK = new Button();
            lblKeyInputPreview = new Label();
            SuspendLayout();
            // 
            // txtMessage
            // 
            txtMessage.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            txtMessage.Location = new Point(12, 38);
            txtMessage.MaxLength = 512;
            txtMessage.Multiline = true;
            txtMessage.Name = "txtMessage";
            txtMessage.Size = new Size(378, 136);
            txtMessage.TabIndex = 0;
            txtMessage.TextChanged += OnTextChanged;
            // 
            // lblMessage
            // 
            lblMessage.AutoSize = true;
            lblMessage.Location = new Point(12, 17);
            lblMessage.Name = "lblMessage";
            lblMessage.Size = new Size(84, 13);
            lblMessage.TabIndex = 1;
            lblMessage.Text = "Message To Send";
            // 
            // lblKeys
            // 
            lblKeys.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            lblKeys.AutoSize = true;
            lblKeys.ForeColor = SystemColors.ControlText;
            lblKeys.Location = new Point(12, 185);
            lblKeys.Name = "lblKeys";
            lblKeys.Size = new Size(62, 13);
            lblKeys.TabIndex = 2;
            lblKeys.Text = "Input Device";
            // 
            // btnToggleKey
            // 
            btnToggleKey.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnToggleKey.Location = new Point(315, 180);
            btnToggleKey.Name = "btnToggleKey";
            btnToggleKey.Size = new Size(75, 23);
            btnToggleKey.TabIndex = 4;
            btnToggleKey.Text = "Select...";
            btnToggleKey.UseVisualStyleBackColor = true;
            btnToggleKey.Click += BtnToggleKey_Click;
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(315, 226);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 23);
            btnCancel.TabIndex = 5;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Enabled = false;
            btnOK.Location = new Point(234, 226);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(75, 23);
            btnOK.TabIndex = 6;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += OkClick;
            // 
            // lblKeyInputPreview
            // 
            lblKeyInputPreview.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lblKeyInputPreview.BorderStyle = BorderStyle.FixedSingle;
            lblKeyInputPreview.ForeColor = SystemColors.GrayText;
            lblKeyInputPreview.Location = new Point(80, 181);
            lblKeyInputPreview.Name = "lblKeyInputPreview";
            lblKeyInputPreview.Size = new Size(229, 21);
            lblKeyInputPreview.TabIndex = 7;
            lblKeyInputPreview.Text = "None Selected";
            lblKeyInputPreview.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // QuickMessageDialog
            // 
            AcceptButton = btnOK;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(402, 261);
            ControlBox = false;
            Controls.Add(lblKeyInputPreview);
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            Controls.Add(btnToggleKey);
            Controls.Add(lblKeys);
            Controls.Add(lblMessage);
            Controls.Add(txtMessage);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Name = "QuickMessageDialog";
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Edit Message...";
            Load += OnLoad;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
