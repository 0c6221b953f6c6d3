/*
 * Tests the main window alone: its start layout, recovery of the files the UnsavedFiles setting
 * lists, deleting and previewing a row, and the question asked on closing with unsaved casts.
 * Message boxes are answered by steps queued with Ui.Answer before the action that shows them, and
 * grid clicks go straight to the private cell click handler.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static ScreencastRecorder.Persistence;

namespace ScreencastRecorder.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// A plain text file, not a video, for tests that only need a listed file to exist.
        /// </summary>
        static string Recording()
        {
            string f = Path.Combine(Ui.Temp, Guid.NewGuid().ToString());
            File.WriteAllText(f, "recording");
            return f;
        }

        [Fact]
        public void StartShowsTheListTheAccountLinksAndTheRecordButton()
        {
            Ui.Run(() =>
            {
                MainForm main = Ui.Main();
                // At start no one is logged in: Login and Create account show, Logout does not.
                Assert.True(Ui.Get<LinkLabel>(main, "lLogin").Visible);
                Assert.True(Ui.Get<LinkLabel>(main, "lCreateAccount").Visible);
                Assert.False(Ui.Get<LinkLabel>(main, "lLogout").Visible);
                Button record = Ui.Get<Button>(main, "button1");
                Assert.Equal("Record new screencast", record.Text);
                Assert.NotNull(record.Image);
                Assert.NotNull(main.Icon);
                DataGridView grid = Ui.Get<DataGridView>(main, "grdCasts");
                Assert.Equal(new[] { "Title", "Created", "Delete", "Upload", "Preview", "Save" },
                    grid.Columns.Cast<DataGridViewColumn>().Select(c => c.Name));
                // Every column lies inside the grid, and Title takes the width the others leave.
                Assert.All(Enumerable.Range(0, grid.ColumnCount), i => Assert.InRange(grid.GetColumnDisplayRectangle(i, false).Right, 1, grid.ClientSize.Width));
                Assert.InRange(grid.GetColumnDisplayRectangle(grid.ColumnCount - 1, false).Right, grid.ClientSize.Width - 4, grid.ClientSize.Width);
            });
        }

        [Fact]
        public void RecoveryListsTheFilesThatExistAndForgetsTheRest()
        {
            Ui.Run(() =>
            {
                string a = Recording(), b = Recording();
                // The middle path names no file; rows are numbered over the files that exist, and
                // the setting is rewritten without the missing path.
                Persistor.UnsavedFiles = a + ";" + Path.Combine(Ui.Temp, "gone") + ";" + b + ";";
                MainForm main = Ui.Main();

                DataGridView grid = Ui.Get<DataGridView>(main, "grdCasts");
                Assert.Equal(new[] { "Recovered 1", "Recovered 2" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Title"].FormattedValue));
                Assert.Equal("Delete", grid.Rows[0].Cells["Delete"].FormattedValue);
                Assert.Equal(a + ";" + b + ";", Persistor.UnsavedFiles);
            });
        }

        [Fact]
        public void DeleteAsksAndRemovesTheRecordingOnlyOnYes()
        {
            Ui.Run(() =>
            {
                string a = Recording();
                // A preview copy beside the recording, which Delete must remove too.
                File.WriteAllText(a + ".wmv", "copy");
                Persistor.UnsavedFiles = a + ";";
                MainForm main = Ui.Main();

                // No leaves the cast listed and the file on disk.
                Ui.Answer("No");
                Ui.ClickCell(main, "Delete", 0);
                Assert.Single(Ui.Casts(main));
                Assert.True(File.Exists(a));

                Ui.Answer("Yes");
                Ui.ClickCell(main, "Delete", 0);
                Assert.Empty(Ui.Casts(main));
                Assert.False(File.Exists(a) || File.Exists(a + ".wmv"));
                Assert.Equal("", Persistor.UnsavedFiles);
                // Messages keeps the text of the first box, the one answered No.
                Assert.Equal("Are you sure you want to delete this screencast?", Ui.Messages[0]);
            });
        }

        [Fact]
        public void PreviewHandsAWmvCopyMadeOnceToTheSystem()
        {
            Ui.Run(() =>
            {
                string a = Ui.Wmv(1);
                Persistor.UnsavedFiles = a + ";";
                MainForm main = Ui.Main();

                // The first preview makes the .wmv copy with the recording's bytes.
                Ui.ClickCell(main, "Preview", 0);
                Assert.Equal(a + ".wmv", Ui.LastOpened());
                Assert.Equal(File.ReadAllBytes(a), File.ReadAllBytes(a + ".wmv"));

                // Four bytes appended to the copy survive the second preview, so an existing copy
                // is not made again.
                File.AppendAllText(a + ".wmv", "kept");
                Ui.ClickCell(main, "Preview", 0);
                Assert.Equal(new FileInfo(a).Length + 4, new FileInfo(a + ".wmv").Length);
            });
        }

        [Fact]
        public void ClosingWithUnsavedCastsAsksAndOnYesDeletesThem()
        {
            Ui.Run(() =>
            {
                string a = Recording();
                Persistor.UnsavedFiles = a + ";";
                MainForm main = Ui.Main();

                // No cancels the close: the window stays visible and the file stays.
                Ui.Answer("No");
                main.Close();
                Assert.True(main.Visible);
                Assert.True(File.Exists(a));

                // Yes lets it close, deletes the unsaved file and empties the setting.
                Ui.Answer("Yes");
                main.Close();
                Assert.False(File.Exists(a));
                Assert.Equal("", Persistor.UnsavedFiles);
            });
        }
    }
}
