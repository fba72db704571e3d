using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using PdfMetadata;

namespace FreePDFMetadataEditor
{
    /// <summary>
    /// The main window: the file list, the fields to set and where the results go.
    /// </summary>
    public class frmMain : Form
    {
        public static frmMain Instance;

        public DataTable dtFiles = new DataTable();
        public DataTable dtcustom = new DataTable();

        public CheckBox chkTitle = new CheckBox();
        public TextBox txtTitle = new TextBox();
        public CheckBox chkAuthor = new CheckBox();
        public TextBox txtAuthor = new TextBox();
        public CheckBox chkSubject = new CheckBox();
        public TextBox txtSubject = new TextBox();
        public CheckBox chkKeywords = new CheckBox();
        public TextBox txtKeywords = new TextBox();
        public CheckBox chkCreator = new CheckBox();
        public TextBox txtCreator = new TextBox();
        public CheckBox chkCreationDate = new CheckBox();
        public DateTimePicker dpCreationDate = new DateTimePicker();
        public CheckBox chkModificationDate = new CheckBox();
        public DateTimePicker dpModificationDate = new DateTimePicker();

        public ComboBox cmbOutputDir = new ComboBox();
        public CheckBox chkKeepBackup = new CheckBox();
        public CheckBox chkKeepFolderStructure = new CheckBox();

        private DataGridView dgvCustom = new DataGridView();

        public frmMain()
        {
            Instance = this;
            dtFiles.Columns.Add(GeneralConstants.DataTableFileListColumn1Name);
            dtFiles.Columns.Add(GeneralConstants.DataTableFileListColumn2Name);
            dtFiles.Columns.Add(GeneralConstants.DataTableFileListColumn3Name);
            dtcustom.Columns.Add(GeneralConstants.CustomAttributeName);
            dtcustom.Columns.Add(GeneralConstants.CustomAttributeValue);
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            DataGridView dgvFiles = new DataGridView();
            Label lblOutputDir = new Label();

            Text = "PDF Metadata Editor";
            ClientSize = new Size(760, 640);
            StartPosition = FormStartPosition.CenterScreen;

            dgvFiles.Location = new Point(10, 10);
            dgvFiles.Size = new Size(740, 170);
            dgvFiles.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgvFiles.AllowUserToAddRows = false;
            dgvFiles.DataSource = dtFiles;

            AddButton("Add files...", new Point(10, 186), btnAddFiles_Click);
            AddButton("Add folder...", new Point(120, 186), btnAddFolder_Click);
            AddButton("Import list...", new Point(230, 186), btnImportList_Click);

            AddField(chkTitle, txtTitle, "Title", 222);
            AddField(chkAuthor, txtAuthor, "Author", 250);
            AddField(chkSubject, txtSubject, "Subject", 278);
            AddField(chkKeywords, txtKeywords, "Keywords", 306);
            AddField(chkCreator, txtCreator, "Creator", 334);
            AddField(chkCreationDate, dpCreationDate, "Creation date", 362);
            AddField(chkModificationDate, dpModificationDate, "Modification date", 390);
            dpCreationDate.CustomFormat = dpModificationDate.CustomFormat = "yyyy-MM-dd HH:mm:ss";
            dpCreationDate.Format = dpModificationDate.Format = DateTimePickerFormat.Custom;

            dgvCustom.Location = new Point(10, 422);
            dgvCustom.Size = new Size(740, 110);
            dgvCustom.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgvCustom.DataSource = dtcustom;

            lblOutputDir.Location = new Point(10, 544);
            lblOutputDir.Size = new Size(130, 20);
            lblOutputDir.Text = "Output";

            cmbOutputDir.Location = new Point(150, 541);
            cmbOutputDir.Size = new Size(600, 21);
            cmbOutputDir.Items.Add(MessageFormatter.GetControlValue(GeneralConstants.RadiobuttonSameFolderTextValue));
            cmbOutputDir.Items.Add(MessageFormatter.GetControlValue(GeneralConstants.RadiobuttonFolderHierarchyTextValue) + "->Updated");
            cmbOutputDir.Items.Add(MessageFormatter.GetControlValue(GeneralConstants.RadiobuttonSameFolderNewBatchTextValue));
            cmbOutputDir.SelectedIndex = 0;

            chkKeepBackup.Location = new Point(150, 568);
            chkKeepBackup.Size = new Size(250, 20);
            chkKeepBackup.Text = "Keep a backup when overwriting";

            chkKeepFolderStructure.Location = new Point(410, 568);
            chkKeepFolderStructure.Size = new Size(340, 20);
            chkKeepFolderStructure.Text = "Keep the folder structure in an output folder";
            chkKeepFolderStructure.Checked = Properties.Settings.Default.KeepFolderStructure;
            chkKeepFolderStructure.CheckedChanged += (sender, e) =>
            {
                Properties.Settings.Default.KeepFolderStructure = chkKeepFolderStructure.Checked;
                Properties.Settings.Default.Save();
            };

            AddButton("Update metadata", new Point(10, 600), (sender, e) => RunUpdate(false)).Width = 150;
            AddButton("Remove all metadata", new Point(170, 600), (sender, e) => RunUpdate(true)).Width = 150;

            Controls.AddRange(new Control[] { dgvFiles, dgvCustom, lblOutputDir, cmbOutputDir, chkKeepBackup, chkKeepFolderStructure });
        }

