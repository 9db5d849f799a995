/*
 * Runs a modal login dialog in which the user picks a local account from a list and either signs
 * in with a password, switches to a second panel to change that password, or picks another action
 * such as help desk, activation codes or password reset. The caller reads the chosen action and
 * the passwords back through the public getters after the dialog closes. Both panels share one OK
 * and one Cancel button, and which panel is visible decides what they do. Choosing a combo entry
 * sets the selected user and its looked-up email, which the change-password check and panel
 * heading read. Use the five-argument constructor, since the parameterless one leaves the user
 * list null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Beans;
using MilleSSO;


namespace LoginDialogs
{
	internal class LoginForm : Form
	{
		/// <summary>
		/// Outcome read by the caller: the button handlers set it before returning OK, and
		/// FormClosed sets Abort when the dialog is closed without one.
		/// </summary>
		private SelectedAction selectedAction;
		public SelectedAction GetSelectedAction() { return this.selectedAction; }
		internal void SetSelectedAction(SelectedAction action) { this.selectedAction = action;}

		private IUser selectedUser;
		public IUser GetSelectedUser() { return this.selectedUser; }
		private void SetSelectedUser(IUser user) { this.selectedUser = user;}

		private string userEmail;
		public string GetUserEmail() { return this.userEmail; }
		private void SetUserEmail(string email) { this.userEmail = email;}

		/// <summary>
		/// Holds the login password, or the old password after a change; actions that need no
		/// password and Abort store an empty string.
		/// </summary>
		private string password;
		public string GetPassword() { return this.password; }
		internal void SetPassword(string value) { this.password = value;}

		/// <summary>
		/// Only a successful change-password submit writes this, so other actions leave whatever it
		/// held before.
		/// </summary>
		private string newPassword;
		public string GetNewPassword() { return this.newPassword; }
		internal void SetNewPassword(string value) { this.newPassword = value;}

		private List<IUser> users;
		private List<IUser> GetUsers() { return this.users; }
		private void SetUsers(List<IUser> value) { this.users = value;}

		/// <summary>
		/// Maps each combo text back to its user for the owner-drawn rows; Dictionary.Add throws if
		/// two users share a display name, so the constructor fails on duplicates.
		/// </summary>
		private Dictionary<string, IUser> usersByDisplayName;
		private Dictionary<string, IUser> GetUsersByDisplayName() { return this.usersByDisplayName; }
		private void SetUsersByDisplayName(Dictionary<string, IUser> value) { this.usersByDisplayName = value;}

		public LoginForm()
		{
			// Created before the controls so the chained five-argument constructor can fill it.
			this.usersByDisplayName = new Dictionary<string, IUser>();
			this.InitializeComponent();
			this.ShowLoginPanel();
		}

		internal void ShowLoginPanel()
		{
			// The designer puts the change panel at x=450; moving both to 0 stacks them, and
			// visibility alone picks which one shows.
			this.loginPanel.Left = 0;
			this.changePasswordPanel.Left = 0;
			// Enter triggers OK on either panel; OkButton_Click checks which panel is visible.
			this.AcceptButton = this.okButton;
			this.loginPanel.Visible = true;
			this.changePasswordPanel.Visible = false;
			this.cancelButton.Text = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(1470612389 ^ 1470614151);
			this.passwordTextBox.Select();
		}

		internal void ShowChangePasswordPanel()
		{
			this.loginPanel.Left = 0;
			this.changePasswordPanel.Left = 0;
			this.AcceptButton = this.okButton;
			this.loginPanel.Visible = false;
			this.changePasswordPanel.Visible = true;
			this.cancelButton.Text = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-62445717 >> 5 ^ -1950243);
			this.oldPasswordTextBox.Select();
			// Heading is a fixed text plus the first name lowercased and then title-cased with the
			// invariant culture, plus the surname uppercased; for example "ABC" and "def" give
			// "Abc" and "DEF". With no selected user both name parts come out empty.
			this.changePasswordGroupBox.Text = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-860266703 >> 6 ^ -13439918) + System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(((IPdsUser) this.GetSelectedUser())?.Nome?.ToLower() ?? string.Empty) + StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-1087048658 ^ -1087046280) + ((IPdsUser) this.GetSelectedUser())?.Cognome?.ToUpper();
		}

		/// <summary>
		/// Items are added in list order, so combo index i always matches users[i];
		/// UpdateSelectedUser and DrawItem both index the list with combo indexes.
		/// </summary>
		public LoginForm(List<IUser> users, IUser selectedUser, string title, string description, string subtitle) : this()
		{
			this.SetUsers(users);

			foreach (IUser user in this.GetUsers())
			{
				string displayName = MilleSSO.MilleSSO.GetFullNameToDisplay(user);
				this.GetUsersByDisplayName().Add(displayName, user);
				this.userComboBox.Items.Add(displayName);
			}
			// Setting the index from -1 raises SelectedIndexChanged, which fills selectedUser. A
			// user missing from the list gives -1, so no event fires and selectedUser stays null.
			// An empty list with a null user sets index 0 on an empty combo, which throws.
			this.userComboBox.SelectedIndex = selectedUser != null ? users.IndexOf(selectedUser) : 0;
			this.titleLabel.Text = title;
			this.descriptionLabel.Text = description;
			this.subtitleLabel.Text = subtitle;
		}

		private void OkButton_Click(object sender, EventArgs e)
		{
			if (this.loginPanel.Visible)
			{
				// A failed check leaves DialogResult unset, so the dialog stays open for another
				// try.
				if (MilleSSO.MilleSSO.DoChecksOnLogin(this.passwordTextBox.Text))
				{
					this.SetSelectedAction(SelectedAction.Login);
					this.SetPassword(this.passwordTextBox.Text);
					this.DialogResult = DialogResult.OK;
				}
				return;
			}
			else if (MilleSSO.MilleSSO.DoChecksOnChangeOrResetPassword(this.GetSelectedUser(), this.GetUserEmail(), false, this.oldPasswordTextBox.Text, this.newPasswordTextBox.Text, this.confirmPasswordTextBox.Text))
			{
				this.SetSelectedAction(SelectedAction.ChangePassword);
				this.SetPassword(this.oldPasswordTextBox.Text);
				this.SetNewPassword(this.newPasswordTextBox.Text);
				this.DialogResult = DialogResult.OK;
			}
		}

		private void CancelButton_Click(object sender, EventArgs e)
		{
			// On the login panel Cancel closes the form, which FormClosed turns into Abort; on the
			// change panel it only goes back to login.
			if (this.loginPanel.Visible)
			{
				this.Close();
				return;
			}

			this.ShowLoginPanel();
		}

		private void ChangePasswordButton_Click(object sender, EventArgs e)
		{
			this.ShowChangePasswordPanel();
		}

		private void HelpDeskButton_Click(object sender, EventArgs e)
		{
			this.SetSelectedAction(SelectedAction.HelpDesk);
			this.SetPassword(string.Empty);
			this.DialogResult = DialogResult.OK;
		}

		private void ActivationCodesButton_Click(object sender, EventArgs e)
		{
			this.SetSelectedAction(SelectedAction.ActivationCodes);
			this.SetPassword(string.Empty);
			this.DialogResult = DialogResult.OK;
		}

		private void SignupLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			this.SetSelectedAction(SelectedAction.Signup);
			this.SetPassword(string.Empty);
			this.DialogResult = DialogResult.OK;
		}

		private void LoginForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Only user-initiated closes are forced through; other close reasons keep whatever
			// Cancel value they had.
			if (e.CloseReason.Equals(CloseReason.UserClosing)) { e.Cancel = false; }
		}

		/// <summary>
		/// Closing with the window's close box or Cancel reports UserClosing and turns into an Abort
		/// with the stored password cleared. Closes caused by setting DialogResult to OK keep the
		/// action chosen before, also under Mono, which reports UserClosing for them too and keeps
		/// the dialog result for the next showing, so it is cleared here.
		/// </summary>
		private void LoginForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Must be read before the reset on the next line.
			bool chosen = DialogResult.OK.Equals(this.DialogResult);
			this.DialogResult = DialogResult.None;
			if (e.CloseReason.Equals(CloseReason.UserClosing) && !chosen)
			{
				this.SetSelectedAction(SelectedAction.Abort);
				this.SetPassword(string.Empty);
				this.DialogResult = DialogResult.Cancel;
			}
		}

		private void UserComboBox_DrawItem(object sender, DrawItemEventArgs e)
		{
			// The combo asks with index -1 when nothing is selected, and then nothing is drawn.
			if (e.Index >= 0)
			{
				string text = this.userComboBox.Items[e.Index].ToString();
				// Inactive users draw gray in the normal font; active ones use the item's colour
				// in a bold copy of the font.
				Color color = MilleSSO.MilleSSOExtensionMethod.IsInactive(this.GetUsersByDisplayName()[text]) ? Color.Gray : e.ForeColor;
				Font font = MilleSSO.MilleSSOExtensionMethod.IsInactive(this.GetUsersByDisplayName()[text]) ? e.Font : new Font(e.Font, FontStyle.Bold);
				// The row matching the selected user shows its Username instead of the display
				// name, and this relies on the combo index matching the users list.
				string displayText = text.Equals(MilleSSO.MilleSSO.GetFullNameToDisplay(this.GetSelectedUser()))
					? ((IPdsUser) this.GetUsers()[e.Index]).Username
					: this.userComboBox.Items[e.Index].ToString();
				e.DrawBackground();
				using (Brush brush = new SolidBrush(color))
				{
					e.Graphics.DrawString(displayText, font, brush, e.Bounds);
				}
				// Only the bold copy made here is disposed; e.Font belongs to the event.
				if (font != e.Font) font.Dispose();
				e.DrawFocusRectangle();
			}
		}

		private void UserComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.UpdateSelectedUser();
			// Focus moves to the password box so the user can type right after picking an account.
			this.passwordTextBox.Select();
		}

		private void ShowPasswordCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			this.passwordTextBox.UseSystemPasswordChar = !this.showPasswordCheckBox.Checked;
		}

		private void ShowNewPasswordsCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			this.oldPasswordTextBox.UseSystemPasswordChar = !this.showNewPasswordsCheckBox.Checked;
			this.newPasswordTextBox.UseSystemPasswordChar = !this.showNewPasswordsCheckBox.Checked;
			this.confirmPasswordTextBox.UseSystemPasswordChar = !this.showNewPasswordsCheckBox.Checked;
		}

		internal void UpdateSelectedUser()
		{
			// If the list is null or the index is out of range, the previous user, email and
			// heading are kept.
			if (this.GetUsers() != null && this.userComboBox.SelectedIndex >= 0 && this.GetUsers().Count > this.userComboBox.SelectedIndex)
			{
				this.SetSelectedUser(this.GetUsers()[this.userComboBox.SelectedIndex]);
				this.SetUserEmail(MilleSSO.MilleSSO.GetSsoEmailFromLocal(this.GetSelectedUser()));
				// The heading takes the first text when no email is found or the user is marked
				// no-cloud, and the second text otherwise.
				this.accountGroupBox.Text = string.IsNullOrWhiteSpace(this.GetUserEmail()) || this.GetSelectedUser().IsNoCloud()
					? StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(unchecked(471954982 + -1390834498) ^ -918877346)
					: StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-1449912320 >> 3 ^ -181237156);
			}
		}

		/// <summary>
		/// A later selection change overwrites this through UpdateSelectedUser.
		/// </summary>
		internal void SetAccountText(string text) {this.accountGroupBox.Text = text;}

		private void ResetPasswordLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			this.SetSelectedAction(SelectedAction.ResetPassword);
			this.SetPassword(string.Empty);
			this.DialogResult = DialogResult.OK;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null) { this.components.Dispose(); }
			base.Dispose(disposing);
		}

#region Designer generated code
		private IContainer components = null;

		private Panel loginPanel;
		private GroupBox accountGroupBox;
		private ComboBox userComboBox;
		private TextBox passwordTextBox;
		private Label passwordLabel;
		private Label userLabel;
		private GroupBox infoGroupBox;
		private Label titleLabel;
		private Label noteLabel;
		private Label subtitleLabel;
		private Label descriptionLabel;
		private PictureBox logoPictureBox;
		private Button activationCodesButton;
		private Button helpDeskButton;
		private Button changePasswordButton;
		private Button okButton;
		private Button cancelButton;
		private CheckBox showPasswordCheckBox;
		private Panel changePasswordPanel;
		private GroupBox changePasswordGroupBox;
		private CheckBox showNewPasswordsCheckBox;
		private TextBox confirmPasswordTextBox;
		private Label confirmPasswordLabel;
		private TextBox oldPasswordTextBox;
		private TextBox newPasswordTextBox;
		private Label newPasswordLabel;
		private Label oldPasswordLabel;
		private LinkLabel resetPasswordLinkLabel;

		/// <summary>
		/// Builds every control and wires its handlers, so it must run before any method that
		/// touches a control. The user combo is owner-drawn and list-only, and the three password
		/// boxes start masked until their check boxes are ticked.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(LoginForm));
			this.loginPanel = new Panel();
			this.infoGroupBox = new GroupBox();
			this.activationCodesButton = new Button();
			this.helpDeskButton = new Button();
			this.changePasswordButton = new Button();
			this.logoPictureBox = new PictureBox();
			this.noteLabel = new Label();
			this.subtitleLabel = new Label();
			this.descriptionLabel = new Label();
			this.titleLabel = new Label();
			this.accountGroupBox = new GroupBox();
			this.resetPasswordLinkLabel = new LinkLabel();
			this.showPasswordCheckBox = new CheckBox();
			this.userComboBox = new ComboBox();
			this.passwordTextBox = new TextBox();
			this.passwordLabel = new Label();
			this.userLabel = new Label();
			this.changePasswordPanel = new Panel();
			this.changePasswordGroupBox = new GroupBox();
			this.showNewPasswordsCheckBox = new CheckBox();
			this.confirmPasswordTextBox = new TextBox();
			this.confirmPasswordLabel = new Label();
			this.oldPasswordTextBox = new TextBox();
			this.newPasswordTextBox = new TextBox();
			this.newPasswordLabel = new Label();
			this.oldPasswordLabel = new Label();
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.loginPanel.SuspendLayout();
			this.infoGroupBox.SuspendLayout();
			((ISupportInitialize)this.logoPictureBox).BeginInit();
			this.accountGroupBox.SuspendLayout();
			this.changePasswordPanel.SuspendLayout();
			this.changePasswordGroupBox.SuspendLayout();
			this.SuspendLayout();
			this.loginPanel.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
			this.loginPanel.Controls.Add(this.infoGroupBox);
			this.loginPanel.Controls.Add(this.accountGroupBox);
			this.loginPanel.Location = new Point(0, 0);
			this.loginPanel.Margin = new Padding(4, 3, 4, 3);
			this.loginPanel.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-1519591651 ^ -1519592475);
			this.loginPanel.Size = new Size(480, 350);
			this.loginPanel.TabIndex = 16;
			this.infoGroupBox.Controls.Add(this.activationCodesButton);
			this.infoGroupBox.Controls.Add(this.helpDeskButton);
			this.infoGroupBox.Controls.Add(this.changePasswordButton);
			this.infoGroupBox.Controls.Add(this.logoPictureBox);
			this.infoGroupBox.Controls.Add(this.noteLabel);
			this.infoGroupBox.Controls.Add(this.subtitleLabel);
			this.infoGroupBox.Controls.Add(this.descriptionLabel);
			this.infoGroupBox.Controls.Add(this.titleLabel);
			this.infoGroupBox.Location = new Point(15, 150);
			this.infoGroupBox.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(1718912189 ^ 1718914401);
			this.infoGroupBox.Size = new Size(450, 190);
			this.infoGroupBox.TabIndex = 24;
			this.infoGroupBox.TabStop = false;
			this.activationCodesButton.Font = new Font(StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(unchecked(-718094601 + -2109797696) ^ 1467075847), 8f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.activationCodesButton.Location = new Point(300, 150);
			this.activationCodesButton.Margin = new Padding(4, 3, 4, 3);
			this.activationCodesButton.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(1546774525 ^ 1546776083);
			this.activationCodesButton.Size = new Size(119, 23);
			this.activationCodesButton.TabIndex = 4;
			this.activationCodesButton.Text = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(unchecked(-(-1678323173)) ^ 1678321643);
			this.activationCodesButton.UseVisualStyleBackColor = true;
			this.activationCodesButton.Click += new EventHandler(this.ActivationCodesButton_Click);
			this.helpDeskButton.Font = new Font(StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(381225090 ^ 381226034), 8f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.helpDeskButton.Location = new Point(170, 150);
			this.helpDeskButton.Margin = new Padding(4, 3, 4, 3);
			this.helpDeskButton.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(1382105805 ^ -900193065 ^ -1741067220);
			this.helpDeskButton.Size = new Size(119, 23);
			this.helpDeskButton.TabIndex = 3;
			this.helpDeskButton.Text = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-200500361 ^ -200503005);
			this.helpDeskButton.UseVisualStyleBackColor = true;
			this.helpDeskButton.Click += new EventHandler(this.HelpDeskButton_Click);
			this.changePasswordButton.Font = new Font(StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(185923390 ^ 185922446), 8f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.changePasswordButton.Location = new Point(40, 150);
			this.changePasswordButton.Margin = new Padding(4, 3, 4, 3);
			this.changePasswordButton.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-2084369410 ^ -2084372096);
			this.changePasswordButton.Size = new Size(119, 23);
			this.changePasswordButton.TabIndex = 2;
			this.changePasswordButton.Text = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(1510829568 ^ 1510827156);
			this.changePasswordButton.UseVisualStyleBackColor = true;
			this.changePasswordButton.Click += new EventHandler(this.ChangePasswordButton_Click);
			this.logoPictureBox.Image = MilleSSO.Properties.Resources.MILLE;
			this.logoPictureBox.Location = new Point(16, 74);
			this.logoPictureBox.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(381225090 ^ 381223476);
			this.logoPictureBox.Size = new Size(36, 35);
			this.logoPictureBox.SizeMode = PictureBoxSizeMode.Zoom;
			this.logoPictureBox.TabIndex = 4;
			this.logoPictureBox.TabStop = false;
			this.noteLabel.AutoSize = true;
			this.noteLabel.Font = new Font(StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(114005219 ^ 114004051), 8.25f, FontStyle.Italic, GraphicsUnit.Point, ((byte)(0)));
			this.noteLabel.Location = new Point(24, 115);
			this.noteLabel.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(497101409 ^ 497098929);
			this.noteLabel.Size = new Size(403, 14);
			this.noteLabel.TabIndex = 3;
			this.noteLabel.Text = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-1087048658 ^ -1087045938);
			this.subtitleLabel.AutoSize = true;
			this.subtitleLabel.Font = new Font(StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-891766677 ^ -891765541), 11.5f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.subtitleLabel.ForeColor = Color.DarkBlue;
			this.subtitleLabel.Location = new Point(58, 90);
			this.subtitleLabel.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-1001168397 ^ -1001166219);
			this.subtitleLabel.Size = new Size(211, 19);
			this.subtitleLabel.TabIndex = 2;
			this.subtitleLabel.Text = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-1403987891 ^ -1403989009);
			this.descriptionLabel.AutoSize = true;
			this.descriptionLabel.Font = new Font(StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(unchecked(-(-646408240)) ^ 646409344), 11.5f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.descriptionLabel.ForeColor = Color.DarkBlue;
			this.descriptionLabel.Location = new Point(12, 52);
			this.descriptionLabel.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(1913452973 >> 2 ^ 478361009);
			this.descriptionLabel.Size = new Size(267, 19);
			this.descriptionLabel.TabIndex = 1;
			this.descriptionLabel.Text = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(~543729322 ^ -543731033);
			this.titleLabel.AutoSize = true;
			this.titleLabel.Font = new Font(StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(~1189793533 ^ -1189792334), 22f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.titleLabel.ForeColor = Color.DarkBlue;
			this.titleLabel.Location = new Point(10, 23);
			this.titleLabel.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(932365229 ^ 932368273);
			this.titleLabel.Size = new Size(136, 35);
			this.titleLabel.TabIndex = 0;
			this.titleLabel.Text = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-1022524599 ^ -1022521569);
			this.accountGroupBox.Controls.Add(this.resetPasswordLinkLabel);
			this.accountGroupBox.Controls.Add(this.showPasswordCheckBox);
			this.accountGroupBox.Controls.Add(this.userComboBox);
			this.accountGroupBox.Controls.Add(this.passwordTextBox);
			this.accountGroupBox.Controls.Add(this.passwordLabel);
			this.accountGroupBox.Controls.Add(this.userLabel);
			this.accountGroupBox.Font = new Font(StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(~1189793533 ^ -1189792334), 8.75f, FontStyle.Italic, GraphicsUnit.Point, ((byte)(0)));
			this.accountGroupBox.Location = new Point(15, 15);
			this.accountGroupBox.Margin = new Padding(4, 3, 4, 3);
			this.accountGroupBox.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(674796978 >> 3 ^ 84352732);
			this.accountGroupBox.Padding = new Padding(4, 3, 4, 3);
			this.accountGroupBox.Size = new Size(450, 120);
			this.accountGroupBox.TabIndex = 23;
			this.accountGroupBox.TabStop = false;
			this.accountGroupBox.Text = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-2084369410 ^ -2084371900);
			this.resetPasswordLinkLabel.AutoSize = true;
			this.resetPasswordLinkLabel.Location = new Point(297, 87);
			this.resetPasswordLinkLabel.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(997400160 ^ 997397022);
			this.resetPasswordLinkLabel.Size = new Size(126, 15);
			this.resetPasswordLinkLabel.TabIndex = 26;
			this.resetPasswordLinkLabel.TabStop = true;
			this.resetPasswordLinkLabel.Text = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(1382105805 ^ -900193065 ^ -1741067628);
			this.resetPasswordLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.ResetPasswordLink_LinkClicked);
			this.showPasswordCheckBox.AutoSize = true;
			this.showPasswordCheckBox.Location = new Point(113, 87);
			this.showPasswordCheckBox.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-1403987891 ^ -1403988745);
			this.showPasswordCheckBox.Size = new Size(109, 19);
			this.showPasswordCheckBox.TabIndex = 25;
			this.showPasswordCheckBox.Text = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(18955254 ^ 18955342);
			this.showPasswordCheckBox.UseVisualStyleBackColor = true;
			this.showPasswordCheckBox.CheckedChanged += new EventHandler(this.ShowPasswordCheckBox_CheckedChanged);
			this.userComboBox.DrawMode = DrawMode.OwnerDrawFixed;
			this.userComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.userComboBox.Font = new Font(StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(~650843698 ^ -650842755), 8.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.userComboBox.FormattingEnabled = true;
			this.userComboBox.Location = new Point(103, 25);
			this.userComboBox.Margin = new Padding(4, 3, 4, 3);
			this.userComboBox.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(1540004360 >> 3 ^ 192503709);
			this.userComboBox.Size = new Size(327, 22);
			this.userComboBox.TabIndex = 0;
			this.userComboBox.DrawItem += new DrawItemEventHandler(this.UserComboBox_DrawItem);
			this.userComboBox.SelectedIndexChanged += new EventHandler(this.UserComboBox_SelectedIndexChanged);
			this.passwordTextBox.Font = new Font(StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-200500361 ^ -200499257), 8.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.passwordTextBox.Location = new Point(103, 60);
			this.passwordTextBox.Margin = new Padding(4, 3, 4, 3);
			this.passwordTextBox.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(unchecked(-2037524693 - 1068117013) ^ 1189323562);
			this.passwordTextBox.Size = new Size(327, 21);
			this.passwordTextBox.TabIndex = 1;
			this.passwordTextBox.UseSystemPasswordChar = true;
			this.passwordLabel.AutoSize = true;
			this.passwordLabel.Font = new Font(StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(1470612389 ^ 1470613269), 8.75f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.passwordLabel.ForeColor = Color.DarkViolet;
			this.passwordLabel.Location = new Point(13, 63);
			this.passwordLabel.Margin = new Padding(4, 0, 4, 0);
			this.passwordLabel.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(434685067 ^ 434687175);
			this.passwordLabel.Size = new Size(68, 15);
			this.passwordLabel.TabIndex = 24;
			this.passwordLabel.Text = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-485915451 ^ -485914583);
			this.userLabel.AutoSize = true;
			this.userLabel.Font = new Font(StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-308043983 ^ -308044927), 8.75f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.userLabel.ForeColor = Color.DarkViolet;
			this.userLabel.Location = new Point(13, 28);
			this.userLabel.Margin = new Padding(4, 0, 4, 0);
			this.userLabel.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(386307673 ^ 386308955);
			this.userLabel.Size = new Size(82, 15);
			this.userLabel.TabIndex = 23;
			this.userLabel.Text = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-1976042454 ^ -1976045256);
			this.changePasswordPanel.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
			this.changePasswordPanel.Controls.Add(this.changePasswordGroupBox);
			this.changePasswordPanel.Location = new Point(450, 0);
			this.changePasswordPanel.Margin = new Padding(4, 3, 4, 3);
			this.changePasswordPanel.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-484774196 ^ -484776990);
			this.changePasswordPanel.Size = new Size(480, 350);
			this.changePasswordPanel.TabIndex = 31;
			this.changePasswordGroupBox.Controls.Add(this.showNewPasswordsCheckBox);
			this.changePasswordGroupBox.Controls.Add(this.confirmPasswordTextBox);
			this.changePasswordGroupBox.Controls.Add(this.confirmPasswordLabel);
			this.changePasswordGroupBox.Controls.Add(this.oldPasswordTextBox);
			this.changePasswordGroupBox.Controls.Add(this.newPasswordTextBox);
			this.changePasswordGroupBox.Controls.Add(this.newPasswordLabel);
			this.changePasswordGroupBox.Controls.Add(this.oldPasswordLabel);
			this.changePasswordGroupBox.Font = new Font(StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(unchecked(-75326160 + 1900862270) ^ 1825537246), 8.75f, FontStyle.Italic, GraphicsUnit.Point, ((byte)(0)));
			this.changePasswordGroupBox.Location = new Point(26, 12);
			this.changePasswordGroupBox.Margin = new Padding(4, 3, 4, 3);
			this.changePasswordGroupBox.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-343818093 << 4 ^ -1206123404);
			this.changePasswordGroupBox.Padding = new Padding(4, 3, 4, 3);
			this.changePasswordGroupBox.Size = new Size(430, 282);
			this.changePasswordGroupBox.TabIndex = 24;
			this.changePasswordGroupBox.TabStop = false;
			this.changePasswordGroupBox.Text = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(427351127 ^ 427348237);
			this.showNewPasswordsCheckBox.AutoSize = true;
			this.showNewPasswordsCheckBox.Location = new Point(37, 92);
			this.showNewPasswordsCheckBox.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(427351127 ^ 427348267);
			this.showNewPasswordsCheckBox.Size = new Size(109, 19);
			this.showNewPasswordsCheckBox.TabIndex = 28;
			this.showNewPasswordsCheckBox.Text = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(165129712 ^ 165128776);
			this.showNewPasswordsCheckBox.UseVisualStyleBackColor = true;
			this.showNewPasswordsCheckBox.CheckedChanged += new EventHandler(this.ShowNewPasswordsCheckBox_CheckedChanged);
			this.confirmPasswordTextBox.Font = new Font(StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(unchecked(-(548682972)) ^ -548681836), 8.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.confirmPasswordTextBox.Location = new Point(30, 245);
			this.confirmPasswordTextBox.Margin = new Padding(4, 3, 4, 3);
			this.confirmPasswordTextBox.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-500219054 ^ -500218850);
			this.confirmPasswordTextBox.Size = new Size(384, 21);
			this.confirmPasswordTextBox.TabIndex = 7;
			this.confirmPasswordTextBox.UseSystemPasswordChar = true;
			this.confirmPasswordLabel.AutoSize = true;
			this.confirmPasswordLabel.Font = new Font(StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(unchecked(-(548682972)) ^ -548681836), 8.75f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.confirmPasswordLabel.ForeColor = Color.DarkViolet;
			this.confirmPasswordLabel.Location = new Point(10, 220);
			this.confirmPasswordLabel.Margin = new Padding(4, 0, 4, 0);
			this.confirmPasswordLabel.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-1296966736 ^ -1296966446);
			this.confirmPasswordLabel.Size = new Size(163, 15);
			this.confirmPasswordLabel.TabIndex = 27;
			this.confirmPasswordLabel.Text = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-891766677 ^ -891767349);
			this.oldPasswordTextBox.Font = new Font(StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(~-2079034661 ^ 2079033748), 8.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.oldPasswordTextBox.Location = new Point(30, 65);
			this.oldPasswordTextBox.Margin = new Padding(4, 3, 4, 3);
			this.oldPasswordTextBox.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-684698633 ^ -684696029);
			this.oldPasswordTextBox.Size = new Size(384, 21);
			this.oldPasswordTextBox.TabIndex = 5;
			this.oldPasswordTextBox.UseSystemPasswordChar = true;
			this.newPasswordTextBox.Font = new Font(StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-613769386 ^ -613770266), 8.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.newPasswordTextBox.Location = new Point(30, 175);
			this.newPasswordTextBox.Margin = new Padding(4, 3, 4, 3);
			this.newPasswordTextBox.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-860266703 >> 6 ^ -13440874);
			this.newPasswordTextBox.Size = new Size(384, 21);
			this.newPasswordTextBox.TabIndex = 6;
			this.newPasswordTextBox.UseSystemPasswordChar = true;
			this.newPasswordLabel.AutoSize = true;
			this.newPasswordLabel.Font = new Font(StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(~174271534 ^ -174270623), 8.75f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.newPasswordLabel.ForeColor = Color.DarkViolet;
			this.newPasswordLabel.Location = new Point(10, 150);
			this.newPasswordLabel.Margin = new Padding(4, 0, 4, 0);
			this.newPasswordLabel.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(523594798 ^ 523592238);
			this.newPasswordLabel.Size = new Size(105, 15);
			this.newPasswordLabel.TabIndex = 24;
			this.newPasswordLabel.Text = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(1053111083 >> 3 ^ 131640889);
			this.oldPasswordLabel.AutoSize = true;
			this.oldPasswordLabel.Font = new Font(StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-551525449 ^ 864226522 ^ -324834339), 8.75f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.oldPasswordLabel.ForeColor = Color.DarkViolet;
			this.oldPasswordLabel.Location = new Point(10, 40);
			this.oldPasswordLabel.Margin = new Padding(4, 0, 4, 0);
			this.oldPasswordLabel.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(1425903086 ^ 1425900536);
			this.oldPasswordLabel.Size = new Size(120, 15);
			this.oldPasswordLabel.TabIndex = 23;
			this.oldPasswordLabel.Text = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-2014200635 ^ -2014203159);
			this.okButton.Font = new Font(StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(unchecked(752439353 - 1868403477) ^ -1115965036), 8.75f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.okButton.Location = new Point(400, 365);
			this.okButton.Margin = new Padding(4, 3, 4, 3);
			this.okButton.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(~650843698 ^ -650842765);
			this.okButton.Size = new Size(70, 23);
			this.okButton.TabIndex = 9;
			this.okButton.Text = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(~1845256598 ^ -1845257563);
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new EventHandler(this.OkButton_Click);
			this.cancelButton.Font = new Font(StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-2014200635 ^ -2014201739), 8.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.cancelButton.Location = new Point(320, 365);
			this.cancelButton.Margin = new Padding(4, 3, 4, 3);
			this.cancelButton.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(141485791 ^ 141484555);
			this.cancelButton.Size = new Size(70, 23);
			this.cancelButton.TabIndex = 8;
			this.cancelButton.Text = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(1510829568 ^ 1510827810);
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new EventHandler(this.CancelButton_Click);
			this.AutoScaleDimensions = new SizeF(7f, 15f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(484, 401);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.changePasswordPanel);
			this.Controls.Add(this.loginPanel);
			this.Font = new Font(StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(1913452973 >> 2 ^ 478362331), 8.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.Icon = ((Icon)(resources.GetObject(StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(~-1609586945 ^ 1609585056))));
			this.Location = new Point(440, 0);
			this.Margin = new Padding(4, 3, 4, 3);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(-1022524599 ^ -1022522083);
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = StringDecoder.x58bXxpOWaDUFH5FRKH.mk2pcqVlXu(1532063550 ^ -1427537527 ^ -239540633);
			this.TopMost = true;
			this.FormClosing += new FormClosingEventHandler(this.LoginForm_FormClosing);
			this.FormClosed += new FormClosedEventHandler(this.LoginForm_FormClosed);
			this.loginPanel.ResumeLayout(false);
			this.infoGroupBox.ResumeLayout(false);
			this.infoGroupBox.PerformLayout();
			((ISupportInitialize)this.logoPictureBox).EndInit();
			this.accountGroupBox.ResumeLayout(false);
			this.accountGroupBox.PerformLayout();
			this.changePasswordPanel.ResumeLayout(false);
			this.changePasswordGroupBox.ResumeLayout(false);
			this.changePasswordGroupBox.PerformLayout();
			this.ResumeLayout(false);
		}
#endregion
	}
}
