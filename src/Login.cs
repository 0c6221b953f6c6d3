using System;
using System.Windows.Forms;

namespace ScreencastRecorder
{
    /// <summary>
    /// Asks for the user name and password. The Login button raises AttemptLogin; the handler
    /// closes the form when the login succeeds, so it stays open after a failed attempt.
    /// </summary>
    public partial class Login : Form
    {
        public delegate void AttemptLoginHandler(Login loginForm);
        public event AttemptLoginHandler AttemptLogin;

        public Login()
        {
            InitializeComponent();
        }

        public String Username
        {
            get { return tbUsername.Text; }
            set { tbUsername.Text = value; }
        }

        public String Password
        {
            get { return tbPassword.Text; }
        }

        private void btLogin_Click(object sender, EventArgs e)
        {
            if (AttemptLogin != null)
                AttemptLogin(this);
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