        private Button AddButton(string text, Point location, EventHandler click)
        {
            Button button = new Button();
            button.Location = location;
            button.Size = new Size(100, 25);
            button.Text = text;
            button.Click += click;
            Controls.Add(button);
            return button;
        }

        private void AddField(CheckBox check, Control value, string text, int top)
        {
            check.Location = new Point(10, top);
            check.Size = new Size(130, 20);
            check.Text = text;
            value.Location = new Point(150, top);
            value.Size = new Size(600, 20);
            Controls.Add(check);
            Controls.Add(value);
        }

        public void AddFile(string file, string password)
        {
            dtFiles.Rows.Add(file, password, "");
        }

        /// <summary>
        /// Adds every PDF under the folder and its subfolders, with the folder as the source folder.
        /// </summary>
        public void AddFolder(string folder, string password)
        {
            folder = folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                if (Path.GetExtension(file).ToLower() == ".pdf")
                {
                    dtFiles.Rows.Add(file, password, folder);
                }
            }
        }

        private void btnAddFiles_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = "PDF files (*.pdf)|*.pdf";
                dlg.Multiselect = true;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    foreach (string file in dlg.FileNames)
                    {
                        AddFile(file, "");
                    }
                }
            }
        }

        private void btnAddFolder_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    AddFolder(dlg.SelectedPath, "");
                }
            }
        }

        private void btnImportList_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    ImportListHelper.ImportList(dlg.FileName);
                    if (ImportListHelper.SilentAddErr != "")
                    {
                        MessageBox.Show(this, ImportListHelper.SilentAddErr);
                        ImportListHelper.SilentAddErr = "";
                    }
                }
            }
        }

        /// <summary>
        /// Runs the batch on a worker thread, so the progress window's Cancel can be clicked and the
        /// password dialog can be shown from the batch.
        /// </summary>
        private void RunUpdate(bool XMPMode)
        {
            dgvCustom.EndEdit();
            BindingContext[dtcustom].EndCurrentEdit();
            Enabled = false;
            new frmProgress().Show(this);

            Thread worker = new Thread(() =>
            {
                string messages = PdfMetadataUpdater.UpdateFiles(dtFiles, XMPMode);
                BeginInvoke((MethodInvoker)delegate
                {
                    frmProgress.Instance.Close();
                    Enabled = true;
                    MessageBox.Show(this, messages != "" ? messages : MessageFormatter.GetControlValue(GeneralConstants.MessageDone));
                });
            });
            worker.SetApartmentState(ApartmentState.STA);
            worker.Start();
        }
    }
}
