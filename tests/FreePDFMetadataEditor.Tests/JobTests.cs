using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using FreePDFMetadataEditor;
using PdfMetadata;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FreePDFMetadataEditor.Tests
{
    /// <summary>
    /// One test a job of the program, each on PDFs made here, driving frmMain and the updater as the
    /// main window does (without its dialogs and worker thread).
    /// </summary>
    public class JobTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "pdfmeta-" + Guid.NewGuid().ToString("N"));
        private readonly frmMain main;

        public JobTests()
        {
            Directory.CreateDirectory(dir);
            main = new frmMain();
            PdfMetadataUpdater.RememberedPassword = "";
            FreePDFMetadataEditor.Properties.Settings.Default.KeepFolderStructure = false;
        }

        public void Dispose()
        {
            main.Dispose();
            Directory.Delete(dir, true);
        }

        private string MakePdf(string name, string title = "Old title", string password = null)
        {
            string path = Path.Combine(dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (PdfDocument doc = new PdfDocument())
            {
                doc.AddPage();
                doc.Info.Title = title;
                doc.Info.Subject = "draft 12 x";
                doc.Info.Elements["/Project"] = new PdfString("Old project");
                if (password != null)
                {
                    doc.SecuritySettings.UserPassword = password;
                    doc.SecuritySettings.OwnerPassword = password;
                }
                doc.Save(path);
            }
            return path;
        }

        private static PdfDictionary.DictionaryElements Info(string path, string password = null)
        {
            using (PdfDocument doc = PdfReader.Open(path, password, PdfDocumentOpenMode.Import))
            {
                return doc.Info.Elements;
            }
        }

        private string Update(bool XMPMode = false)
        {
            return PdfMetadataUpdater.UpdateFiles(main.dtFiles, XMPMode);
        }

        [Fact]
        public void Start_OpensMainWindow()
        {
            frmMain shown = null;
            Thread ui = new Thread(() =>
            {
                Application.Idle += (s, e) =>
                {
                    if (shown == null && frmMain.Instance.Visible)
                    {
                        shown = frmMain.Instance;
                        shown.Close();
                    }
                };
                typeof(frmMain).Assembly.EntryPoint.Invoke(null, null);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(ui.Join(30000));
            Assert.NotNull(shown);
            Assert.NotSame(main, shown);
        }

        [Fact]
        public void AddFolder_AddsEveryPdfBelowWithItsSourceFolder()
        {
            MakePdf("a.pdf");
            MakePdf(Path.Combine("sub", "b.PDF"));
            File.WriteAllText(Path.Combine(dir, "c.txt"), "not a pdf");

            main.AddFolder(dir + Path.DirectorySeparatorChar, "pw");

            Assert.Equal(2, main.dtFiles.Rows.Count);
            Assert.All(main.dtFiles.Rows.Cast<System.Data.DataRow>(), row =>
            {
                Assert.Equal("pw", row[GeneralConstants.DataTableFileListColumn2Name]);
                Assert.Equal(dir, row[GeneralConstants.DataTableFileListColumn3Name]);
            });
        }

        [Fact]
        public void ImportList_ReadsPathsFoldersAndPasswordsAndReportsBadLines()
        {
            string a = MakePdf("a.pdf");
            string b = MakePdf("b.pdf");
            string c = MakePdf(Path.Combine("folder", "c.pdf"));
            string d = MakePdf(Path.Combine("x,y", "d.pdf"));
            File.WriteAllText(Path.Combine(dir, "notes.txt"), "x");
            string list = Path.Combine(dir, "list.txt");
            File.WriteAllLines(list, new[] { "# a comment", "", "\"a.pdf\"", "'b.pdf',\"secret\"", "\"x,y/d.pdf\",pw", "\"\"", "folder", "notes.txt", "missing.pdf" });

            ImportListHelper.SilentAddErr = "";
            ImportListHelper.ImportList(list);

            Assert.Equal(new[] { a, b, d, c }, main.dtFiles.Rows.Cast<System.Data.DataRow>().Select(r => r[0]));
            Assert.Equal("secret", main.dtFiles.Rows[1][GeneralConstants.DataTableFileListColumn2Name]);
            Assert.Equal("pw", main.dtFiles.Rows[2][GeneralConstants.DataTableFileListColumn2Name]);
            Assert.Equal(Path.Combine(dir, "folder"), main.dtFiles.Rows[3][GeneralConstants.DataTableFileListColumn3Name]);
            Assert.Contains(PDFMetadataEditor.Resources.HLP_ErrorAnalyzing, ImportListHelper.SilentAddErr);
            Assert.Contains(PDFMetadataEditor.Resources.HLP_FileNonPDF + "\n" + Path.Combine(dir, "notes.txt"), ImportListHelper.SilentAddErr);
            Assert.Contains(PDFMetadataEditor.Resources.HLP_FileOnlySupportPDF + "\n" + Path.Combine(dir, "missing.pdf"), ImportListHelper.SilentAddErr);
            ImportListHelper.SilentAddErr = "";
        }

        [Fact]
        public void StandardFields_OnlyCheckedOnesChange()
        {
            main.AddFile(MakePdf("a.pdf"), "");
            string outDir = Path.Combine(dir, "out");
            main.cmbOutputDir.Text = outDir;
            main.chkTitle.Checked = main.chkAuthor.Checked = main.chkKeywords.Checked = main.chkCreator.Checked = true;
            main.txtTitle.Text = "New title";
            main.txtAuthor.Text = "Ann";
            main.txtKeywords.Text = "k1, k2";
            main.txtCreator.Text = "Tool";
            main.txtSubject.Text = "ignored";
            main.chkCreationDate.Checked = main.chkModificationDate.Checked = true;
            main.dpCreationDate.Value = new DateTime(2001, 2, 3, 4, 5, 6);
            main.dpModificationDate.Value = new DateTime(2002, 3, 4, 5, 6, 7);

            Assert.Equal("", Update());

            var info = Info(Path.Combine(outDir, "a.pdf"));
            Assert.Equal("New title", info.GetString("/Title"));
            Assert.Equal("Ann", info.GetString("/Author"));
            Assert.Equal("k1, k2", info.GetString("/Keywords"));
            Assert.Equal("Tool", info.GetString("/Creator"));
            Assert.Equal("draft 12 x", info.GetString("/Subject"));
            Assert.StartsWith("D:20010203040506", info.GetString("/CreationDate"));
            Assert.StartsWith("D:20020304050607", info.GetString("/ModDate"));
        }

        [Fact]
        public void CustomField_BecomesInfoKey()
        {
            main.AddFile(MakePdf("a.pdf"), "");
            main.dtcustom.Rows.Add("Project", "Apollo");
            main.dtcustom.Rows.Add("Team (new)", "Ünits");
            main.dtcustom.Rows.Add(" ", "skipped");

            Assert.Equal("", Update());

            var info = Info(Path.Combine(dir, "a_updated.pdf"));
            Assert.Equal("Apollo", info.GetString("/Project"));
            Assert.Equal("Ünits", info.GetString("/Team (new)"));
        }

        [Fact]
        public void Placeholders_AreExpanded()
        {
            main.AddFile(MakePdf("report.pdf"), "");
            main.chkTitle.Checked = main.chkSubject.Checked = main.chkKeywords.Checked = true;
            main.txtTitle.Text = "[FileNameNoExt] in [FolderName]: [Previous]";
            main.txtSubject.Text = @"X{Replace:(?<n>[0-9]+)}{v[Group:n]/}YZ";
            main.txtKeywords.Text = "[DateFormat:yyyy]-x";
            main.dtcustom.Rows.Add("Project", "{ReplaceLiteral:Old.}{New}");

            Assert.Equal("", Update());

            var info = Info(Path.Combine(dir, "report_updated.pdf"));
            Assert.Equal("report in " + Path.GetFileName(dir) + ": Old title", info.GetString("/Title"));
            Assert.Equal("Xdraft v12/ xYZ", info.GetString("/Subject"));
            Assert.Equal(DateTime.Now.Year + "-x", info.GetString("/Keywords"));
            Assert.Equal("Old project", info.GetString("/Project"));
        }

        [Fact]
        public void OutputChoices_PlaceTheResults()
        {
            string a = MakePdf("a.pdf");
            main.AddFile(a, "");
            main.chkTitle.Checked = true;
            main.txtTitle.Text = "T";

            main.cmbOutputDir.SelectedIndex = 1;
            Assert.Equal("", Update());
            Assert.Equal("T", Info(Path.Combine(dir, "Updated", "a.pdf")).GetString("/Title"));

            main.cmbOutputDir.SelectedIndex = 2;
            main.chkKeepBackup.Checked = true;
            Assert.Equal("", Update());
            Assert.Equal("T", Info(a).GetString("/Title"));
            Assert.Equal("Old title", Info(Path.Combine(dir, "a_backup.pdf")).GetString("/Title"));
            Assert.Equal("", Update());
            Assert.Equal("T", Info(Path.Combine(dir, "a_backup.pdf")).GetString("/Title"));

            main.dtFiles.Clear();
            main.AddFolder(MakePdf(Path.Combine("src", "sub", "b.pdf")).Replace(Path.Combine("sub", "b.pdf"), ""), "");
            FreePDFMetadataEditor.Properties.Settings.Default.KeepFolderStructure = true;
            main.cmbOutputDir.Text = Path.Combine(dir, "out");
            Assert.Equal("", Update());
            Assert.Equal("T", Info(Path.Combine(dir, "out", "sub", "b.pdf")).GetString("/Title"));
        }

        [Fact]
        public void RemoveAllMetadata_DropsInfoAndWritesEmptyXmp()
        {
            main.AddFile(MakePdf("a.pdf"), "");

            Assert.Equal("", Update(true));

            using (PdfDocument doc = PdfReader.Open(Path.Combine(dir, "a_updated.pdf"), PdfDocumentOpenMode.Import))
            {
                Assert.Empty(doc.Info.Elements.Keys);
                string xmp = System.Text.Encoding.UTF8.GetString(doc.Internals.Catalog.Elements.GetDictionary("/Metadata").Stream.Value);
                Assert.Contains("<rdf:RDF", xmp);
                Assert.DoesNotContain("Description", xmp);
            }
        }

        [Fact]
        public void Passwords_FromRowAndRemembered()
        {
            main.AddFile(MakePdf("a.pdf", password: "pw"), "pw");
            main.AddFile(MakePdf("b.pdf", password: "pw"), "");
            PdfMetadataUpdater.RememberedPassword = "pw";
            main.chkTitle.Checked = true;
            main.txtTitle.Text = "T";

            Assert.Equal("", Update());

            Assert.Equal("T", Info(Path.Combine(dir, "a_updated.pdf"), "pw").GetString("/Title"));
            Assert.Equal("T", Info(Path.Combine(dir, "b_updated.pdf"), "pw").GetString("/Title"));
            Assert.Throws<PdfReaderException>(() => Info(Path.Combine(dir, "b_updated.pdf")));
        }

        [Fact]
        public void Cancel_StopsBeforeTheNextFile()
        {
            string first = MakePdf("f0.pdf");
            for (int i = 0; i < 300; i++)
            {
                string file = Path.Combine(dir, "f" + i + ".pdf");
                if (i > 0)
                {
                    File.Copy(first, file);
                }
                main.AddFile(file, "");
            }
            frmProgress progress = new frmProgress();
            progress.Show();
            Thread worker = new Thread(() => Update());
            worker.Start();
            while (!File.Exists(Path.Combine(dir, "f0_updated.pdf")))
            {
            }
            progress.btnCancel.PerformClick();
            worker.Join();

            int done = Directory.GetFiles(dir, "*_updated.pdf").Length;
            Assert.InRange(done, 1, 299);
        }

        [Fact]
        public void Failures_AreReportedAndTheBatchGoesOn()
        {
            string bad = Path.Combine(dir, "bad.pdf");
            File.WriteAllText(bad, "not a pdf");
            main.AddFile(bad, "");
            main.AddFile(MakePdf("good.pdf"), "");

            string messages = Update();

            Assert.StartsWith(MessageFormatter.GetControlValue(GeneralConstants.MessageCannotReadFile) + "->" + bad, messages);
            Assert.True(File.Exists(Path.Combine(dir, "good_updated.pdf")));

            main.cmbOutputDir.Text = Path.Combine(bad, "out");
            Assert.StartsWith(MessageFormatter.GetControlValue(GeneralConstants.MessageCannotCreateTargetFolder) + "->" + bad, Update());
        }
    }
}
