/*
 * Runs the form's two background jobs and keeps the state they share. Picking a folder clears the
 * tree and the checked list, then hands the path to backgroundWorker1. Its DoWork adds the root
 * node on the form's thread through Invoke, then calls ShowPath from the worker thread. Checking
 * nodes cascades down the tree and rebuilds srcDocumentFiles from the document nodes. Convert
 * starts a separate thread that runs ConvertToPst for mode 7 or ConvertCheckedDocuments otherwise,
 * then ProcessComplete. The one Cancel button only sets bClosing or bStopLoading, and helpers such
 * as printcount marshal progress back through Invoke.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Aspose.Words.Saving;

namespace DOCXMigrator
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Signature for marshalling AddNode onto the form's thread; DoWork passes a null parent
        /// node, the source directory and 2 for both image arguments.
        /// </summary>
        private delegate void AddNodeDelegate(TreeNode treeNodes, string strSource, int iImage, int yImage);
        private delegate void ProcessCompleteDelegate();

        /// <summary>
        /// Container that Dispose releases when disposing is true; the null check lets a form with
        /// no components close.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TabControl mainTabControl;
        private System.Windows.Forms.TabPage convertTabPage;
        private System.Windows.Forms.Button previewButton;
        private System.Windows.Forms.ImageList tabImageList;
        private System.Windows.Forms.Button convertButton;
        private System.Windows.Forms.Panel sourcePanel;
        private System.Windows.Forms.GroupBox progressGroupBox;
        private System.Windows.Forms.Button processButton;
        private System.Windows.Forms.Label progressLabel;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Panel settingsPanel;
        private System.Windows.Forms.CheckBox mergeCheckBox;
        private System.Windows.Forms.DateTimePicker dateTimePicker;
        private System.Windows.Forms.Label warningLabel;
        private System.Windows.Forms.Label optionLabel;
        private System.Windows.Forms.TextBox optionTextBox;
        private System.Windows.Forms.CheckBox exchangeCheckBox;
        private System.Windows.Forms.CheckBox office365CheckBox;
        private System.Windows.Forms.ComboBox serverComboBox;
        private System.Windows.Forms.Label serverLabel;
        private System.Windows.Forms.Label loginLabel;
        private System.Windows.Forms.TextBox loginTextBox;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.TextBox passwordTextBox;
        private System.Windows.Forms.Button migrateButton;
        private System.Windows.Forms.Label pathLabel;
        private System.Windows.Forms.Label modeLabel;
        private System.Windows.Forms.ComboBox modeComboBox;
        private System.Windows.Forms.TextBox pathTextBox;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.ProgressBar statusProgressBar;
        private System.Windows.Forms.TextBox selectedPathTextBox;
        private System.Windows.Forms.Label projectLabel;
        private System.Windows.Forms.TreeView folderTreeView;
        private System.Windows.Forms.ImageList treeImageList;
        private System.Windows.Forms.Button emlButton;
        private System.Windows.Forms.Label separatorLabel;
        private System.Windows.Forms.Button fileButton;
        private System.Windows.Forms.RichTextBox infoTextBox;
        private System.Windows.Forms.Button selectFolderButton;
        private System.Windows.Forms.Panel legendPanel;
        private System.Windows.Forms.Label warnedLabel;
        private System.Windows.Forms.Panel warnedColorPanel;
        private System.Windows.Forms.Panel overlineColorPanel;
        private System.Windows.Forms.Label skippedLabel;
        private System.Windows.Forms.Panel errorFoundColorPanel;
        private System.Windows.Forms.Label missingMarginLabel;
        private System.Windows.Forms.Panel missingMarginPanel;
        private System.Windows.Forms.Label legendLabel;
        private System.Windows.Forms.Label legendHeaderLabel;
        private System.Windows.Forms.Panel footerPanel;
        private System.Windows.Forms.Button footerImageButton;
        private System.Windows.Forms.Button footerButton;
        private System.Windows.Forms.TabPage aboutTabPage;
        private System.Windows.Forms.Label contactLabel1;
        private System.Windows.Forms.LinkLabel contactLinkLabel1;
        private System.Windows.Forms.Label contactLabel2;
        private System.Windows.Forms.LinkLabel contactLinkLabel2;
        private System.Windows.Forms.Label contactLabel3;
        private System.Windows.Forms.LinkLabel contactLinkLabel3;
        private System.Windows.Forms.Label aboutDescriptionLabel;
        private System.Windows.Forms.Label versionLabel;
        private System.Windows.Forms.Label aboutTitleLabel;
        private System.Windows.Forms.Panel headerPanel;
        private System.Windows.Forms.Label headerSubtitleLabel;
        private System.Windows.Forms.Label headerTitleLabel;
        private System.Windows.Forms.ToolStripMenuItem exchangeToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem office365ToolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem pstToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pstToolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem mSGToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem chooseFolderToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip2;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.OpenFileDialog openFilesDialog;
        /// <summary>
        /// Runs the folder load: RunWorkerAsync gets the selected path as its argument, and DoWork
        /// runs on a pool thread, so it touches controls only through Invoke.
        /// </summary>
        private System.ComponentModel.BackgroundWorker backgroundWorker1;

        //The checked documents, by their tree path.
        private ArrayList srcDocumentFiles = new ArrayList();
        /// <summary>
        /// Set by DoWork from the worker's argument, so it is written off the form's thread and
        /// holds the path of the latest load.
        /// </summary>
        private string strSourceDirectory = string.Empty;
        private string strFolderNameForSkip;
        private string strParentDirectoryPath = string.Empty;
        private string strMessage = string.Empty;
        /// <summary>
        /// Caption of the message boxes shown by OnConvertBtnClick.
        /// </summary>
        private string strCaption = "DOCXMigrator";
        private string rtfPath = Application.StartupPath;
        /// <summary>
        /// Cancel request for the conversion thread: cleared when Convert starts and set by the
        /// Cancel button while m_conversionThread is not null; the conversion code has to poll it,
        /// as nothing here stops the thread.
        /// </summary>
        private bool bClosing;
        private bool isWatermark;
        /// <summary>
        /// Index chosen in modeComboBox: 5 to 7 are the message modes, and 7 sends the run through
        /// ConvertToPst instead of ConvertCheckedDocuments.
        /// </summary>
        private int m_conversionChoice;
        /// <summary>
        /// Index chosen in serverComboBox, stored for the conversion to read.
        /// </summary>
        private int m_iNameSelection;
        /// <summary>
        /// Mirrors exchangeCheckBox.Checked, stored for the conversion to read.
        /// </summary>
        private bool m_retainFolderStructure;
        /// <summary>
        /// Static so that the nested PageSavingCallback, which has no MainWindow instance, can read
        /// it; it indexes that callback's extension table and must stay within 0 to 4.
        /// </summary>
        private static int intImageFormat;
        /// <summary>
        /// Static prefix of every page image name built by PageSavingCallback.
        /// </summary>
        private static string strTempPath;

        //The running conversion thread, null when none runs.
        private Thread m_conversionThread;
        private bool bStoppedEarly;
        private string strOutputPathChanged;
        private string strRunDllArguments;
        private bool bFilesPicked;
        //The node that AddNode added last.
        private TreeNode nodeLastAdded;
        //Stops ShowPath.
        private bool bStopLoading;

        public MainWindow()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Names each page's image after the document, with the extension of the format in intImageFormat.
        /// </summary>
        private class PageSavingCallback : IPageSavingCallback
        {
            /// <summary>
            /// Builds the name from the static prefix, the 1-based page number and the extension.
            /// With strTempPath "out/report", PageIndex 0 and intImageFormat 1, the first page is
            /// saved as out/report_1.png; intImageFormat 0 gives out/report_1 with no extension.
            /// </summary>
            public void PageSaving(PageSavingArgs args)
            {
                string[] strExtensions = new string[] { string.Empty, ".png", ".jpeg", ".bmp", ".gif" };
                args.PageFileName = strTempPath + "_" + (args.PageIndex + 1).ToString() + strExtensions[intImageFormat];
            }
        }

        /// <summary>
        /// LoadLicense runs before InitializeForm, and the z-order is set after both. In the
        /// closing loop, each pass raises the current last child: with children A, B, C it raises
        /// C, then B, then A. The collection ends in its first order, but every control has been
        /// raised once, the first one last, which puts it on top.
        /// </summary>
        private void OnMainWindowLoad(object sender, EventArgs e)
        {
            LoadLicense();
            InitializeForm();
            //The tree lies under the settings and shows once it holds documents.
            sourcePanel.Controls.SetChildIndex(folderTreeView, 2);
            folderTreeView.Visible = false;
            //Mono stacks these children in reverse: raise each again, the first on top as on Windows.
            foreach (Control panel in new Control[] { convertTabPage, sourcePanel })
                for (int i = 0; i < panel.Controls.Count; i++) panel.Controls[panel.Controls.Count - 1].BringToFront();
        }

        private void OnSelectFolderMenuClick(object sender, EventArgs e)
        {
            // Hides the settings and the tree together; OnPreviewBtnClick shows the settings
            // again, and DoWork shows the tree once a load ends.
            settingsPanel.Visible = false;
            folderTreeView.Visible = false;
        }

        private void OnPreviewBtnClick(object sender, EventArgs e)
        {
            settingsPanel.Visible = true;
        }

        private void OnEmlBtnClick(object sender, EventArgs e)
        {
            // A cancelled dialog leaves the path box and the tree as they were.
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                selectedPathTextBox.Text = folderBrowserDialog.SelectedPath;
                LoadFolderTree();
            }
        }

        /// <summary>
        /// Loads the documents of the selected folder into the tree.
        /// </summary>
        private void LoadFolderTree()
        {
            // Resets the stop flag first, since a cancel of an earlier load would otherwise end
            // this one at once. The checked list is cleared with the nodes because its paths name
            // those nodes. RunWorkerAsync throws InvalidOperationException while the worker is
            // still busy.
            bStopLoading = false;
            folderTreeView.Nodes.Clear();
            srcDocumentFiles.Clear();
            folderTreeView.Visible = false;
            ShowProgress();
            backgroundWorker1.RunWorkerAsync(selectedPathTextBox.Text);
        }

        /// <summary>
        /// The same button serves as Cancel for both jobs; OnProcessBtnClick decides which one it
        /// stops.
        /// </summary>
        private void ShowProgress()
        {
            progressGroupBox.Visible = true;
            progressLabel.Visible = true;
            progressBar.Visible = true;
            processButton.Visible = true;
            processButton.Text = "Cancel";
        }

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. The root node is added through Invoke, which waits until
            // AddNode returns, so nodeLastAdded already holds the root when ShowPath reads it.
            strSourceDirectory = e.Argument.ToString();
            folderTreeView.Invoke(new AddNodeDelegate(AddNode), new object[] { null, strSourceDirectory, 2, 2 });
            // ShowPath fills the tree from this thread and is stopped by bStopLoading, so a
            // cancelled load still reaches the lines below.
            ShowPath(strSourceDirectory, nodeLastAdded);
            // Hides the progress box and shows the tree after a full or a cancelled load alike.
            this.Invoke((MethodInvoker)delegate
            {
                progressGroupBox.Visible = false;
                folderTreeView.Visible = true;
            });
        }

        private void OnTreeViewAfterCheck(object sender, TreeViewEventArgs e)
        {
            // Setting a child's Checked raises AfterCheck for that child, so the state cascades
            // through the whole subtree, and each raised event rebuilds the list again.
            foreach (TreeNode childNode in e.Node.Nodes)
                childNode.Checked = e.Node.Checked;

            // The list is rebuilt from the tree rather than patched, so unchecking drops paths and
            // a path never appears twice.
            srcDocumentFiles.Clear();
            AddCheckedDocuments(folderTreeView.Nodes);
        }

        /// <summary>
        /// Collects, depth first, the FullPath of each checked node whose ImageIndex is 23. Folders
        /// are searched whether checked or not, so a checked document under an unchecked folder
        /// still counts.
        /// </summary>
        private void AddCheckedDocuments(TreeNodeCollection treeNodes)
        {
            foreach (TreeNode treeNode in treeNodes)
            {
                if (treeNode.Checked && treeNode.ImageIndex == 23)
                    srcDocumentFiles.Add(treeNode.FullPath);
                AddCheckedDocuments(treeNode.Nodes);
            }
        }

        private void OnTreeViewDrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            // Leaves every node to the system's own drawing.
            e.DrawDefault = true;
        }

        private void OnMigrationModeChanged(object sender, EventArgs e)
        {
            // Stored for the conversion thread, which reads it after Convert starts.
            m_conversionChoice = modeComboBox.SelectedIndex;

            //The message conversions (EML, MSG, PST) read the From box and the date.
            bool blnMessage = m_conversionChoice >= 5 && m_conversionChoice <= 7;
            // Indexes 5, 6 and 7 enable the From box and show the merge box and the date; any
            // other index, including -1 for no selection, disables and hides them.
            optionLabel.Enabled = blnMessage;
            optionTextBox.Enabled = blnMessage;
            mergeCheckBox.Visible = blnMessage;
            dateTimePicker.Visible = blnMessage;
        }

        private void OnMergedFileCheckChanged(object sender, EventArgs e)
        {
            // The date picker follows the merge box: it is enabled only while the box is checked.
            dateTimePicker.Enabled = mergeCheckBox.Checked;
        }

        private void OnServerSelectionIndexChanged(object sender, EventArgs e)
        {
            m_iNameSelection = serverComboBox.SelectedIndex;
        }

        private void OnExchangeCheckChanged(object sender, EventArgs e)
        {
            m_retainFolderStructure = exchangeCheckBox.Checked;
        }

        private void OnConvertBtnClick(object sender, EventArgs e)
        {
            // Both checks run before any state changes, so a refused start leaves the form as it
            // was.
            if (srcDocumentFiles.Count == 0)
            {
                MessageBox.Show("Please check the documents to convert.", strCaption);
                return;
            }
            if (pathTextBox.Text.Trim().Length == 0)
            {
                MessageBox.Show("Please choose the output path.", strCaption);
                return;
            }

            // Cleared first so that a cancel left over from an earlier run does not stop this one.
            bClosing = false;
            ShowProgress();
            // Mode, path and migrate are locked so the choices the thread reads cannot change
            // during the run.
            modeComboBox.Enabled = false;
            pathTextBox.Enabled = false;
            migrateButton.Enabled = false;
            // A new Thread is a foreground thread by default, so it keeps the process running
            // until the conversion ends; ProcessComplete runs on this thread after either branch.
            m_conversionThread = new Thread(delegate ()
            {
                if (m_conversionChoice == 7)
                    ConvertToPst();
                else
                    ConvertCheckedDocuments();
                ProcessComplete();
            });
            m_conversionThread.Start();
        }

        private void OnProcessBtnClick(object sender, EventArgs e)
        {
            // Only sets flags, which the running code must notice. A conversion takes priority
            // over a load, and with neither running the button just hides the progress box.
            if (m_conversionThread != null)
                bClosing = true;
            else if (backgroundWorker1.IsBusy)
                bStopLoading = true;
            else
                progressGroupBox.Visible = false;
        }

        private void printcount(int num)
        {
            // Invoke blocks the worker until the label is set on the form's thread; with
            // strParentDirectoryPath "Reports" and num 12, the label reads "Reports : 12".
            this.Invoke((MethodInvoker)delegate
            {
                progressLabel.Text = strParentDirectoryPath + " : " + num.ToString();
            });
        }

        private void showTaskbar()
        {
            // ShowInTaskbar is a form property, so it is changed on the form's thread through
            // Invoke.
            this.Invoke((MethodInvoker)delegate
            {
                this.ShowInTaskbar = true;
            });
        }

        /// <summary>
        /// Whether a file under the output folder is read-only.
        /// </summary>
        private bool CheckReadOnlyExist()
        {
            // Searches every subfolder and returns at the first read-only file. An empty folder
            // gives false, and a missing or empty path throws from Directory.GetFiles.
            foreach (string strFile in Directory.GetFiles(pathTextBox.Text, "*", SearchOption.AllDirectories))
            {
                if ((File.GetAttributes(strFile) & FileAttributes.ReadOnly) != 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the read-only attribute of the files under the output folder.
        /// </summary>
        private void DeleteReadOnly()
        {
            // Clears only the read-only bit and keeps the others, so ReadOnly plus Archive becomes
            // Archive; like CheckReadOnlyExist, it covers every subfolder.
            foreach (string strFile in Directory.GetFiles(pathTextBox.Text, "*", SearchOption.AllDirectories))
                File.SetAttributes(strFile, File.GetAttributes(strFile) & ~FileAttributes.ReadOnly);
        }

        private void OnFirstPartMailLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Each contact link opens its own label's text.
            OpenLink(contactLinkLabel1.Text);
        }

        private void OnWeeklyActivityMailLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenLink(contactLinkLabel2.Text);
        }

        private void OnMonthActivityMailLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenLink(contactLinkLabel3.Text);
        }

        private void OpenLink(string strLink)
        {
            try
            {
                // The label text goes to Process.Start, which hands it to the shell; any exception
                // is swallowed, so a link that cannot open shows nothing.
                Process.Start(strLink);
            }
            catch { }
        }

        private void OnTabControlSelectedIndexChanged(object sender, EventArgs e)
        {
        }
        private void OnConversionPageClick(object sender, EventArgs e)
        {
        }
        private void OnSourcePanelPaint(object sender, PaintEventArgs e)
        {
        }
        private void OnProjectMenuClick(object sender, EventArgs e)
        {
        }
        private void OnTreeViewAfterSelect(object sender, TreeViewEventArgs e)
        {
        }
        private void OnInfoTextBoxTextChanged(object sender, EventArgs e)
        {
        }
        private void OnMigratorPanelPaint(object sender, PaintEventArgs e)
        {
        }
        private void eqsToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }
        private void OnWarnedColorPanelPaint(object sender, PaintEventArgs e)
        {
        }
        private void OnOverlineColorPanelPaint(object sender, PaintEventArgs e)
        {
        }
        private void OnSkippedBorderClick(object sender, EventArgs e)
        {
        }
        private void OnErrorFoundColorPanelPaint(object sender, PaintEventArgs e)
        {
        }
        private void OnMissingMarginClick(object sender, EventArgs e)
        {
        }
        private void OnMissingMarginPanelPaint(object sender, PaintEventArgs e)
        {
        }
        private void OnLegendLabelClick(object sender, EventArgs e)
        {
        }
        private void OnLegendHeaderClick(object sender, EventArgs e)
        {
        }
        private void OnFooterImageBtnClick(object sender, EventArgs e)
        {
        }
        private void OnFooterBtnClick(object sender, EventArgs e)
        {
        }
        private void OnAboutPageClick(object sender, EventArgs e)
        {
        }
        private void OnVersionLabelClick(object sender, EventArgs e)
        {
        }
        private void OnHomePanelPaint(object sender, PaintEventArgs e)
        {
        }
        private void exchangeToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }
        private void toolStripSeparator1_Click(object sender, EventArgs e)
        {
        }
        private void office365ToolStripMenuItem1_Click(object sender, EventArgs e)
        {
        }
        private void toolStripSeparator2_Click(object sender, EventArgs e)
        {
        }
        private void pstToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }
        private void pstToolStripMenuItem1_Click(object sender, EventArgs e)
        {
        }
        private void toolStripSeparator3_Click(object sender, EventArgs e)
        {
        }
        private void mSGToolStripMenuItem1_Click(object sender, EventArgs e)
        {
        }
        private void chooseFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }
        private void contextMenuStrip2_Opening(object sender, CancelEventArgs e)
        {
        }
        private void OnMainWindowActivated(object sender, EventArgs e)
        {
        }
        private void OnMainWindowResizeBegin(object sender, EventArgs e)
        {
        }
        private void OnMainWindowResizeEnd(object sender, EventArgs e)
        {
        }
        private void OnMainWindowSizeChanged(object sender, EventArgs e)
        {
        }
    }

    /// <summary>
    /// A message box whose owner is a top-most form, so that it shows over the other windows.
    /// It shows on the thread of the program's window, as Mono's drawing is not safe from two threads at once.
    /// </summary>
    internal static class TopMostMessageBox
    {
        public static DialogResult Show(string message, string title)
        {
            // Uses the first open form to reach the program's thread, so at least one form must be
            // open. From another thread, the call is sent to that form's thread through Invoke and
            // its result is returned.
            Form window = Application.OpenForms[0];
            if (window.InvokeRequired)
                return (DialogResult)window.Invoke(new Func<string, string, DialogResult>(Show), message, title);
            using (Form topmostForm = new Form())
            {
                // A 1 by 1 top-most form, kept out of the taskbar, is shown so that it can own the
                // box; the using block disposes it once the box closes.
                topmostForm.Size = new Size(1, 1);
                topmostForm.StartPosition = FormStartPosition.Manual;
                topmostForm.ShowInTaskbar = false;
                topmostForm.TopMost = true;
                topmostForm.Show();
                return MessageBox.Show(topmostForm, message, title);
            }
        }
    }
}
