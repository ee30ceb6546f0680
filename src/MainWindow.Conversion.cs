/*
 * Runs batch conversion of a list of Word files and the folder-browsing UI around it. Three loops
 * walk srcDocumentFiles. Each rebuilds a file's folder chain under the output path in pathTextBox,
 * numbers files within each run that shares a parent folder, and hands each file to
 * ConvertDocument with a numeric choice; afterwards it reports CANCELLED or COMPLETED and opens
 * the output folder. The loops read and write form fields shared with the rest of the class,
 * chiefly strSourceDirectory, strParentDirectoryPath, bClosing and bStoppedEarly. ShowPath fills
 * folderTreeView recursively, running AddNode on the tree's thread through Invoke and reading back
 * nodeLastAdded to descend. The other handlers choose the output folder, block closing while a
 * conversion thread is set, and start external processes.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using Aspose.Words;
using Aspose.Words.Saving;

namespace DOCXMigrator
{
    public partial class MainWindow : System.Windows.Forms.Form
    {
        /// <summary>
        /// Appends a deep copy of sectionPara to the section's header or footer of the given type,
        /// first creating and registering that HeaderFooter if the section lacks one. Appending a
        /// clone leaves the source paragraph where it is, so the same paragraph can be inserted
        /// into several headers or sections in turn.
        /// </summary>
        private static void InsertWatermarkIntoHeader(Paragraph sectionPara, Section section, HeaderFooterType headerFooterType)
        {
            HeaderFooter headerFooter = section.HeadersFooters[headerFooterType];
            if (headerFooter == null)
            {
                // The new HeaderFooter belongs to the section's own document and is added to
                // HeadersFooters before any content goes in; without the Add it would stay
                // detached and never appear in the section.
                headerFooter = new HeaderFooter(section.Document, headerFooterType);
                section.HeadersFooters.Add(headerFooter);
            }
            headerFooter.AppendChild(sectionPara.Clone(true));
        }
        /// <summary>
        /// Converts every path in srcDocumentFiles with choice 2. For each file it builds the
        /// matching output folder and calls ConvertDocument. A failure on one file is shown in a
        /// dialog and the loop carries on with the next, so one bad file never stops the batch.
        /// </summary>
        private void ConvertToMhtml()
        {
            try
            {
                // intPos is the length of the source root prefix. The part of each path after
                // intPos plus one separator is treated as the file's path relative to that root.
                int intPos = strSourceDirectory.Length;
                string strLstDir = string.Empty;
                int intDirID = 0;
                for (int index = 0; index < srcDocumentFiles.Count; index++)
                {
                    try
                    {
                        // bClosing is checked once per file, so a cancel takes effect between
                        // files and never interrupts a ConvertDocument call in progress.
                        if (bClosing) { break; }
                        try
                        {
                            // When strFolderNameForSkip is empty, the source root is re-derived
                            // from each path as everything before the first backslash found from
                            // index 3 on, skipping a drive prefix such as "C:\". Example:
                            // "C:\Docs\Sub\a.docx" gives "C:\Docs" with intPos 7, while
                            // "C:\a.docx" has no later backslash and gives "C:\" with intPos 3.
                            if (strFolderNameForSkip.Length == 0)
                            {
                                int intPos11 = srcDocumentFiles[index].ToString().IndexOf("\\", 3);
                                if (intPos11 != -1)
                                {
                                    strSourceDirectory = srcDocumentFiles[index].ToString().Substring(0, intPos11);
                                    intPos = strSourceDirectory.Length;
                                }
                                else
                                {
                                    strSourceDirectory = srcDocumentFiles[index].ToString().Substring(0, 3);
                                    intPos = strSourceDirectory.Length;
                                }
                            }
                        }
                        catch { }
                        // Splits the path at its last backslash. strFileName gets the name without
                        // its extension. The shared strParentDirectoryPath gets the parent folder,
                        // cut to its last 40 characters with a "..\" prefix when longer: a
                        // 55-character parent keeps characters 15 to 54 and becomes 43 characters.
                        string strFileName = string.Empty;
                        int intIndex = srcDocumentFiles[index].ToString().LastIndexOf('\\');
                        if (intIndex != -1)
                        {
                            strFileName = srcDocumentFiles[index].ToString().Substring(intIndex + 1);

                            strParentDirectoryPath = srcDocumentFiles[index].ToString().Substring(0, intIndex);
                            string strLocalCurrentDir = strParentDirectoryPath;
                            if (strLocalCurrentDir.Length > 40)
                            {
                                strLocalCurrentDir = strLocalCurrentDir.Remove(0, strLocalCurrentDir.Length - 40);
                                strLocalCurrentDir = "..\\" + strLocalCurrentDir;
                            }
                            strParentDirectoryPath = strLocalCurrentDir;
                            intIndex = strFileName.ToString().LastIndexOf('.');
                            if (intIndex != -1) strFileName = strFileName.ToString().Substring(0, intIndex);

                        }
                        // The output root is pathTextBox.Text plus the last segment of the source
                        // root, created if missing, so "C:\Docs" maps to "<output>\Docs". Errors
                        // while creating it are ignored. A source root with no backslash maps
                        // straight onto pathTextBox.Text.
                        string strNewRootDir = string.Empty;
                        string strLstRoot = string.Empty;
                        intIndex = strSourceDirectory.ToString().LastIndexOf('\\');
                        if (intIndex != -1)
                        {
                            strLstRoot = strSourceDirectory.ToString().Substring(intIndex + 1);
                            strNewRootDir = strLstRoot;
                            try
                            {
                                strNewRootDir = pathTextBox.Text + "\\" + strNewRootDir;
                                if (!Directory.Exists(strNewRootDir))
                                {
                                    Directory.CreateDirectory(strNewRootDir);
                                }
                            }
                            catch { }
                        }
                        else
                            strNewRootDir = pathTextBox.Text;

                        // Every path must start with the source root followed by one separator. If
                        // a path is shorter than intPos + 1, Substring throws, and the per-file
                        // handler reports the file and moves on.
                        string strRelativePath = srcDocumentFiles[index].ToString().Substring(intPos + 1);
                        intIndex = strSourceDirectory.ToString().LastIndexOf('\\');
                        if (intIndex != -1)
                        {
                            // Each pass peels one leading folder name off strRelativePath, appends
                            // it to strNewRootDir and creates that level if missing; the loop
                            // stops when only the file name is left. Example: "Sub\Deep\a.docx"
                            // under "<output>\Docs" ends at "<output>\Docs\Sub\Deep" with "a.docx"
                            // left over.
                            while (intIndex != -1)
                            {
                                intIndex = strRelativePath.IndexOf('\\');
                                if (intIndex != -1)
                                {
                                    string strDir = strRelativePath.Substring(0, intIndex);
                                    // Both branches append the same segment; the existence check
                                    // only decides whether CreateDirectory is called.
                                    if (!Directory.Exists(strNewRootDir + "\\" + strDir))
                                    {
                                        strNewRootDir = strNewRootDir + "\\" + strDir;
                                        Directory.CreateDirectory(strNewRootDir);
                                    }
                                    else
                                        strNewRootDir = strNewRootDir + "\\" + strDir;

                                    strRelativePath = strRelativePath.Remove(0, intIndex + 1);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        // intDirID numbers files within a run of consecutive entries that share a
                        // parent folder. The first file gives 1, each further file in the same
                        // folder adds 1, and a change of folder resets it to 1. Example: A\x, A\y,
                        // B\z, A\w give 1, 2, 1, 1, because a folder seen again later starts over.
                        // A path with no backslash uses its list index instead.
                        string strNewDir = string.Empty;
                        intIndex = srcDocumentFiles[index].ToString().LastIndexOf('\\');
                        if (intIndex != -1)
                        {
                            strNewDir = srcDocumentFiles[index].ToString().Substring(0, intIndex);
                            if (strNewDir == strLstDir || strLstDir.Length == 0)
                                intDirID++;
                            else
                                intDirID = 1;

                            strLstDir = strNewDir;
                        }
                        else
                            intDirID = index;
                        // Passes the per-folder number, choice 2, the output folder built above
                        // and the full source path.
                        ConvertDocument(intDirID, 2, null, strNewRootDir, srcDocumentFiles[index].ToString(), "");
                    }
                    catch (Exception ex) { TopMostMessageBox.Show(ex.Message, strCaption); }
                }
                // The status word depends only on bClosing, so a cancelled run reads CANCELLED
                // however many files were already converted. bStoppedEarly adds a second dialog on
                // top of either status.
                string strMessage = string.Empty;
                if (bClosing)
                    strMessage = "CANCELLED";
                else
                    strMessage = "COMPLETED";
                strMessage = strMessage + "\n\n" + "Files are saved on " + pathTextBox.Text.Trim();

                string strDest = pathTextBox.Text;
                showTaskbar();
                DialogResult diaRes1 = TopMostMessageBox.Show(strMessage, strCaption);
                if (bStoppedEarly)
                {
                    strMessage = "Conversion was stopped before all files were processed.";
                    diaRes1 = TopMostMessageBox.Show(strMessage, strCaption);
                }
                // Explorer is opened on pathTextBox.Text itself, not on the per-source subfolder,
                // and only when that folder exists. The path is quoted so spaces in it stay part
                // of one argument.
                if (Directory.Exists(strDest))
                {
                    Process.Start("explorer.exe", "\"" + strDest + "\"");
                }
            }
            catch (Exception ex)
            {
                // Errors outside the per-file handler, such as those from the summary dialogs or
                // Process.Start, end up here and are shown in a plain MessageBox.
                DialogResult dialogResult1 = MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Performs the same walk as ConvertToMhtml step for step; only the choice handed to
        /// ConvertDocument differs.
        /// </summary>
        private void ConvertToHtml()
        {
            try
            {
                int intPos = strSourceDirectory.Length;
                string strLstDir = string.Empty;
                int intDirID = 0;
                for (int index = 0; index < srcDocumentFiles.Count; index++)
                {
                    try
                    {
                        // As in ConvertToMhtml, cancellation is honoured only between files.
                        if (bClosing) { break; }
                        try
                        {
                            if (strFolderNameForSkip.Length == 0)
                            {
                                int intPos11 = srcDocumentFiles[index].ToString().IndexOf("\\", 3);
                                if (intPos11 != -1)
                                {
                                    strSourceDirectory = srcDocumentFiles[index].ToString().Substring(0, intPos11);
                                    intPos = strSourceDirectory.Length;
                                }
                                else
                                {
                                    strSourceDirectory = srcDocumentFiles[index].ToString().Substring(0, 3);
                                    intPos = strSourceDirectory.Length;
                                }
                            }
                        }
                        catch { }
                        string strFileName = string.Empty;
                        int intIndex = srcDocumentFiles[index].ToString().LastIndexOf('\\');
                        if (intIndex != -1)
                        {
                            strFileName = srcDocumentFiles[index].ToString().Substring(intIndex + 1);

                            strParentDirectoryPath = srcDocumentFiles[index].ToString().Substring(0, intIndex);
                            string strLocalCurrentDir = strParentDirectoryPath;
                            if (strLocalCurrentDir.Length > 40)
                            {
                                strLocalCurrentDir = strLocalCurrentDir.Remove(0, strLocalCurrentDir.Length - 40);
                                strLocalCurrentDir = "..\\" + strLocalCurrentDir;
                            }
                            strParentDirectoryPath = strLocalCurrentDir;
                            intIndex = strFileName.ToString().LastIndexOf('.');
                            if (intIndex != -1) strFileName = strFileName.ToString().Substring(0, intIndex);

                        }
                        string strNewRootDir = string.Empty;
                        string strLstRoot = string.Empty;
                        intIndex = strSourceDirectory.ToString().LastIndexOf('\\');
                        if (intIndex != -1)
                        {
                            strLstRoot = strSourceDirectory.ToString().Substring(intIndex + 1);
                            strNewRootDir = strLstRoot;
                            try
                            {
                                strNewRootDir = pathTextBox.Text + "\\" + strNewRootDir;
                                if (!Directory.Exists(strNewRootDir))
                                {
                                    Directory.CreateDirectory(strNewRootDir);
                                }
                            }
                            catch { }
                        }
                        else
                            strNewRootDir = pathTextBox.Text;

                        string strRelativePath = srcDocumentFiles[index].ToString().Substring(intPos + 1);
                        intIndex = strSourceDirectory.ToString().LastIndexOf('\\');
                        if (intIndex != -1)
                        {
                            while (intIndex != -1)
                            {
                                intIndex = strRelativePath.IndexOf('\\');
                                if (intIndex != -1)
                                {
                                    string strDir = strRelativePath.Substring(0, intIndex);
                                    if (!Directory.Exists(strNewRootDir + "\\" + strDir))
                                    {
                                        strNewRootDir = strNewRootDir + "\\" + strDir;
                                        Directory.CreateDirectory(strNewRootDir);
                                    }
                                    else
                                        strNewRootDir = strNewRootDir + "\\" + strDir;

                                    strRelativePath = strRelativePath.Remove(0, intIndex + 1);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        string strNewDir = string.Empty;
                        intIndex = srcDocumentFiles[index].ToString().LastIndexOf('\\');
                        if (intIndex != -1)
                        {
                            strNewDir = srcDocumentFiles[index].ToString().Substring(0, intIndex);
                            if (strNewDir == strLstDir || strLstDir.Length == 0)
                                intDirID++;
                            else
                                intDirID = 1;

                            strLstDir = strNewDir;
                        }
                        else
                            intDirID = index;
                        // Passes choice 1 here, where ConvertToMhtml passes 2.
                        ConvertDocument(intDirID, 1, null, strNewRootDir, srcDocumentFiles[index].ToString(), "");
                    }
                    catch (Exception ex) { TopMostMessageBox.Show(ex.Message, strCaption); }
                }
                string strMessage = string.Empty;
                if (bClosing)
                    strMessage = "CANCELLED";
                else
                    strMessage = "COMPLETED";
                strMessage = strMessage + "\n\n" + "Files are saved on " + pathTextBox.Text.Trim();

                string strDest = pathTextBox.Text;
                showTaskbar();
                // The dialog result is not kept; the stop-early dialog and the Explorer launch
                // follow regardless of which button was pressed.
                TopMostMessageBox.Show(strMessage, strCaption);
                if (bStoppedEarly)
                {
                    strMessage = "Conversion was stopped before all files were processed.";
                    DialogResult diaRes1 = TopMostMessageBox.Show(strMessage, strCaption);
                }
                if (Directory.Exists(strDest))
                    Process.Start("explorer.exe", "\"" + strDest + "\"");
            }
            catch (Exception ex)
            {
                DialogResult dialogResult1 = MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Repeats the same walk, but the choice comes from the field m_conversionChoice. Its
        /// stop-early message speaks of pages rather than files.
        /// </summary>
        private void ConvertCheckedDocuments()
        {
            try
            {
                int intPos = strSourceDirectory.Length;
                string strLstDir = string.Empty;
                int intDirID = 0;
                for (int index = 0; index < srcDocumentFiles.Count; index++)
                {
                    try
                    {
                        if (bClosing) { break; }
                        try
                        {
                            if (strFolderNameForSkip.Length == 0)
                            {
                                int intPos11 = srcDocumentFiles[index].ToString().IndexOf("\\", 3);
                                if (intPos11 != -1)
                                {
                                    strSourceDirectory = srcDocumentFiles[index].ToString().Substring(0, intPos11);
                                    intPos = strSourceDirectory.Length;
                                }
                                else
                                {
                                    strSourceDirectory = srcDocumentFiles[index].ToString().Substring(0, 3);
                                    intPos = strSourceDirectory.Length;
                                }
                            }
                        }
                        catch { }
                        string strFileName = string.Empty;
                        int intIndex = srcDocumentFiles[index].ToString().LastIndexOf('\\');
                        if (intIndex != -1)
                        {
                            strFileName = srcDocumentFiles[index].ToString().Substring(intIndex + 1);

                            strParentDirectoryPath = srcDocumentFiles[index].ToString().Substring(0, intIndex);
                            string strLocalCurrentDir = strParentDirectoryPath;
                            if (strLocalCurrentDir.Length > 40)
                            {
                                strLocalCurrentDir = strLocalCurrentDir.Remove(0, strLocalCurrentDir.Length - 40);
                                strLocalCurrentDir = "..\\" + strLocalCurrentDir;
                            }
                            strParentDirectoryPath = strLocalCurrentDir;
                            intIndex = strFileName.ToString().LastIndexOf('.');
                            if (intIndex != -1) strFileName = strFileName.ToString().Substring(0, intIndex);

                        }
                        string strNewRootDir = string.Empty;
                        string strLstRoot = string.Empty;
                        intIndex = strSourceDirectory.ToString().LastIndexOf('\\');
                        if (intIndex != -1)
                        {
                            strLstRoot = strSourceDirectory.ToString().Substring(intIndex + 1);
                            strNewRootDir = strLstRoot;
                            try
                            {
                                strNewRootDir = pathTextBox.Text + "\\" + strNewRootDir;
                                if (!Directory.Exists(strNewRootDir))
                                {
                                    Directory.CreateDirectory(strNewRootDir);
                                }
                            }
                            catch { }
                        }
                        else
                            strNewRootDir = pathTextBox.Text;

                        string strRelativePath = srcDocumentFiles[index].ToString().Substring(intPos + 1);
                        intIndex = strSourceDirectory.ToString().LastIndexOf('\\');
                        if (intIndex != -1)
                        {
                            while (intIndex != -1)
                            {
                                intIndex = strRelativePath.IndexOf('\\');
                                if (intIndex != -1)
                                {
                                    string strDir = strRelativePath.Substring(0, intIndex);
                                    if (!Directory.Exists(strNewRootDir + "\\" + strDir))
                                    {
                                        strNewRootDir = strNewRootDir + "\\" + strDir;
                                        Directory.CreateDirectory(strNewRootDir);
                                    }
                                    else
                                        strNewRootDir = strNewRootDir + "\\" + strDir;

                                    strRelativePath = strRelativePath.Remove(0, intIndex + 1);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        string strNewDir = string.Empty;
                        intIndex = srcDocumentFiles[index].ToString().LastIndexOf('\\');
                        if (intIndex != -1)
                        {
                            strNewDir = srcDocumentFiles[index].ToString().Substring(0, intIndex);
                            if (strNewDir == strLstDir || strLstDir.Length == 0)
                                intDirID++;
                            else
                                intDirID = 1;

                            strLstDir = strNewDir;
                        }
                        else
                            intDirID = index;
                        // m_conversionChoice is read afresh on every call, so whatever it holds at
                        // that moment decides how this file is converted.
                        ConvertDocument(intDirID, m_conversionChoice, null, strNewRootDir, srcDocumentFiles[index].ToString(), "");
                    }
                    catch (Exception ex) { TopMostMessageBox.Show(ex.Message, strCaption); }
                }
                string strMessage = string.Empty;
                if (bClosing)
                    strMessage = "CANCELLED";
                else
                    strMessage = "COMPLETED";
                strMessage = strMessage + "\n\n" + "Files are saved on " + pathTextBox.Text.Trim();

                string strDest = pathTextBox.Text;
                showTaskbar();
                DialogResult diaRes1 = TopMostMessageBox.Show(strMessage, strCaption);
                if (bStoppedEarly)
                {
                    strMessage = "Conversion was stopped before all pages were processed.";
                    diaRes1 = TopMostMessageBox.Show(strMessage, strCaption);
                }
                if (Directory.Exists(strDest))
                {
                    Process.Start("explorer.exe", "\"" + strDest + "\"");
                }
            }
            catch (Exception ex)
            {
                DialogResult dialogResult1 = MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Returns everything before the last backslash, or the input unchanged when there is none.
        /// "C:\a\b.docx" gives "C:\a", and "b.docx" gives "b.docx". A trailing backslash is simply
        /// dropped, so "C:\a\" gives "C:\a".
        /// </summary>
        private string GetCurrentDirectory(string strTemp)
        {
            string newVal;
            int index = strTemp.LastIndexOf("\\");
            newVal = index != -1 ? strTemp.Substring(0, index) : strTemp;
            return newVal;
        }
        /// <summary>
        /// While m_conversionThread is non-null the window refuses to close. The thread is
        /// suspended only while the warning dialog is up, then resumed, and e.Cancel keeps the form
        /// open. With no thread, a Yes/No prompt decides: Yes kills the whole process at once, so
        /// no further shutdown code in it runs, and No cancels the close.
        /// </summary>
        private void OnMainWindowFormClosing(object Sender1, FormClosingEventArgs e)
        {
            string strMessage;
            MessageBoxButtons messageBoxButtons2;
            try
            {
                // Only the reference is tested, not whether the thread is still running.
                if (m_conversionThread != null)
                {
                    m_conversionThread.Suspend();
                    strMessage = "Process is running. Click on Cancel button to halt it.";
                    messageBoxButtons2 = MessageBoxButtons.OK;
                    DialogResult dialogResult = MessageBox.Show(strMessage, strCaption, messageBoxButtons2, MessageBoxIcon.Exclamation);
                    m_conversionThread.Resume();
                    e.Cancel = true;
                    return;
                }
                string strTemp1 = "Are you sure you want to close the application?";
                MessageBoxButtons messageBoxButtons1 = MessageBoxButtons.YesNo;
                DialogResult dialogResult1 = MessageBox.Show(strTemp1, strCaption, messageBoxButtons1, MessageBoxIcon.Question);
                if (dialogResult1 == DialogResult.Yes)
                {
                    Process.GetCurrentProcess().Kill();
                }
                else
                {
                    e.Cancel = true;
                }
            }
            catch { }
        }
        private void label2_Click(object Sender, EventArgs e)
        {
        }
        private void label3_Click(object Sender, EventArgs e)
        {
        }
        private void label5_Click(object Sender, EventArgs e)
        {
        }
        /// <summary>
        /// Acts only while the checkbox is visible. Checking it points the output path at the
        /// parent of strSourceDirectory, or at the root itself when it has no backslash, and
        /// disables migrateButton. Unchecking names a fresh timestamped Desktop folder and
        /// re-enables the button. Both branches set strOutputPathChanged to the string "True".
        /// </summary>
        private void OnOffice365CheckChanged(Object eventSender, EventArgs eventArgs)
        {
            if (this.office365CheckBox.Visible)
            {
                if (office365CheckBox.Checked == true)
                {
                    int intIndex = strSourceDirectory.ToString().LastIndexOf('\\');
                    if (intIndex != -1)
                    {
                        pathTextBox.Text = strSourceDirectory.Substring(0, intIndex);
                    }
                    else
                        pathTextBox.Text = strSourceDirectory;
                    strOutputPathChanged = "True";
                    migrateButton.Enabled = false;
                }
                else
                {
                    // The time uses hyphens instead of colons because a colon is not allowed in
                    // Windows folder names. The folder is only named here, not created.
                    string strDateTime = DateTime.Now.ToString("d-MMM-yyyy HH-mm-ss");
                    string strDesktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    strDesktopPath = strDesktopPath + "\\DOCXMigrator " + strDateTime;
                    pathTextBox.Text = strDesktopPath;
                    strOutputPathChanged = "True";
                    migrateButton.Enabled = true;
                }
            }
        }
        /// <summary>
        /// Runs rundll32 with strRunDllArguments when the executable exists at the fixed system
        /// path. It blocks the UI thread until that process exits, so CheckReadOnlyExist and
        /// DeleteReadOnly see the state the external process left behind. Any exception is
        /// swallowed.
        /// </summary>
        private void label1_Click(object Sender, EventArgs e)
        {
            try
            {
                if (File.Exists(@"c:\\WINDOWS\\system32\\rundll32.exe"))
                {
                    Process p = Process.Start(@"c:\\WINDOWS\\system32\\rundll32.exe", strRunDllArguments);
                    p.WaitForExit();
                    CheckReadOnlyExist();
                    DeleteReadOnly();
                }
            }
            catch { }
        }

        /// <summary>
        /// Opens a fixed web address. Unlike label1_Click there is no try block, so a launch
        /// failure escapes the handler.
        /// </summary>
        private void label4_Click(object Sender1, EventArgs e)
        {
            Process.Start(new ProcessStartInfo("http://www.vendor.example/"));
        }
        /// <summary>
        /// Any result other than Cancel sets bFilesPicked. Only the folder of the first selected
        /// file is used: it is written to selectedPathTextBox and LoadFolderTree is called. If
        /// anything throws, progressGroupBox is hidden.
        /// </summary>
        private void OnFileBtnClick(object Sender, EventArgs e)
        {
            try
            {
                DialogResult dialogResult = openFilesDialog.ShowDialog();
                if (dialogResult != DialogResult.Cancel)
                {
                    bFilesPicked = true;
                    string[] strFileList = openFilesDialog.FileNames;
                    int intCnt = strFileList.Length;
                    if (intCnt > 0)
                    {
                        // Path.DirectorySeparatorChar is the backslash on Windows, so this split
                        // matches the backslash-based parsing used elsewhere in this class.
                        int intIndex = strFileList[0].ToString().LastIndexOf(Path.DirectorySeparatorChar);
                        if (intIndex != -1)
                        {
                            string strInputDir = strFileList[0].Substring(0, intIndex);
                            selectedPathTextBox.Text = strInputDir;
                            LoadFolderTree();
                        }
                    }
                }
            }
            catch
            {
                progressGroupBox.Visible = false;
            }
        }

        /// <summary>
        /// Adds one node and records it in nodeLastAdded. On an empty tree the call creates the
        /// root, ignores treeNodes, and selects and focuses the new root. Later calls add a child
        /// of treeNodes. The name serves as both key and text, and the two image indices set the
        /// normal and selected images.
        /// </summary>
        public void AddNode(TreeNode treeNodes, string strSource, int iImage, int yImage)
        {
            // Shows the name being added, which gives a running loading message while ShowPath
            // works.
            this.progressLabel.Text = strSource + " Loading please wait...";
            if (folderTreeView.Nodes.Count == 0)
            {
                nodeLastAdded = folderTreeView.Nodes.Add(strSource, strSource, iImage, yImage);
                folderTreeView.SelectedNode = folderTreeView.Nodes[0];
                folderTreeView.Focus();
            } 
            else
            {
                nodeLastAdded = treeNodes.Nodes.Add(strSource, strSource, iImage, yImage);
            }
            // ExpandAll runs after every addition, so the tree stays fully expanded throughout
            // loading.
            folderTreeView.ExpandAll();
        }

        /// <summary>
        /// Fills the tree below treeNode, first with the .docx files directly in strFolder (image
        /// index 23), then with each subfolder that holds a .docx at any depth (image index 2). It
        /// recurses into each such subfolder's new node. bStopLoading is checked before every file
        /// and folder so loading can be abandoned part-way. Errors reading strFolder itself are
        /// swallowed and leave the node as far as it got.
        /// </summary>
        private void ShowPath(string strFolder, TreeNode treeNode)
        {
            try
            {
                string strTemp = string.Empty;
                string[] strDocuments = Directory.GetFiles(strFolder, "*.docx", SearchOption.TopDirectoryOnly);
                for (int index = 0; index < strDocuments.Length; index++)
                {
                    if (bStopLoading) { break; }
                    strTemp = strDocuments[index];
                    if (strTemp.ToLower().EndsWith(".docx") || strTemp.ToLower().EndsWith(".doc"))
                    {
                        string strFileName = string.Empty;
                        int intIndex = strTemp.ToString().LastIndexOf(Path.DirectorySeparatorChar);
                        if (intIndex != -1)
                        {
                            strFileName = strTemp.ToString().Substring(intIndex + 1);
                        }

                        // Invoke runs AddNode on the control's thread and waits for it to finish.
                        folderTreeView.Invoke(new AddNodeDelegate(AddNode), new object[] { treeNode, strFileName, 23, 23 });
                    }
                }
                strTemp = String.Empty;
                string[] strSubFolders = Directory.GetDirectories(strFolder, "*.*", SearchOption.TopDirectoryOnly);
                for (int index = 0; index < strSubFolders.Length; index++)
                {
                    if (bStopLoading) { break; }
                    strTemp = strSubFolders[index];
                    string strDirName = string.Empty;
                    int intIndex = strTemp.ToString().LastIndexOf(Path.DirectorySeparatorChar);
                    if (intIndex != -1)
                    {
                        strDirName = strTemp.ToString().Substring(intIndex + 1);
                    }

                    try
                    {
                        // The AllDirectories scan means a subfolder is listed only if some .docx
                        // exists somewhere beneath it, so folders without Word files never appear.
                        // If any folder below cannot be read, the scan throws and the catch drops
                        // this whole subfolder.
                        string[] strFiles = Directory.GetFiles(strTemp, "*.docx", SearchOption.AllDirectories);
                        if (strFiles.Length != 0)
                        {
                            bool blnWordFile = false;
                            for (int i = 0; i < strFiles.Length; i++)
                            {
                                if (bStopLoading) { break; }
                                string strFile = strFiles[i];
                                if (strFile.ToLower().EndsWith(".docx") || strFile.ToLower().EndsWith(".doc"))
                                {
                                    blnWordFile = true;
                                    break;
                                }
                            }
                            if (blnWordFile)
                            {
                                folderTreeView.Invoke(new AddNodeDelegate(AddNode), new object[] { treeNode, strDirName, 2, 2 });
                                // Because Invoke waited, nodeLastAdded is the folder node just
                                // added, and the recursive call hangs the folder's contents under
                                // it. The recursion then overwrites the field, which is harmless
                                // because it is read only once, right after this folder's own
                                // Invoke.
                                ShowPath(strTemp, nodeLastAdded);
                            }
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }
    }
}
