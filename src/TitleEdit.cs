using System;
using System.Windows.Forms;

namespace ScreencastRecorder
{
    /// <summary>
    /// Edits a cast's title, description and privacy. Save writes them back to the cast; Delete is
    /// offered only for a new cast, and leaves the removal to the caller.
    /// </summary>
    public partial class TitleEdit : Form
    {
        private ScreenCast sc;
        private TitleEditResults editResult = TitleEditResults.None;

        public TitleEdit(ScreenCast sc, bool isNew)
        {
            InitializeComponent();
            this.sc = sc;
            tbTitle.Text = sc.Title;
            tbDescription.Text = sc.Description;
            cbPrivate.Checked = sc.Private;
            btDelete.Visible = isNew;
        }

        public TitleEditResults EditResult
        {
            get { return editResult; }
        }

        private void btSave_Click(object sender, EventArgs e)
        {
            sc.Title = tbTitle.Text;
            sc.Description = tbDescription.Text;
            sc.Private = cbPrivate.Checked;
            editResult = TitleEditResults.Save;
            Close();
        }

        private void btDelete_Click(object sender, EventArgs e)
        {
            editResult = TitleEditResults.Delete;
            Close();
        }

        private void btPreview_Click(object sender, EventArgs e)
        {
            PreviewHolder.ShowPreview(sc.FileName);
        }
    }
}
