/*
 * Edits a MiaouOptions object through a modal settings form. The constructor copies its flags and
 * strings into checkboxes and text boxes, and the Ok handler writes them back and calls
 * SaveToRegistry before closing with OK. Each of the four text boxes shows a grey placeholder
 * phrase whenever it is empty, and the Get*Text helpers turn that phrase back into an empty string
 * so it never reaches the options. The Font button writes font name, size and style straight into
 * the options, and those values are saved only if Ok is pressed later.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Miaou
{
	/// <summary>
	/// Summary description for MiaouCfgDlg.
	/// </summary>
	public class MiaouCfgDlg : System.Windows.Forms.Form
	{
		/// <summary>
		/// The options being edited; GetOptions returns this same field, including any font values
		/// changed by FontButton_Click.
		/// </summary>
		MiaouOptions mOptions;
		private System.Windows.Forms.TextBox mRoomEdit;
		private System.Windows.Forms.TextBox mNickEdit;
		private System.Windows.Forms.TextBox mAwayEdit;
		private System.Windows.Forms.TextBox mAddrEdit;
		private System.Windows.Forms.CheckBox mUseCsFontCkBx;
		private System.Windows.Forms.Button mOkayBt;
		private System.Windows.Forms.Button mCancelBt;
		private System.Windows.Forms.CheckBox mAutoLoginCkBx;
		private System.Windows.Forms.CheckBox mShowTimestampsCkBx;
		private System.Windows.Forms.CheckBox mExtraSpacingCkBx;
		private System.Windows.Forms.CheckBox mEnableSoundsCkBx;
		private System.Windows.Forms.CheckBox mAutoRoomInfoCkBx;
		private System.Windows.Forms.Button mFontButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public MiaouCfgDlg(MiaouOptions opts)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Must be assigned before the lines below, which all read from it.
			mOptions = opts;
		
			mUseCsFontCkBx.Checked = mOptions.mUseCsFont;
			mAutoLoginCkBx.Checked = mOptions.mAutoLogin;
			mShowTimestampsCkBx.Checked = mOptions.mShowTimestamps;
			mExtraSpacingCkBx.Checked = mOptions.mExtraLineSpacing;
			mEnableSoundsCkBx.Checked = mOptions.mEnableSounds;
			mAutoRoomInfoCkBx.Checked = mOptions.mAutoRoomInfo;

			// Setting Text fires the TextChanged handler wired in InitializeComponent; when the
			// stored text is empty the box text does not change, so the Validate call inside is
			// what puts the placeholder in and greys it.
			SetRoomText(mOptions.mStartRoom);
			SetNickText(mOptions.mNickname);
			SetAwayText(mOptions.mAwayPhrase);
			SetAddrText(mOptions.mCsAddrPort);
		}
		/// <summary>
		/// Only swaps the stored object; the controls keep the values copied in by the constructor.
		/// </summary>
		public void SetOptions(MiaouOptions opts)
		{
			mOptions = opts;
		}
		public MiaouOptions GetOptions()
		{
			return mOptions;
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		override protected void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mAddrEdit = new System.Windows.Forms.TextBox();
			this.mRoomEdit = new System.Windows.Forms.TextBox();
			this.mUseCsFontCkBx = new System.Windows.Forms.CheckBox();
			this.mAwayEdit = new System.Windows.Forms.TextBox();
			this.mOkayBt = new System.Windows.Forms.Button();
			this.mCancelBt = new System.Windows.Forms.Button();
			this.mNickEdit = new System.Windows.Forms.TextBox();
			this.mAutoLoginCkBx = new System.Windows.Forms.CheckBox();
			this.mShowTimestampsCkBx = new System.Windows.Forms.CheckBox();
			this.mExtraSpacingCkBx = new System.Windows.Forms.CheckBox();
			this.mEnableSoundsCkBx = new System.Windows.Forms.CheckBox();
			this.mAutoRoomInfoCkBx = new System.Windows.Forms.CheckBox();
			this.mFontButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// mAddrEdit
			// 
			this.mAddrEdit.Location = new System.Drawing.Point(12, 92);
			this.mAddrEdit.Name = "mAddrEdit";
			this.mAddrEdit.Size = new System.Drawing.Size(170, 20);
			this.mAddrEdit.TabIndex = 3;
			this.mAddrEdit.TextChanged += new System.EventHandler(this.AddressEdit_TextChanged);
			// 
			// mRoomEdit
			// 
			this.mRoomEdit.ForeColor = System.Drawing.SystemColors.WindowText;
			this.mRoomEdit.Location = new System.Drawing.Point(12, 14);
			this.mRoomEdit.Name = "mRoomEdit";
			this.mRoomEdit.Size = new System.Drawing.Size(170, 20);
			this.mRoomEdit.TabIndex = 0;
			this.mRoomEdit.TextChanged += new System.EventHandler(this.RoomEdit_TextChanged);
			// 
			// mUseCsFontCkBx
			// 
			this.mUseCsFontCkBx.AutoSize = true;
			this.mUseCsFontCkBx.Location = new System.Drawing.Point(12, 136);
			this.mUseCsFontCkBx.Name = "mUseCsFontCkBx";
			this.mUseCsFontCkBx.Size = new System.Drawing.Size(83, 17);
			this.mUseCsFontCkBx.TabIndex = 5;
			this.mUseCsFontCkBx.Text = "Use CS font";
			this.mUseCsFontCkBx.UseVisualStyleBackColor = true;
			// 
			// mAwayEdit
			// 
			this.mAwayEdit.Location = new System.Drawing.Point(12, 66);
			this.mAwayEdit.Name = "mAwayEdit";
			this.mAwayEdit.Size = new System.Drawing.Size(170, 20);
			this.mAwayEdit.TabIndex = 2;
			this.mAwayEdit.TextChanged += new System.EventHandler(this.AwayPhraseEdit_TextChanged);
			// 
			// mOkayBt
			// 
			this.mOkayBt.Location = new System.Drawing.Point(12, 234);
			this.mOkayBt.Name = "mOkayBt";
			this.mOkayBt.Size = new System.Drawing.Size(75, 23);
			this.mOkayBt.TabIndex = 10;
			this.mOkayBt.Text = "Ok";
			this.mOkayBt.UseVisualStyleBackColor = true;
			this.mOkayBt.Click += new System.EventHandler(this.OkayBt_Click);
			// 
			// mCancelBt
			// 
			this.mCancelBt.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mCancelBt.Location = new System.Drawing.Point(123, 234);
			this.mCancelBt.Name = "mCancelBt";
			this.mCancelBt.Size = new System.Drawing.Size(75, 23);
			this.mCancelBt.TabIndex = 11;
			this.mCancelBt.Text = "Cancel";
			this.mCancelBt.UseVisualStyleBackColor = true;
			// 
			// mNickEdit
			// 
			this.mNickEdit.Location = new System.Drawing.Point(12, 40);
			this.mNickEdit.Name = "mNickEdit";
			this.mNickEdit.Size = new System.Drawing.Size(170, 20);
			this.mNickEdit.TabIndex = 1;
			this.mNickEdit.TextChanged += new System.EventHandler(this.Nickname_TextChanged);
			// 
			// mAutoLoginCkBx
			// 
			this.mAutoLoginCkBx.AutoSize = true;
			this.mAutoLoginCkBx.Location = new System.Drawing.Point(12, 118);
			this.mAutoLoginCkBx.Name = "mAutoLoginCkBx";
			this.mAutoLoginCkBx.Size = new System.Drawing.Size(77, 17);
			this.mAutoLoginCkBx.TabIndex = 4;
			this.mAutoLoginCkBx.Text = "Auto Login";
			this.mAutoLoginCkBx.UseVisualStyleBackColor = true;
			// 
			// mShowTimestampsCkBx
			// 
			this.mShowTimestampsCkBx.AutoSize = true;
			this.mShowTimestampsCkBx.Location = new System.Drawing.Point(12, 154);
			this.mShowTimestampsCkBx.Name = "mShowTimestampsCkBx";
			this.mShowTimestampsCkBx.Size = new System.Drawing.Size(112, 17);
			this.mShowTimestampsCkBx.TabIndex = 6;
			this.mShowTimestampsCkBx.Text = "Show Timestamps";
			this.mShowTimestampsCkBx.UseVisualStyleBackColor = true;
			// 
			// mExtraSpacingCkBx
			// 
			this.mExtraSpacingCkBx.AutoSize = true;
			this.mExtraSpacingCkBx.Location = new System.Drawing.Point(12, 172);
			this.mExtraSpacingCkBx.Name = "mExtraSpacingCkBx";
			this.mExtraSpacingCkBx.Size = new System.Drawing.Size(92, 17);
			this.mExtraSpacingCkBx.TabIndex = 7;
			this.mExtraSpacingCkBx.Text = "Extra Spacing";
			this.mExtraSpacingCkBx.UseVisualStyleBackColor = true;
			// 
			// mEnableSoundsCkBx
			// 
			this.mEnableSoundsCkBx.AutoSize = true;
			this.mEnableSoundsCkBx.Location = new System.Drawing.Point(12, 190);
			this.mEnableSoundsCkBx.Name = "mEnableSoundsCkBx";
			this.mEnableSoundsCkBx.Size = new System.Drawing.Size(98, 17);
			this.mEnableSoundsCkBx.TabIndex = 8;
			this.mEnableSoundsCkBx.Text = "Enable Sounds";
			this.mEnableSoundsCkBx.UseVisualStyleBackColor = true;
			// 
			// mAutoRoomInfoCkBx
			// 
			this.mAutoRoomInfoCkBx.AutoSize = true;
			this.mAutoRoomInfoCkBx.Location = new System.Drawing.Point(12, 208);
			this.mAutoRoomInfoCkBx.Name = "mAutoRoomInfoCkBx";
			this.mAutoRoomInfoCkBx.Size = new System.Drawing.Size(100, 17);
			this.mAutoRoomInfoCkBx.TabIndex = 9;
			this.mAutoRoomInfoCkBx.Text = "Auto Room Info";
			this.mAutoRoomInfoCkBx.UseVisualStyleBackColor = true;
			// 
			// mFontButton
			// 
			this.mFontButton.Location = new System.Drawing.Point(123, 202);
			this.mFontButton.Name = "mFontButton";
			this.mFontButton.Size = new System.Drawing.Size(75, 23);
			this.mFontButton.TabIndex = 12;
			this.mFontButton.Text = "Font";
			this.mFontButton.UseVisualStyleBackColor = true;
			this.mFontButton.Click += new System.EventHandler(this.FontButton_Click);
			// 
			// MiaouCfgDlg
			// 
			this.AcceptButton = this.mOkayBt;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.mCancelBt;
			this.ClientSize = new System.Drawing.Size(210, 269);
			this.Controls.Add(this.mFontButton);
			this.Controls.Add(this.mAutoRoomInfoCkBx);
			this.Controls.Add(this.mEnableSoundsCkBx);
			this.Controls.Add(this.mExtraSpacingCkBx);
			this.Controls.Add(this.mShowTimestampsCkBx);
			this.Controls.Add(this.mAutoLoginCkBx);
			this.Controls.Add(this.mNickEdit);
			this.Controls.Add(this.mCancelBt);
			this.Controls.Add(this.mOkayBt);
			this.Controls.Add(this.mAwayEdit);
			this.Controls.Add(this.mUseCsFontCkBx);
			this.Controls.Add(this.mRoomEdit);
			this.Controls.Add(this.mAddrEdit);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MiaouCfgDlg";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "MiaouCfgDlg";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Copies every control back into the options, with the Get*Text calls mapping placeholders
		/// to empty strings, then persists and closes.
		/// </summary>
		private void OkayBt_Click(object sender, System.EventArgs e)
		{
			mOptions.mUseCsFont = mUseCsFontCkBx.Checked;
			mOptions.mAutoLogin = mAutoLoginCkBx.Checked;
			mOptions.mShowTimestamps = mShowTimestampsCkBx.Checked;
			mOptions.mExtraLineSpacing = mExtraSpacingCkBx.Checked;
			mOptions.mEnableSounds = mEnableSoundsCkBx.Checked;
			mOptions.mAutoRoomInfo = mAutoRoomInfoCkBx.Checked;

			mOptions.mStartRoom = GetRoomText();
			mOptions.mNickname = GetNickText();
			mOptions.mAwayPhrase = GetAwayText();
			mOptions.mCsAddrPort = GetAddrText();

			// Saving happens before Close, so the stored values are written whatever the caller
			// does with the dialog result.
			mOptions.SaveToRegistry();

			// The Ok button has no DialogResult of its own, so this assignment is what makes
			// ShowDialog report OK.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
		private void RoomEdit_TextChanged(object sender, System.EventArgs e)
		{
			// Clearing the box refills it at once, e.g. deleting all text gives "Room to start
			// in"; that assignment re-enters this handler, which then only sets the grey colour.
			if (mRoomEdit.Text == "")
				mRoomEdit.Text = "Room to start in";
			if (mRoomEdit.Text == "Room to start in")
				mRoomEdit.ForeColor = SystemColors.InactiveCaptionText;
			else
				mRoomEdit.ForeColor = SystemColors.WindowText;
		}

		/// <summary>
		/// Same placeholder rule as the room box, with "Nickname" as the phrase.
		/// </summary>
		private void Nickname_TextChanged(object sender, System.EventArgs e)
		{
			if (mNickEdit.Text == "")
				mNickEdit.Text = "Nickname";
			if (mNickEdit.Text == "Nickname")
				mNickEdit.ForeColor = SystemColors.InactiveCaptionText;
			else
				mNickEdit.ForeColor = SystemColors.WindowText;
		}

		/// <summary>
		/// Same placeholder rule, with "Away phrase" as the phrase.
		/// </summary>
		private void AwayPhraseEdit_TextChanged(object sender, System.EventArgs e)
		{
			if (mAwayEdit.Text == "")
				mAwayEdit.Text = "Away phrase";
			if (mAwayEdit.Text == "Away phrase")
				mAwayEdit.ForeColor = SystemColors.InactiveCaptionText;
			else
				mAwayEdit.ForeColor = SystemColors.WindowText;
		}

		/// <summary>
		/// Same placeholder rule, with the address prompt as the phrase.
		/// </summary>
		private void AddressEdit_TextChanged(object sender, System.EventArgs e)
		{
			if (mAddrEdit.Text == "")
				mAddrEdit.Text = "CommodoreServer IP Address:port";
			if (mAddrEdit.Text == "CommodoreServer IP Address:port")
				mAddrEdit.ForeColor = SystemColors.InactiveCaptionText;
			else
				mAddrEdit.ForeColor = SystemColors.WindowText;
		}

		/// <summary>
		/// Opens a font dialog seeded from the stored font and, on OK, stores the chosen name, size
		/// and style in the options.
		/// </summary>
		private void FontButton_Click(object sender, System.EventArgs e)
		{
			Font theFont = null;
			FontDialog fontDlg = null;
			Font newFont = null;
			fontDlg = new FontDialog();

			// With an empty stored name, the dialog opens on its own default font and newFont
			// stays null.
			if (mOptions.mFontName.Length > 0)
			{
				// Sizes below 4 become 8, e.g. a stored 0 seeds an 8-point font; the raised value
				// is also written back to the options.
				if (mOptions.mFontSize < 4)
					mOptions.mFontSize = 8;
				FontStyle fstyle = new FontStyle();
				// The style is kept as an int of FontStyle flags, cast back here and stored as an
				// int again below.
				fstyle = (FontStyle)mOptions.mFontStyle;
				newFont = new Font(mOptions.mFontName, mOptions.mFontSize, fstyle);
				fontDlg.Font = newFont;
			}				

			if (fontDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				theFont = fontDlg.Font;					
				mOptions.mFontName = theFont.Name;
				mOptions.mFontSize = theFont.Size;
				mOptions.mFontStyle = (int)theFont.Style;
			}		
			// newFont is only the seed built above, so it is disposed once the dialog has closed.
			fontDlg.Dispose();
			if (newFont != null)
				newFont.Dispose();
		}
		//
		// User input validation functions:
		//
		private void SetRoomText(string txt)
		{
			mRoomEdit.Text = txt;
			ValidateRoomText();
		}
		private void SetNickText(string txt)
		{
			mNickEdit.Text = txt;
			ValidateNickText();
		}
		private void SetAwayText(string txt)
		{
			mAwayEdit.Text = txt;
			ValidateAwayText();
		}
		private void SetAddrText(string txt)
		{
			mAddrEdit.Text = txt;
			ValidateAddrText();
		}
		/// <summary>
		/// Same check as RoomEdit_TextChanged, callable outside an event.
		/// </summary>
		private void ValidateRoomText()
		{
			if (mRoomEdit.Text == "")
				mRoomEdit.Text = "Room to start in";
			if (mRoomEdit.Text == "Room to start in")
				mRoomEdit.ForeColor = SystemColors.InactiveCaptionText;
			else
				mRoomEdit.ForeColor = SystemColors.WindowText;
		}

		private void ValidateNickText()
		{
			if (mNickEdit.Text == "")
				mNickEdit.Text = "Nickname";
			if (mNickEdit.Text == "Nickname")
				mNickEdit.ForeColor = SystemColors.InactiveCaptionText;
			else
				mNickEdit.ForeColor = SystemColors.WindowText;
		}

		private void ValidateAwayText()
		{
			if (mAwayEdit.Text == "")
				mAwayEdit.Text = "Away phrase";
			if (mAwayEdit.Text == "Away phrase")
				mAwayEdit.ForeColor = SystemColors.InactiveCaptionText;
			else
				mAwayEdit.ForeColor = SystemColors.WindowText;
		}

		private void ValidateAddrText()
		{
			if (mAddrEdit.Text == "")
				mAddrEdit.Text = "CommodoreServer IP Address:port";
			if (mAddrEdit.Text == "CommodoreServer IP Address:port")
				mAddrEdit.ForeColor = SystemColors.InactiveCaptionText;
			else
				mAddrEdit.ForeColor = SystemColors.WindowText;
		}

		/// <summary>
		/// Text equal to the placeholder is returned as empty, even if the user typed that exact
		/// phrase.
		/// </summary>
		private string GetRoomText()
		{
			if (mRoomEdit.Text == "Room to start in")
				return "";
			else
				return mRoomEdit.Text;		
		}
		private string GetNickText()
		{
			if (mNickEdit.Text == "Nickname")
				return "";
			else
				return mNickEdit.Text;
		}
		private string GetAwayText()
		{
			if (mAwayEdit.Text == "Away phrase")
				return "";
			else
				return mAwayEdit.Text;
		}
		/// <summary>
		/// An untouched address box yields an empty string, not the prompt text.
		/// </summary>
		private string GetAddrText()
		{
			if (mAddrEdit.Text == "CommodoreServer IP Address:port")
				return "";
			else
				return mAddrEdit.Text;
		}
	}
}
