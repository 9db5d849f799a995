/*
 * A dialog that collects a user's online credentials, either for a new account or for a password
 * reset, as the FormContext passed in chooses. The constructor fills the email box from ssoEmail
 * and, in reset mode only, makes it read-only and shows the control-code field. OK validates the
 * input through MilleSSO.DoChecksOnChangeOrResetPassword and, only when that passes, copies the
 * fields into the public properties and sets DialogResult to OK. The FormClosed handler then keeps
 * or discards that outcome, so the caller reads SelectedAction, SsoEmail, ControlCode and Password
 * after ShowDialog returns.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Beans;
using MilleSSO;


namespace LoginDialogs
{
	/// <summary>
	/// Online credentials of a user: a new account (NewCredentials: email, password, repeat) or a
	/// password reset (ResetPassword: the account's email, the mailed control code, new password, repeat).
	/// </summary>
	internal class SignupForm : Form
	{
		private readonly IUser user;
		private readonly FormContext context;

		/// <summary>
		/// Starts as Abort, so a dialog that closes without a successful OK reports Abort.
		/// </summary>
		public SelectedAction SelectedAction { get; private set; } = SelectedAction.Abort;
		public string SsoEmail { get; private set; }
		/// <summary>
		/// Password and ControlCode stay empty rather than null until OK succeeds.
		/// </summary>
		public string Password { get; private set; } = string.Empty;
		public string ControlCode { get; private set; } = string.Empty;

		public SignupForm(IUser user, string ssoEmail, FormContext context)
		{
			this.user = user;
			this.context = context;
			this.SsoEmail = ssoEmail;
			this.InitializeComponent();
			this.emailTextBox.Text = ssoEmail;
			bool reset = context.Equals(FormContext.ResetPassword);
			this.emailTextBox.ReadOnly = reset;
			this.controlCodeLabel.Visible = reset;
			this.controlCodeTextBox.Visible = reset;
			this.Text = reset ? "Reset della password online" : "Registrazione online";
			// The group box is titled "Cognome, Nome" from the user, cast to IPdsUser.
			this.credentialsGroupBox.Text = ((IPdsUser)user).Cognome + ", " + ((IPdsUser)user).Nome;
		}

		private void OkButton_Click(object sender, EventArgs e)
		{
			string email = this.emailTextBox.Text.Trim();
			bool reset = this.context.Equals(FormContext.ResetPassword);
			// In signup mode there is no control code, so the email is passed in its place.
			if (MilleSSO.MilleSSO.DoChecksOnChangeOrResetPassword(this.user, email, true, reset ? this.controlCodeTextBox.Text : email, this.passwordTextBox.Text, this.confirmPasswordTextBox.Text))
			{
				this.SelectedAction = reset ? SelectedAction.ResetPassword : SelectedAction.Signup;
				// The email is stored trimmed, while the password and the code are stored as
				// typed.
				this.SsoEmail = email;
				this.ControlCode = this.controlCodeTextBox.Text;
				this.Password = this.passwordTextBox.Text;
				// On a modal form, setting DialogResult closes it, which runs
				// SignupForm_FormClosed with OK already set.
				this.DialogResult = DialogResult.OK;
			}
		}

		private void CancelButton_Click(object sender, EventArgs e)
		{
			// Close leaves the result other than OK, so the FormClosed handler sets Abort.
			this.Close();
		}

		/// <summary>
		/// Any close but the OK button's (Cancel, the close box) leaves Abort. The dialog result is
		/// read here rather than the close reason, which Mono reports as UserClosing for every close,
		/// and cleared for the next showing, which Mono does not clear.
		/// </summary>
		private void SignupForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			if (!DialogResult.OK.Equals(this.DialogResult))
				this.SelectedAction = SelectedAction.Abort;
			this.DialogResult = DialogResult.None;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null) { this.components.Dispose(); }
			base.Dispose(disposing);
		}

#region Designer generated code
		private IContainer components = null;

		private GroupBox credentialsGroupBox;
		private Label emailLabel;
		private TextBox emailTextBox;
		private Label controlCodeLabel;
		private TextBox controlCodeTextBox;
		private Label passwordLabel;
		private TextBox passwordTextBox;
		private Label confirmPasswordLabel;
		private TextBox confirmPasswordTextBox;
		private Button okButton;
		private Button cancelButton;

		private void InitializeComponent()
		{
			this.credentialsGroupBox = new GroupBox();
			this.emailLabel = new Label();
			this.emailTextBox = new TextBox();
			this.controlCodeLabel = new Label();
			this.controlCodeTextBox = new TextBox();
			this.passwordLabel = new Label();
			this.passwordTextBox = new TextBox();
			this.confirmPasswordLabel = new Label();
			this.confirmPasswordTextBox = new TextBox();
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.credentialsGroupBox.SuspendLayout();
			this.SuspendLayout();
			this.credentialsGroupBox.Controls.Add(this.emailLabel);
			this.credentialsGroupBox.Controls.Add(this.emailTextBox);
			this.credentialsGroupBox.Controls.Add(this.controlCodeLabel);
			this.credentialsGroupBox.Controls.Add(this.controlCodeTextBox);
			this.credentialsGroupBox.Controls.Add(this.passwordLabel);
			this.credentialsGroupBox.Controls.Add(this.passwordTextBox);
			this.credentialsGroupBox.Controls.Add(this.confirmPasswordLabel);
			this.credentialsGroupBox.Controls.Add(this.confirmPasswordTextBox);
			this.credentialsGroupBox.Location = new Point(15, 15);
			this.credentialsGroupBox.Name = "credentialsGroupBox";
			this.credentialsGroupBox.Size = new Size(450, 250);
			this.credentialsGroupBox.TabIndex = 0;
			this.credentialsGroupBox.TabStop = false;
			this.emailLabel.AutoSize = true;
			this.emailLabel.ForeColor = Color.DarkViolet;
			this.emailLabel.Location = new Point(15, 25);
			this.emailLabel.Name = "emailLabel";
			this.emailLabel.Text = "Email";
			this.emailTextBox.Location = new Point(20, 45);
			this.emailTextBox.Name = "emailTextBox";
			this.emailTextBox.Size = new Size(410, 21);
			this.emailTextBox.TabIndex = 1;
			this.controlCodeLabel.AutoSize = true;
			this.controlCodeLabel.ForeColor = Color.DarkViolet;
			this.controlCodeLabel.Location = new Point(15, 80);
			this.controlCodeLabel.Name = "controlCodeLabel";
			this.controlCodeLabel.Text = "Codice di verifica ricevuto per email";
			this.controlCodeTextBox.Location = new Point(20, 100);
			this.controlCodeTextBox.Name = "controlCodeTextBox";
			this.controlCodeTextBox.Size = new Size(410, 21);
			this.controlCodeTextBox.TabIndex = 2;
			this.passwordLabel.AutoSize = true;
			this.passwordLabel.ForeColor = Color.DarkViolet;
			this.passwordLabel.Location = new Point(15, 135);
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Text = "Nuova password";
			this.passwordTextBox.Location = new Point(20, 155);
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.Size = new Size(410, 21);
			this.passwordTextBox.TabIndex = 3;
			this.passwordTextBox.UseSystemPasswordChar = true;
			this.confirmPasswordLabel.AutoSize = true;
			this.confirmPasswordLabel.ForeColor = Color.DarkViolet;
			this.confirmPasswordLabel.Location = new Point(15, 190);
			this.confirmPasswordLabel.Name = "confirmPasswordLabel";
			this.confirmPasswordLabel.Text = "Conferma password";
			this.confirmPasswordTextBox.Location = new Point(20, 210);
			this.confirmPasswordTextBox.Name = "confirmPasswordTextBox";
			this.confirmPasswordTextBox.Size = new Size(410, 21);
			this.confirmPasswordTextBox.TabIndex = 4;
			this.confirmPasswordTextBox.UseSystemPasswordChar = true;
			this.okButton.Font = new Font(this.Font, FontStyle.Bold);
			this.okButton.Location = new Point(395, 280);
			this.okButton.Name = "okButton";
			this.okButton.Size = new Size(70, 23);
			this.okButton.TabIndex = 6;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new EventHandler(this.OkButton_Click);
			this.cancelButton.Location = new Point(315, 280);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new Size(70, 23);
			this.cancelButton.TabIndex = 5;
			this.cancelButton.Text = "Annulla";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new EventHandler(this.CancelButton_Click);
			this.AcceptButton = this.okButton;
			this.ClientSize = new Size(480, 315);
			this.Controls.Add(this.credentialsGroupBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SignupForm";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.TopMost = true;
			this.FormClosed += new FormClosedEventHandler(this.SignupForm_FormClosed);
			this.credentialsGroupBox.ResumeLayout(false);
			this.credentialsGroupBox.PerformLayout();
			this.ResumeLayout(false);
		}
#endregion
	}
}
