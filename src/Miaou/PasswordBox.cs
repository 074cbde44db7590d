/*
 * Asks for a room password in a small modal form with a masked text box. Pressing Okay or Enter
 * copies the typed text into mPassword before closing. Cancel leaves it as the empty string set in
 * the constructor, so GetPassword returns empty unless Okay was used.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Miaou
{
	/// <summary>
	/// Summary description for PasswordBox.
	/// </summary>
	public class PasswordBox : System.Windows.Forms.Form
	{

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.TextBox mTxtBxPassword;
		private System.Windows.Forms.Button mBtnOk;
		private System.Windows.Forms.Button mBtnCancel;
		/// <summary>
		/// Stays empty until Click_Ok runs.
		/// </summary>
		private string mPassword;
		public PasswordBox()
		{
			//
			// Required for Windows Form Designer support
			//
			mPassword = "";
			InitializeComponent();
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
			this.mTxtBxPassword = new System.Windows.Forms.TextBox();
			this.mBtnOk = new System.Windows.Forms.Button();
			this.mBtnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// mTxtBxPassword
			// 
			this.mTxtBxPassword.Location = new System.Drawing.Point(12, 16);
			this.mTxtBxPassword.Name = "mTxtBxPassword";
			this.mTxtBxPassword.PasswordChar = '*';
			this.mTxtBxPassword.Size = new System.Drawing.Size(260, 20);
			this.mTxtBxPassword.TabIndex = 0;
			// 
			// mBtnOk
			// 
			this.mBtnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.mBtnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.mBtnOk.Location = new System.Drawing.Point(197, 42);
			this.mBtnOk.Name = "mBtnOk";
			this.mBtnOk.Size = new System.Drawing.Size(75, 23);
			this.mBtnOk.TabIndex = 1;
			this.mBtnOk.Text = "Okay";
			this.mBtnOk.UseVisualStyleBackColor = true;
			this.mBtnOk.Click += new System.EventHandler(this.Click_Ok);
			// 
			// mBtnCancel
			// 
			this.mBtnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mBtnCancel.Location = new System.Drawing.Point(12, 42);
			this.mBtnCancel.Name = "mBtnCancel";
			this.mBtnCancel.Size = new System.Drawing.Size(75, 23);
			this.mBtnCancel.TabIndex = 2;
			this.mBtnCancel.Text = "Cancel";
			this.mBtnCancel.UseVisualStyleBackColor = true;
			// 
			// PasswordBox
			// 
			this.AcceptButton = this.mBtnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.mBtnCancel;
			this.ClientSize = new System.Drawing.Size(284, 71);
			this.Controls.Add(this.mBtnCancel);
			this.Controls.Add(this.mBtnOk);
			this.Controls.Add(this.mTxtBxPassword);
			this.Name = "PasswordBox";
			this.Text = "Room password required";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		public string GetPassword()
		{
			return mPassword;
		}
		/// <summary>
		/// The Okay button's DialogResult is OK in the designer, so ShowDialog reports OK after
		/// this closes.
		/// </summary>
		private void Click_Ok(object sender, System.EventArgs e)
		{
			mPassword = this.mTxtBxPassword.Text;
			this.Close();
		}
	}
}
