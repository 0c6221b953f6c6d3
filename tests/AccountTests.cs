/*
 * Drives the main form's account links and checks both the form's state and what the test site
 * records. Each test runs inside Ui.Run, gets an account from Ui.Account, builds a MainForm with
 * Ui.Main, then clicks links by calling their handlers through Ui.Call and reads controls by name.
 * Actions for dialogs are set up with Ui.Expect and Ui.Answer before the click that opens them.
 * Persistor's stored user name, hash and token are set to arrange a case and read to check it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Xunit;
using static ScreencastRecorder.Persistence;

namespace ScreencastRecorder.Tests
{
    public class AccountTests
    {
        /// <summary>
        /// Logged in means the Logout link shows and the Login link is hidden.
        /// </summary>
        static bool LoggedIn(MainForm main)
        {
            return Ui.Get<LinkLabel>(main, "lLogout").Visible && !Ui.Get<LinkLabel>(main, "lLogin").Visible;
        }

        [Fact]
        public void LogInClosesTheFormAndShowsTheUser()
        {
            Ui.Run(() =>
            {
                string name = Ui.Account();
                MainForm main = Ui.Main();
                Ui.LogIn(main, name);

                Assert.Equal("You are logged in as " + name, Ui.Get<Label>(main, "lInfo").Text);
                Assert.True(LoggedIn(main) && Ui.Get<LinkLabel>(main, "lWebsite").Visible);
                Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is Login);
                // The site accepts the stored hash and token for this name, so the login saved the
                // ones the site issued.
                Assert.True(new Website().VerifyPd(name, Persistor.Hash, Persistor.Token));
            });
        }

        [Fact]
        public void AWrongPasswordShowsTheSitesMessageAndKeepsTheFormOpen()
        {
            Ui.Run(() =>
            {
                string name = Ui.Account();
                MainForm main = Ui.Main();
                // Set up before the click below: the first Login gets a wrong password, the
                // message is answered with OK, and the Login still showing is then cancelled.
                Ui.Expect<Login>(l => Ui.Fill(l, name, "wrong"));
                Ui.Answer("OK");
                Ui.Expect<Login>(l => Ui.Press(l, "Cancel"));
                Ui.Call(main, "lLogin_LinkClicked", null, null);

                Assert.Equal("The user name or password is not right.", Ui.Messages.Single());
                Assert.False(LoggedIn(main));
                Assert.Equal("", Persistor.Token);
            });
        }

        [Fact]
        public void AClientIdTheSiteNoLongerKnowsIsReplacedAndTheLoginStillSucceeds()
        {
            Ui.Run(() =>
            {
                string name = Ui.Account();
                // A hash the site does not know; the login must replace it and show no message.
                Persistor.Hash = "forgotten";
                MainForm main = Ui.Main();
                Ui.LogIn(main, name);

                Assert.True(LoggedIn(main));
                Assert.NotEqual("forgotten", Persistor.Hash);
                Assert.Empty(Ui.Messages);
            });
        }

        [Fact]
        public void LogOutClearsTheTokenAndTheNameFillsTheNextLogin()
        {
            Ui.Run(() =>
            {
                string name = Ui.Account();
                MainForm main = Ui.Main();
                Ui.LogIn(main, name);

                Ui.Call(main, "lLogout_LinkClicked", null, null);
                Assert.Equal("", Persistor.Token);
                Assert.False(LoggedIn(main));

                // The Login opened after logout is expected to hold the last user name.
                Ui.Expect<Login>(l =>
                {
                    Assert.Equal(name, l.Username);
                    Ui.Press(l, "Cancel");
                });
                Ui.Call(main, "lLogin_LinkClicked", null, null);
            });
        }

        [Fact]
        public void CreateAccountOpensThePageWhoseFormAddsAnAccountThatCanLogIn()
        {
            Ui.Run(() =>
            {
                MainForm main = Ui.Main();
                Ui.Call(main, "lCreateAccount_LinkClicked", null, null);
                string page = Ui.LastOpened();
                Assert.Equal("http://clipvault.example/accounts/newaccount", page);
                Assert.Contains("<form method=\"post\"", new WebClient().DownloadString(page));

                // Eight hex digits of a new Guid give a fresh name on each run.
                string name = "new" + Guid.NewGuid().ToString("N").Substring(0, 8);
                // Posts the page's form directly, as a browser submitting it would.
                new WebClient().UploadValues(page, new System.Collections.Specialized.NameValueCollection { { "username", name }, { "password", "pw" } });
                Ui.LogIn(main, name, "pw");
                Assert.True(LoggedIn(main));
            });
        }

        [Fact]
        public void GoToWebsiteOpensAQuickLoginThatTheSiteAcceptsOnce()
        {
            Ui.Run(() =>
            {
                string name = Ui.Account();
                MainForm main = Ui.Main();
                Ui.LogIn(main, name);
                Ui.Call(main, "lWebsite_LinkClicked", null, null);

                string link = Ui.LastOpened();
                // The stored hash must sit in the path and the link must end in action 2.
                Assert.Matches("^http://clipvault.example/clients/doql/[0-9a-f]+/" + Persistor.Hash + "/[0-9a-f]+/2$", link);
                Assert.Contains("Signed in as " + name + ", action 2", new WebClient().DownloadString(link));
                // A second use of the same link is refused with 403 Forbidden.
                WebException refused = Assert.Throws<WebException>(() => new WebClient().DownloadString(link));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);
            });
        }

        [Fact]
        public void ARefusedTokenOpensNoWebsiteAndFailsTheCheck()
        {
            Ui.Run(() =>
            {
                string name = Ui.Account();
                // Stored values alone make the form show the logged-in links below, though the
                // site never issued this token.
                Persistor.UserName = name;
                Persistor.Hash = new Website().GetClientId();
                Persistor.Token = "stale";
                MainForm main = Ui.Main();
                Assert.True(LoggedIn(main));

                Ui.Call(main, "lWebsite_LinkClicked", null, null);
                // After 500 ms, no file must exist at Ui.Opened, so nothing was opened.
                Ui.Wait(500);
                Assert.False(File.Exists(Ui.Opened));
                Assert.False(new Website().VerifyPd(name, Persistor.Hash, "stale"));
            });
        }

        [Fact]
        public void TheSiteSeesTheProgramsVersionAtStart()
        {
            Ui.Run(() =>
            {
                string checkins = Path.Combine(Ui.SiteData, "checkins.txt");
                // Counts existing lines first, so only the lines this start adds are compared:
                // with 3 before, exactly one line must follow them and it must be the version.
                int before = File.Exists(checkins) ? File.ReadAllLines(checkins).Length : 0;
                Ui.Main();
                Assert.Equal(new[] { Application.ProductVersion }, File.ReadAllLines(checkins).Skip(before));
            });
        }
    }
}
