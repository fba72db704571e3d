using System.Drawing;
using System.Windows.Forms;
using PdfMetadata;

namespace FreePDFMetadataEditor
{
    /// <summary>
    /// Shown while a batch runs on a worker thread; its members may be called from that thread.
    /// </summary>
    public class frmProgress : Form
    {
        public static frmProgress Instance;

        public Label lblMessage = new Label();
        public Button btnCancel = new Button();

        public frmProgress()
        {
            Instance = this;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Text = "Progress";
            ClientSize = new Size(360, 90);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            lblMessage.Location = new Point(12, 12);
            lblMessage.Size = new Size(336, 30);
            lblMessage.Text = MessageFormatter.GetControlValue(GeneralConstants.ProgressMessageUpdating);

            btnCancel.Location = new Point(273, 55);
            btnCancel.Text = "Cancel";
            // The batch stops before its next file
            btnCancel.Click += (sender, e) => PdfMetadataUpdater.CancelRequested = true;

            Controls.Add(lblMessage);
            Controls.Add(btnCancel);
        }

        public void HideForm()
        {
            Invoke((MethodInvoker)Hide);
        }

        public void ShowForm()
        {
            Invoke((MethodInvoker)Show);
        }

        public void SetMessage(string message)
        {
            Invoke((MethodInvoker)delegate { lblMessage.Text = message; });
        }
    }
}
