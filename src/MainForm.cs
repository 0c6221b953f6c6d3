/*
 * Shows recorded screencasts in a grid, records new ones, and keeps a persisted list of unsaved
 * recording files so they can be recovered at the next start. Each cast is a ScreenCast in the
 * BindingSource bs, which feeds the grid. Any change to bs is followed by UpdateUnsavedFiles,
 * which rewrites the persisted list from it. Grid link clicks lead to title editing, deletion,
 * preview, save or upload, and uploads first pass through CheckLogin. Login state comes from the
 * persisted user name, client hash and token, and is re-checked with the website before uploads
 * and site navigation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using static ScreencastRecorder.Persistence;
using System.IO;
using System.Diagnostics;


namespace ScreencastRecorder
{
    public partial class MainForm : Form, IPreviewCreator
    {
        /// <summary>
        /// Backing list of ScreenCast objects for the grid, and the single source for the
        /// unsaved-file list and the close-time check.
        /// </summary>
        BindingSource bs = new BindingSource();
        /// <summary>
        /// Holds the most recent Preview form opened through ShowPreview; each call replaces it.
        /// </summary>
        private Preview prvw;

        private LoginStates loginState = LoginStates.NotLoggedIn;

        public MainForm()
        {
            // Registers this form as the IPreviewCreator that PreviewHolder hands out, so preview
            // requests end in ShowPreview below.
            InitializeComponent();
            PreviewHolder.SetPreviewer(this);
        }

        /// <summary>
        /// InitDatagrid must run before CheckForRecoverableFiles, because it types the
        /// BindingSource and binds the grid before any recovered cast is added.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            InitDatagrid();
            ManageLoginState();
            CheckForRecoverableFiles();
            CheckIn();
        }

        /// <summary>
        /// Rebuilds a cast for each path in the persisted semicolon list that still exists on disk,
        /// numbering them "Recovered 1", "Recovered 2" and so on, all unsaved.
        /// </summary>
        private void CheckForRecoverableFiles()
        {
            String s = Persistor.UnsavedFiles;
            
            if (s != "")
            {
                char[] tokens = { ';' };
                // The stored list ends with ';', so "a;b;" splits into "a", "b" and an empty
                // entry, which File.Exists rejects.
                String[] files = s.Split(tokens);
                // The counter advances only for files that exist, so numbering has no gaps when
                // some paths are missing.
                int i = 1;

                foreach (String f in files)
                    if (File.Exists(f))
                    {
                        bs.Add(new ScreenCast("Recovered " + i,
                            "Recovered " + i,
                            false,
                            f,
                            DateTime.Now));
                        i++;
                    }
            }

            // Rewrites the persisted list from bs, which drops paths whose files no longer exist.
            UpdateUnsavedFiles();
        }

        /// <summary>
        /// Counts as logged in only when user name, hash and token are all non-empty; the server is
        /// not asked here, which is what LoginStillValid is for.
        /// </summary>
        private void ManageLoginState()
        {
            if (Persistor.UserName != "" && Persistor.Hash != "" && Persistor.Token != "")
                loginState = LoginStates.LoggedIn;
            else
                loginState = LoginStates.NotLoggedIn;

            SetLoginUI();
        }

        /// <summary>
        /// Logged in shows the user line, Logout and the website link; logged out shows Login and
        /// Create Account instead.
        /// </summary>
        private void SetLoginUI()
        {
            if (loginState == LoginStates.LoggedIn)
            {
                lInfo.Text = "You are logged in as " + Persistor.UserName;
                lInfo.Visible = true;
                lLogout.Visible = true;
                lLogin.Visible = false;
                lCreateAccount.Visible = false;
                lWebsite.Visible = true;
            }
            else
            {
                lInfo.Text = "";
                lInfo.Visible = false;
                lLogout.Visible = false;
                lLogin.Visible = true;
                lCreateAccount.Visible = true;
                lWebsite.Visible = false;
            }
        }

        private void InitDatagrid()
        {
            // Turned off so the grid shows only the six columns built below, not one per
            // ScreenCast property.
            grdCasts.AutoGenerateColumns = false;
            grdCasts.SelectionMode = DataGridViewSelectionMode.FullRowSelect;

            DataGridViewLinkColumn title = new DataGridViewLinkColumn();
            // Mono sets a link column's link properties only on a column already in its grid.
            grdCasts.Columns.Add(title);
            title.DataPropertyName = "title";
            title.Name = "Title";
            title.LinkBehavior = LinkBehavior.HoverUnderline;
            title.ToolTipText = "Click to edit or view full title and description";
            title.TrackVisitedState = false;
            title.ReadOnly = true;
            title.Resizable = DataGridViewTriState.False;

            DataGridViewTextBoxColumn created = new DataGridViewTextBoxColumn();
            created.ReadOnly = true;
            created.Name = "Created";
            created.DataPropertyName = "created";
            created.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            created.Resizable = DataGridViewTriState.False;
            grdCasts.Columns.Add(created);

            DataGridViewLinkColumn delete = new DataGridViewLinkColumn();
            grdCasts.Columns.Add(delete);
            delete.DataPropertyName = "";
            delete.Text = "Delete";
            delete.UseColumnTextForLinkValue = true;
            delete.Name = "Delete";
            delete.LinkBehavior = LinkBehavior.HoverUnderline;
            delete.ToolTipText = "Click to delete screen cast.";
            delete.TrackVisitedState = false;
            delete.ReadOnly = true;
            delete.Resizable = DataGridViewTriState.False;

            DataGridViewLinkColumn upload = new DataGridViewLinkColumn();
            grdCasts.Columns.Add(upload);
            upload.DataPropertyName = "";
            upload.Text = "Upload";
            upload.UseColumnTextForLinkValue = true;
            upload.Name = "Upload";
            upload.LinkBehavior = LinkBehavior.HoverUnderline;
            upload.ToolTipText = "Click to upload to clipvault.example";
            upload.TrackVisitedState = false;
            upload.ReadOnly = true;
            upload.Resizable = DataGridViewTriState.False;

            DataGridViewLinkColumn preview = new DataGridViewLinkColumn();
            grdCasts.Columns.Add(preview);
            preview.DataPropertyName = "";
            preview.Text = "Preview";
            preview.UseColumnTextForLinkValue = true;
            preview.Name = "Preview";
            preview.LinkBehavior = LinkBehavior.HoverUnderline;
            preview.ToolTipText = "Click to preview screen cast.";
            preview.TrackVisitedState = false;
            preview.ReadOnly = true;
            preview.Resizable = DataGridViewTriState.False;

            DataGridViewLinkColumn save = new DataGridViewLinkColumn();
            grdCasts.Columns.Add(save);
            save.DataPropertyName = "";
            save.Text = "Save";
            save.UseColumnTextForLinkValue = true;
            save.Name = "Save";
            save.LinkBehavior = LinkBehavior.HoverUnderline;
            save.ToolTipText = "Click to Save screen cast.";
            save.TrackVisitedState = false;
            save.ReadOnly = true;
            save.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            save.Resizable = DataGridViewTriState.False;

            // Typed from the start, so that the columns find their properties before the first
            // cast is added.
            bs.DataSource = typeof(ScreenCast);
            grdCasts.DataSource = bs;
            grdCasts.CellClick += new DataGridViewCellEventHandler(grdCasts_CellClick);
            grdCasts.CellFormatting += new DataGridViewCellFormattingEventHandler(grdCasts_CellFormatting);

            // Runs after binding, so the four action and time columns are sized to their real cell
            // contents before their modes are fixed below.
            SetColumnSizes();

            // Mono's fill leaves columns sized by ColumnHeader out of the width it shares out, so
            // these two keep the width that mode gave them as a fixed one.
            created.AutoSizeMode = save.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;

            // Set last, once the other columns have fixed widths, so Title takes whatever width is
            // left.
            title.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        }

        /// <summary>
        /// Indices 1 to 4 are Created, Delete, Upload and Preview in the order added above; Title
        /// and Save are left to their own modes.
        /// </summary>
        private void SetColumnSizes()
        {
            grdCasts.AutoResizeColumn(1, DataGridViewAutoSizeColumnMode.AllCells);
            grdCasts.AutoResizeColumn(2, DataGridViewAutoSizeColumnMode.AllCells);
            grdCasts.AutoResizeColumn(3, DataGridViewAutoSizeColumnMode.AllCells);
            grdCasts.AutoResizeColumn(4, DataGridViewAutoSizeColumnMode.AllCells);
        }

        /// <summary>
        /// Mono leaves UseColumnTextForLinkValue aside, so the action links get their column Text
        /// here.
        /// </summary>
        void grdCasts_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Only link columns showing column text (Delete, Upload, Preview, Save) are rewritten;
            // Title keeps its bound value because its flag is false.
            DataGridViewLinkColumn link = grdCasts.Columns[e.ColumnIndex] as DataGridViewLinkColumn;
            if (link != null && link.UseColumnTextForLinkValue)
                e.Value = link.Text;
        }

        /// <summary>
        /// Picks the cast behind the clicked row and acts on it by the clicked column's Name.
        /// </summary>
        void grdCasts_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // A click on the header row gives index -1 and has no cast behind it.
            if (e.RowIndex == -1)
                return;

            // The BindingSource index matches the grid row because the grid is bound straight to
            // it with no sorting set up here.
            ScreenCast sc = (ScreenCast)((BindingSource)grdCasts.DataSource)[e.RowIndex];

            switch (grdCasts.Columns[e.ColumnIndex].Name)
            {
                case "Title":
                    TitleEdit te = new TitleEdit(sc, false);
                    te.Show();
                    break;

                case "Delete":

                    DialogResult result = MessageBox.Show("Are you sure you want to delete this screencast?",
                        "Confirm", MessageBoxButtons.YesNo);

                    if (result == DialogResult.Yes)
                    {
                        RemoveScreencast(sc);
                    }
                    break;

                case "Upload":

                    // Uploading needs a working login; if the user does not complete one, nothing
                    // happens.
                    if (!CheckLogin())
                        return;

                    // The second argument is false here and true under Save, which is the only
                    // difference between the two actions.
                    EncodeUpload eSave = new EncodeUpload(sc, false);
                    eSave.ShowDialog();

                    if (eSave.DialogResult == DialogResult.OK)
                    {
                        // Only a dialog ending in OK marks the cast saved, which removes it from
                        // the persisted recovery list.
                        sc.Saved = true;
                        UpdateUnsavedFiles();
                    }

                    break;

                case "Preview":

                    String fn = ((ScreenCast)((BindingSource)grdCasts.DataSource)[e.RowIndex]).FileName;
                        
                    // The preview opens a copy with a .wmv extension next to the recording, made
                    // only once; ClearScreencastFiles deletes both files.
                    if (!File.Exists(fn + ".wmv"))
                        File.Copy(fn, fn + ".wmv");
                        
                    Shell.Open(fn + ".wmv");
                    break;

                case "Save":

                    EncodeUpload eUpload = new EncodeUpload(sc, true);
                    eUpload.ShowDialog();

                    if (eUpload.DialogResult == DialogResult.OK)
                    {
                        sc.Saved = true;
                        UpdateUnsavedFiles();
                    }

                    break;
            }
        }

        private void btTestEncode_Click(object sender, EventArgs e)
        {
            FlvFileReader ff = new FlvFileReader("C:\\Users\\user1\\Desktop\\clips\\out.flv");
            ff.ReadFlv(true);
            ff.CloseFile();
        }

        /// <summary>
        /// Files are deleted before the cast leaves bs, and the recovery list is rewritten
        /// afterwards so it no longer names them.
        /// </summary>
        private void RemoveScreencast(ScreenCast sc)
        {
            ClearScreencastFiles(sc);

            bs.Remove(sc);
            UpdateUnsavedFiles();
        }

        private void ClearScreencastFiles(ScreenCast sc)
        {
            if (File.Exists(sc.FileName))
                File.Delete(sc.FileName);
            if (File.Exists(sc.FileName + ".wmv"))
                File.Delete(sc.FileName + ".wmv");
        }

     
        /// <summary>
        /// Hides the main form for the whole recording flow, and every exit path calls Show again.
        /// The last recording rectangle is read from settings so the selection starts where it was
        /// before.
        /// </summary>
        private void RecordScreenCast()
        {
            System.Drawing.Rectangle lastLocation =
                new Rectangle(
                    Persistor.Left,
                    Persistor.Top,
                    Persistor.Width,
                    Persistor.Height);
                        

            Rectangle boundaryRect = Screen.PrimaryScreen.Bounds;
            Size boundSize = boundaryRect.Size;

            RecordArea ra = new RecordArea(lastLocation, boundSize);
            RecordSetup rs = new RecordSetup(ra, boundSize);

            Hide();

            rs.ShowDialog(this);
            Rectangle selectionSize = ra.SelectionLocation;

            // Save last location for next time
            Persistor.Top = selectionSize.Top;
            Persistor.Left = selectionSize.Left;
            Persistor.Width = selectionSize.Width;
            Persistor.Height = selectionSize.Height;

            // The selection rectangle is stored before this check, so even a cancelled setup
            // remembers the chosen area.
            if (rs.Results == DialogResult.Cancel)
            {
                ra.Close();
                Show();
                return;
            }
           
            Record rec;

            try
            {
                // A failure creating or running the recorder is shown to the user, closes the area
                // and returns to the main form without adding a cast.
                rec = new Record(ra);
                rec.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error attempting to record screencast: " + ex.Message);
                ra.Close();
                Show();
                return;
            }

            ra.Close();

            // Any end state other than a complete capture discards the attempt without adding a
            // cast.
            if (rec.EndState != CaptureEndState.CaptureComplete)
            {
                Show();
                return;
            }
            
            // A fresh cast starts with empty title and description, not private and unsaved.
            ScreenCast sc = new ScreenCast("",
                  "",
                  false,
                  rec.FileName,
                  DateTime.Now);

            // Added before the title dialog opens, so the file is already in the persisted
            // recovery list while the user edits.
            AddScreenCast(sc);
            
            // Bring up the title entry/preview/save form
            TitleEdit te = new TitleEdit(sc, true);
            te.ShowDialog();


            // Choosing delete in the title dialog removes the cast and its files straight away.
            if (te.EditResult == TitleEditResults.Delete)
            {
                RemoveScreencast(sc);
            }

            Show();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            RecordScreenCast();
        }

        /// <summary>
        /// Builds "path;" for each unsaved cast, e.g. two unsaved casts give "a;b;", and saves
        /// settings at once so a crash still leaves the list on disk.
        /// </summary>
        private void UpdateUnsavedFiles()
        {
            String ufiles = "";

            foreach (ScreenCast sc in bs)
            {
                if (!sc.Saved)
                    ufiles += sc.FileName + ";";
            }

            Persistor.UnsavedFiles = ufiles;
            Persistor.Save();
        }

        private void TestNewUpload()
        {
            if (!CheckLogin())
                return;

            Website w = new Website();

            FileStream fs = new FileStream(@"C:\Users\user1\Desktop\yNpNLP.flv", FileMode.Open);

            List<Stream> flvStreams = new List<Stream>();
            flvStreams.Add(fs);

            String resultFile = w.UploadChunkedFile(flvStreams,
                Persistor.UserName, Persistor.Hash, Persistor.Token);

            w.FinalizeUpload(Persistor.UserName, Persistor.Hash, Persistor.Token,
                resultFile, "Test", "Test description");

            fs.Close();
        }

        private void ReadKeyFrame(String file)
        {
            FlvFileReader ff = new FlvFileReader(file);
            long total = ff.Length;
            
            ff.ReadFlv(true);
            ff.CloseFile();

            FrameInfo fi = ff.KeyFrames[0];
            
            long fileLoc = fi.fileLoc;
            ff = new FlvFileReader(file);
            
            // the keyframe time is actually 433 but lets go over 
            // by one to make sure the keyframe is still first in the series
            ff.ReadVideoPacketAt(fileLoc);
            ff.ReadVideoPacketAt(435);
            ff.CloseFile();
        }

        /// <summary>
        /// Fetches a client id from the website only when no hash is stored; returns false if the
        /// site returns null, leaving Hash empty.
        /// </summary>
        private bool HashUpkeep(Website ws)
        {
            if (Persistor.Hash == "")
            {
                String hash = ws.GetClientId();
                
                if (hash == null)
                    return false;
                
                Persistor.Hash = hash;
            }

            return true;
        }

        /// <summary>
        /// Returns true at once only when the state says logged in and the website confirms the
        /// stored credentials. Otherwise it clears the token, shows the modal login dialog, and
        /// reports whether that login succeeded.
        /// </summary>
        private bool CheckLogin()
        {
            if (loginState == LoginStates.LoggedIn
                && LoginStillValid())
                return true;
            
            Logout();
            DoLogin();

            return (loginState == LoginStates.LoggedIn);
        }


        private bool LoginStillValid()
        {
            Website w = new Website();
            return w.VerifyPd(Persistor.UserName, Persistor.Hash, Persistor.Token);
        }

        /// <summary>
        /// The user name is stored before any request, so it is kept even when login fails and
        /// prefills the next login form.
        /// </summary>
        private bool Login(String username, String password)
        {
            Persistor.UserName = username;

            Website w = new Website();
            String token;

            if (!HashUpkeep(w))
                return false;
            
            token = w.Login(username, password, Persistor.Hash);
            
            if (token != null)
            {
                Persistor.Token = token;
                return true;
            }

            // On this server error the stored hash is dropped and a new one requested, then login
            // is retried exactly once.
            if (w.LastError == "clients.enter.invalidClientId")
            {
                Persistor.Hash = "";

                if (!HashUpkeep(w))
                    return false;
                
                token = w.Login(username, password, Persistor.Hash);
                if (token != null)
                {
                    Persistor.Token = token;
                    return true;
                }
                
            }
          
            return false;
        }

        private void TestFlvReader()
        {
            FlvFileReader ff = new FlvFileReader("C:\\Users\\user1\\Desktop\\yNpNLP.flv");
            long total = ff.Length;

            ff.ReadFlv(true);
            ff.CloseFile();
        }

       
        /// <summary>
        /// Every addition also rewrites the recovery list, since a new cast starts unsaved.
        /// </summary>
        private void AddScreenCast(ScreenCast sc)
        {
            bs.Add(sc);
            UpdateUnsavedFiles();
        }


        #region IPreviewCreator Members

        /// <summary>
        /// Each call opens a new non-modal Preview and keeps only the latest in prvw.
        /// </summary>
        public void ShowPreview(String filename)
        {
            prvw = new Preview(filename);
            prvw.Show();
        }

        #endregion

        /// <summary>
        /// Asks for confirmation only when at least one cast is unsaved; answering No cancels the
        /// close.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            bool anyUnsaved = false;

            foreach (ScreenCast sc in bs)
                anyUnsaved |= !sc.Saved;
           
            if (anyUnsaved)
            {
                DialogResult result = MessageBox.Show(
                    "You have screencasts that haven't been uploaded or saved.  " +
                    "Are you sure you want to close?",
                        "Exit Screencast Recorder?", 
                        MessageBoxButtons.YesNo);
                
                if (result == DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // The recovery list is cleared before files are deleted, so the next start looks for
            // nothing.
            Persistor.UnsavedFiles = "";
            Persistor.Save();

            // Recording files of every cast, saved or not, are deleted on close.
            foreach (ScreenCast sc in bs)
                ClearScreencastFiles(sc);
            
            bs.Clear();
        }

        private void lLogin_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            DoLogin();
        }

        /// <summary>
        /// The dialog stays open until loginForm_AttemptLogin closes it on success; each attempt
        /// raises AttemptLogin.
        /// </summary>
        private void DoLogin()
        {
            Login loginForm = new Login();
            loginForm.Username = Persistor.UserName;
            loginForm.AttemptLogin +=
                new Login.AttemptLoginHandler(loginForm_AttemptLogin);
            loginForm.ShowDialog(this);
        }

        /// <summary>
        /// On failure the form is left open so the user can try again.
        /// </summary>
        private void loginForm_AttemptLogin(Login loginForm)
        {
            if (Login(loginForm.Username, loginForm.Password))
            {
                loginForm.Close();
                ManageLoginState();
            }
        }

        private void lLogout_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Logout();
        }

        /// <summary>
        /// Only the token is cleared; user name and hash stay, so ManageLoginState sees a missing
        /// token and shows the logged-out links.
        /// </summary>
        private void Logout()
        {
            loginState = LoginStates.NotLoggedIn;
            Persistor.Token = "";
            ManageLoginState();
        }

        private void lCreateAccount_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Shell.Open("http://clipvault.example/accounts/newaccount");
        }

        private void lWebsite_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Passes action id 2 with no extra parameter.
            QuickPassNav(2, null);
        }

        /// <summary>
        /// Verifies the stored login with the website, then asks for a quick pass; with no pass it
        /// returns silently. The browser URL is built from the pass id, stored hash, pass and
        /// action id, with param appended as a query string when given.
        /// </summary>
        private void QuickPassNav(int actionId, String param)
        {

            if (!LoginStillValid())
                return;

            Website w = new Website();

            MiriniaQuickPass qp = w.GetQuickLogin(Persistor.UserName, Persistor.Hash, Persistor.Token);

            if (qp.Pass == null || qp.Pass == "")
                return;
            
            String u = "http://clipvault.example/clients/doql/" 
                + qp.Id + "/" + Persistor.Hash + "/" + qp.Pass 
                + "/" + actionId;
            
            if (param == null)
                Shell.Open(u);
            else
                Shell.Open(u + "?" + param);
        }

        /// <summary>
        /// Reports the running application's product version to the website at startup.
        /// </summary>
        private void CheckIn()
        {
            Website w = new Website();
            w.CheckIn(Application.ProductVersion);
        }
    }
}
