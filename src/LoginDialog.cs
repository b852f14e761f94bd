namespace Patcher
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class LoginDialog : Form
    {
        private Button btnCancel;
        private Button btnOK;
        private Label lblLogin;
        private Label lblPassword;
        public string login;
        public string password;
        private TextBox txtLogin;
        private TextBox txtPassword;

        public LoginDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Fills the fields only on OK. After Cancel they keep their previous values, which are
        /// null on a new dialog.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            this.login = this.txtLogin.Text;
            this.password = this.txtPassword.Text;
        }

        private void InitializeComponent()
        {
            this.lblLogin = new Label();
            this.txtLogin = new TextBox();
            this.lblPassword = new Label();
            this.txtPassword = new TextBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            base.SuspendLayout();
            this.lblLogin.AutoSize = true;
            this.lblLogin.Location = new Point(12, 15);
            this.lblLogin.Name = "lblLogin";
            this.lblLogin.Text = "Jméno:";
            this.txtLogin.Location = new Point(80, 12);
            this.txtLogin.Name = "txtLogin";
            this.txtLogin.Size = new Size(180, 20);
            this.txtLogin.TabIndex = 0;
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new Point(12, 41);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Text = "Heslo:";
            this.txtPassword.Location = new Point(80, 38);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new Size(180, 20);
            this.txtPassword.TabIndex = 1;
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(104, 70);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(185, 70);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Zrušit";
            base.AcceptButton = this.btnOK;
            base.CancelButton = this.btnCancel;
            base.ClientSize = new Size(272, 105);
            base.Controls.Add(this.btnCancel);
            base.Controls.Add(this.btnOK);
            base.Controls.Add(this.txtPassword);
            base.Controls.Add(this.lblPassword);
            base.Controls.Add(this.txtLogin);
            base.Controls.Add(this.lblLogin);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "LoginDialog";
            base.StartPosition = FormStartPosition.CenterScreen;
            base.Text = "Přihlášení k proxy serveru";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
