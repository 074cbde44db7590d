using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace Miaou
{
	public class GetUserInfoDlg : Form
	{
		// 
		// Fields
		// 
		
		private MiaouOptions mOptions;
		
		private TextBox mUsernameBox;
		
		private TextBox mPasswordBox;
		
		private CheckBox mAutoLoginCkBx;
		
		private Button mEnterButton;
		
		private Container components;
		
		// 
		// Methods
		// 
		
		public GetUserInfoDlg(MiaouOptions opts)
		{
			// If setup throws, the form is disposed before the exception leaves the constructor.
			bool initialized = false;
			
			try
			{
				this.InitializeComponent();
				mOptions = opts;
				mAutoLoginCkBx.Checked = mOptions.mAutoLogin;
				initialized = true;
			}
			finally
			{
				if (!initialized)
				{
					base.Dispose(true);
				}
			}
		}
		
		public void SetOptions(MiaouOptions opts)
		{
			mOptions = opts;
		}
		
		public MiaouOptions GetOptions()
		{
			return mOptions;
		}
		
		private void DisposeComponents()
		{
			if (this.components != null)
			{
				this.components.Dispose();
			}
		}
		
		private void InitializeComponent()
		{
			this.mUsernameBox = new TextBox();
			this.mPasswordBox = new TextBox();
			this.mEnterButton = new Button();
			this.mAutoLoginCkBx = new CheckBox();
			this.SuspendLayout();
			
			this.mUsernameBox.Location = new Point(12, 12);
			this.mUsernameBox.MaxLength = 32;
			this.mUsernameBox.Name = "mUsernameBox";
			this.mUsernameBox.Size = new Size(175, 20);
			this.mUsernameBox.TabIndex = 0;
			this.mUsernameBox.Text = "User ID";
			this.mUsernameBox.Leave += new EventHandler(this.UsernameBox_Leave);
			this.mUsernameBox.Enter += new EventHandler(this.UsernameBox_Enter);
			
			this.mPasswordBox.Location = new Point(12, 38);
			this.mPasswordBox.MaxLength = 32;
			this.mPasswordBox.Name = "mPasswordBox";
			this.mPasswordBox.Size = new Size(175, 20);
			this.mPasswordBox.TabIndex = 1;
			this.mPasswordBox.Text = "Enter PIN/Password";
			this.mPasswordBox.Leave += new EventHandler(this.PasswordBox_Leave);
			this.mPasswordBox.Enter += new EventHandler(this.PasswordBox_Enter);
			
			this.mEnterButton.Location = new Point(138, 64);
			this.mEnterButton.Name = "mEnterButton";
			this.mEnterButton.Size = new Size(49, 23);
			this.mEnterButton.TabIndex = 3;
			this.mEnterButton.Text = "Enter";
			this.mEnterButton.UseVisualStyleBackColor = true;
			this.mEnterButton.Click += new EventHandler(this.EnterButton_Click);
			
			this.mAutoLoginCkBx.AutoSize = true;
			this.mAutoLoginCkBx.Location = new Point(12, 70);
			this.mAutoLoginCkBx.Name = "mAutoLoginCkBx";
			this.mAutoLoginCkBx.Size = new Size(77, 17);
			this.mAutoLoginCkBx.TabIndex = 2;
			this.mAutoLoginCkBx.Text = "Auto Login";
			this.mAutoLoginCkBx.UseVisualStyleBackColor = true;
			
			this.AcceptButton = this.mEnterButton;
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(196, 94);
			this.Controls.Add(this.mAutoLoginCkBx);
			this.Controls.Add(this.mEnterButton);
			this.Controls.Add(this.mPasswordBox);
			this.Controls.Add(this.mUsernameBox);
			this.Name = "GetUserInfoDlg";
			this.Text = "User info";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		
		private void UsernameBox_Enter(object sender, EventArgs e)
		{
			// The box opens with prompt text. On entry it is replaced with the stored name or
			// cleared, so the prompt only reaches mOptions if the user leaves it unchanged.
			if (mOptions.mUsername.Length == 0)
			{
				mUsernameBox.Clear();
			}
			else
			{
				mUsernameBox.Text = mOptions.mUsername;
			}
		}
		
		private void UsernameBox_Leave(object sender, EventArgs e)
		{
			mOptions.mUsername = mUsernameBox.Text;
		}
		
		private void PasswordBox_Enter(object sender, EventArgs e)
		{
			// Masking starts on first entry, so the prompt text shows unmasked until then.
			mPasswordBox.PasswordChar = '*';
			mPasswordBox.UseSystemPasswordChar = true;
			
			if (mOptions.mPassword.Length == 0)
			{
				mPasswordBox.Clear();
			}
			else
			{
				mPasswordBox.Text = mOptions.mPassword;
			}
		}
		
		private void PasswordBox_Leave(object sender, EventArgs e)
		{
			mOptions.mPassword = mPasswordBox.Text;
		}
		
		private void EnterButton_Click(object sender, EventArgs e)
		{
			// Moving focus fires the active box's Leave handler, which copies its text into
			// mOptions before the checks below. The dialog closes only when both fields are
			// filled; otherwise focus goes to the first empty one. The save result is ignored.
			mEnterButton.Focus();
			mOptions.mAutoLogin = mAutoLoginCkBx.Checked;
			
			if (mOptions.mUsername.Length == 0)
			{
				mUsernameBox.Focus();
			}
			else if (mOptions.mPassword.Length == 0)
			{
				mPasswordBox.Focus();
			}
			else
			{
				mOptions.SaveToRegistry();
				DialogResult = DialogResult.OK;
				Close();
			}
		}
		
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					this.DisposeComponents();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
	}
}
