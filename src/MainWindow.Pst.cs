/*
 * Sets up the Aspose licenses, lets the user pick an output folder or file, builds per-message
 * folder names, and writes a list of source files into a Unicode PST whose folders mirror the
 * source directory tree. OnMigrateBtnClick puts the chosen destination into pathTextBox, and
 * ConvertToPst later reads that box as the PST path. The conversion loop checks the shared
 * bClosing flag to stop early. It ends by calling ProcessComplete, which can run from another
 * thread and clears pathTextBox, so anything that needs that path must read it before the call.
 * The form also shares m_conversionChoice, m_iNameSelection, srcDocumentFiles and
 * strSourceDirectory across these methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Aspose.Email;
using Aspose.Email.Storage.Pst;

namespace DOCXMigrator
{
    /// <summary>
    /// This is the main window of the Word document conversion.
    /// </summary>
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Loads the Aspose licenses.
        /// </summary>
        private void LoadLicense()
        {
            // Each license sits in its own try block, so a failure loading the Email license does
            // not stop the Words license from loading.
            try
            {
                //This is the Aspose.Email license data.
                String asposeEmailLicenseData = "LICENSE_DATA_PLACEHOLDER";

                // The Base64 text is decoded to bytes, read as UTF-8 text, then encoded back to
                // UTF-8 bytes for the stream passed to SetLicense.
                byte[] data = Convert.FromBase64String(asposeEmailLicenseData);
                string decodedString = System.Text.Encoding.UTF8.GetString(data);
                Byte[] byteArray = Encoding.UTF8.GetBytes(decodedString);
                MemoryStream stream = new MemoryStream(byteArray);

                Aspose.Email.License license = new Aspose.Email.License();
                license.SetLicense(stream);
            }
            catch
            {
                //Ignore the error, use the evaluation copy.
            }

            // Same steps as the block above, using the Aspose.Words license class.
            try
            {
                //This is the Aspose.Words license data.
                String asposeWordsLicenseData = "LICENSE_DATA_PLACEHOLDER";

                byte[] data = Convert.FromBase64String(asposeWordsLicenseData);
                string decodedString = System.Text.Encoding.UTF8.GetString(data);
                Byte[] byteArray = Encoding.UTF8.GetBytes(decodedString);
                MemoryStream stream = new MemoryStream(byteArray);

                //Initialize the license to use Aspose.Words API.
                Aspose.Words.License license = new Aspose.Words.License();
                license.SetLicense(stream);
            }
            catch
            {
                //Ignore the error, use the evaluation copy.
            }
        }

        /// <summary>
        /// Restores the form after a conversion ends or fails, and may be called from the worker
        /// that runs the conversion.
        /// </summary>
        private void ProcessComplete()
        {
            try
            {
                // When called off the UI thread, Invoke runs this same method again on the UI
                // thread and waits for it, so the controls are only changed by the thread that
                // owns them.
                if (this.progressGroupBox.InvokeRequired)
                {
                    ProcessCompleteDelegate pcDel = new ProcessCompleteDelegate(ProcessComplete);
                    this.Invoke(pcDel, new object[] { });
                }
                else
                {
                    //Hide the progress bar.
                    processButton.Enabled = true;
                    this.progressBar.Visible = false;
                    this.progressLabel.Visible = false;
                    // The process button is re-enabled with the text "Close" for the next click.
                    processButton.Text = "Close";
                    // Resetting the cancel flag keeps the next run from stopping at its first
                    // file.
                    bClosing = false;
                    //Turn on the controls.
                    modeComboBox.Enabled = true;
                    pathTextBox.Enabled = true;
                    migrateButton.Enabled = true;
                    //Clear the output path text box.
                    pathTextBox.Text = string.Empty;
                    // Dropping the thread reference marks that no conversion is running; the empty
                    // catch below also swallows errors such as touching a disposed form.
                    m_conversionThread = null;
                }
            }
            catch
            {
                //Ignore.
            }
        }

        /// <summary>
        /// Browse for a folder/pst depending on the selection.
        /// </summary>
        /// <param name="sender">Object that raisd the event.</param>
        /// <param name="e">Event args for the click event.</param>
        private void OnMigrateBtnClick(object sender, System.EventArgs e)
        {
            string strDateTime;
            string strParentOutputFolderPath;
            // Choice 7 asks for a single output file; every other choice asks for a folder.
            if (m_conversionChoice != 7)
            {
                // On OK, a new subfolder named with the current timestamp is created under the
                // chosen folder, so each run writes to a fresh directory.
                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    //Create the parent folder.
                    strDateTime = System.DateTime.Now.ToString("yyyyMMdd HHmmss");
                    strParentOutputFolderPath = folderBrowserDialog.SelectedPath;
                    strParentOutputFolderPath = strParentOutputFolderPath + "\\" + strDateTime;
                    System.IO.Directory.CreateDirectory(strParentOutputFolderPath);
                    pathTextBox.Text = strParentOutputFolderPath;

                    //Set the global vars.
                    strMessage = "Folder";
                }
            }
            else if (m_conversionChoice == 7)
            {
                strDateTime = System.DateTime.Now.ToString("yyyyMMdd HHmmss");
                // The save dialog opens with a default name built from a timestamp; nothing is
                // written to disk until the conversion runs.
                string strOutputFilePath = @"C:\mboxConversion_" + strDateTime;
                saveFileDialog.FileName = strOutputFilePath;
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    pathTextBox.Text = saveFileDialog.FileName;
                    //Set the global vars.
                    strMessage = "File";
                }
            }
        }

        /// <summary>
        /// Initializes the form controls.
        /// </summary>
        /// <returns>Always true.</returns>
        private bool InitializeForm()
        {
            //Reset the naming convention choice.
            m_iNameSelection = 0;

            //Set the folder name selection to folder name.
            serverComboBox.SelectedIndex = 0;

            //Select folder options to current folder
            modeComboBox.SelectedIndex = 0;

            //Reset the conversion choice.
            m_conversionChoice = 0;

            //Fill output path with desktop folder.
            string strDateTime;
            string strFolderPath;
            // The default path is the Desktop plus a timestamp subfolder; unlike
            // OnMigrateBtnClick, this method does not create the folder.
            strDateTime = System.DateTime.Now.ToString("yyyyMMdd HHmmss");
            strFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            strFolderPath = strFolderPath + "\\" + strDateTime;
            pathTextBox.Text = strFolderPath;

            // Whatever this branch does to exchangeCheckBox, the assignment after it always leaves
            // the box disabled, so the branch only decides whether the warning label shows.
            if (m_retainFolderStructure)
            {
                exchangeCheckBox.Enabled = false;
                warningLabel.Visible = true;
            }
            else
            {
                exchangeCheckBox.Enabled = true;
                warningLabel.Visible = false;
            }

            //Set the initial recursion choice to false.
            exchangeCheckBox.Enabled = false;
            return true;
        }

        /// <summary>
        /// Gets the folder name depending on the type of naming convention and the data given.
        /// </summary>
        /// <param name="srcMessage">Aspose.Email.MailMessage object containing message data.</param>
        /// <param name="iFolderCount">The folder count used by the numbered naming convention.</param>
        /// <param name="mailFolderName">Path of the mbox file.</param>
        /// <returns>The folder name.</returns>
        private string GetFolderName(Aspose.Email.MailMessage srcMessage, int iFolderCount, string mailFolderName)
        {
            // Each part starts as an empty string, so a part that cannot be read simply leaves its
            // slot empty in the name.
            string strFolderName = string.Empty;
            string strSubject = string.Empty;
            string strSender = string.Empty;
            string strDay = string.Empty;
            string strMonth = string.Empty;
            string strYear = string.Empty;
            string strHour = string.Empty;
            string strMinute = string.Empty;
            string strSecond = string.Empty;
            // These characters are not allowed in Windows file names or cause path problems, and
            // each one is replaced with an underscore.
            char[] illegalChars = new char[] { ':', '*', '?', '>', '<', '|', '"', '\\', '/', '\t', '\n' };

            // A null Subject throws inside the try, so the subject part stays empty instead of
            // stopping the method.
            try
            {
                //Grab a valid subject line and remove illegal chars.
                if (srcMessage.Subject.ToString().Length > 0)
                {
                    strSubject = srcMessage.Subject.ToString();
                    foreach (char illegalChar in illegalChars)
                        strSubject = strSubject.Replace(illegalChar, '_');
                }
            }
            catch
            {
            }

            try
            {
                //Grab a valid sender and remove illegal chars.
                if (srcMessage.From.ToString().Length > 0)
                {
                    strSender = srcMessage.From.ToString();
                    foreach (char illegalChar in illegalChars)
                        strSender = strSender.Replace(illegalChar, '_');
                }
            }
            catch
            {
            }

            // The date parts are not zero-padded, so 9:05 gives hour "9" and minute "5".
            try
            {
                //Grab a valid date.
                strDay = srcMessage.Date.Day.ToString();
                strMonth = srcMessage.Date.Month.ToString();
                strYear = srcMessage.Date.Year.ToString();
                strHour = srcMessage.Date.Hour.ToString();
                strMinute = srcMessage.Date.Minute.ToString();
                strSecond = srcMessage.Date.Second.ToString();
            }
            catch
            {
            }

            //Create the naming convention based from the user.
            if (m_iNameSelection == 0)
            {
                //Use the mbox file name without its extension.
                string tempFolderName = string.Empty;
                // With mailFolderName "C:\mail\inbox.mbox", this yields "inbox"; if the path has
                // no backslash, the name stays empty.
                int iTemp = mailFolderName.LastIndexOf('\\');
                if (iTemp != -1)
                {
                    tempFolderName = mailFolderName.Substring(iTemp + 1);
                    iTemp = tempFolderName.ToString().LastIndexOf('.');
                    if (iTemp != -1)
                        tempFolderName = tempFolderName.ToString().Substring(0, iTemp);
                }

                strFolderName = tempFolderName;
            }
            else if (m_iNameSelection == 1)
            {
                strFolderName = strSubject + "-" + strDay + "-" + strMonth + "-" + strYear;
            }
            else if (m_iNameSelection == 2)
            {
                strFolderName = strSender + "-" + strSubject + "-" + strYear + "-" + strMonth + "-" + strDay;
            }
            else if (m_iNameSelection == 3)
            {
                strFolderName = strSender + "-" + strSubject + "-" + strDay + "-" + strMonth + "-" + strYear;
            }
            else if (m_iNameSelection == 4)
            {
                strFolderName = strDay + "-" + strMonth + "-" + strYear + "-" + strSender + "-" + strSubject;
            }
            else if (m_iNameSelection == 5)
            {
                strFolderName = strYear + "-" + strMonth + "-" + strDay + "-" + strHour + "-" + strMinute + "-" + strSecond + "-" + strSender + "-" + strSubject;
            }
            else if (m_iNameSelection == 6)
            {
                // Hour and minute are joined with no separator, so 9:05 gives "95" at the end of
                // the name.
                strFolderName = strYear + "-" + strMonth + "-" + strDay + "-" + strHour + strMinute;
            }
            else if (m_iNameSelection == 7)
            {
                strFolderName = strSender + "-" + strYear + "-" + strMonth + "-" + strDay + "-" + strHour + strMinute;
            }
            else if (m_iNameSelection == 8)
            {
                strFolderName = strMonth + "-" + strDay + "-" + strYear + "-" + strSubject + "-" + strSender;
            }
            else if (m_iNameSelection == 9)
            {
                strFolderName = strYear + "-" + strMonth + "-" + strDay + "-" + strSender + "-" + strSubject;
            }
            else if (m_iNameSelection == 10)
            {
                // Selection 10 uses only the caller's count; a selection outside 0 to 10 returns
                // an empty string.
                strFolderName = iFolderCount.ToString();
            }

            return strFolderName;
        }

        //Convert Files Here
        private void ConvertToPst()
        {
            // An exception here, for example while creating the PST, goes to the outer catch,
            // which shows the message and restores the form.
            try
            {
                //Create a new PersonalStorage object.
                PersonalStorage pst = PersonalStorage.Create(pathTextBox.Text.Trim(), FileFormatVersion.Unicode);
                // The store's display name is set to the save dialog's file name.
                pst.Store.ChangeDisplayName(saveFileDialog.FileName);

                int iPathLength = strSourceDirectory.Length;
                string strOldFileName = string.Empty;
                // iIterator numbers the files inside one source directory, and strOldFileName
                // holds the directory of the previous file.
                int iIterator = 0;

                //Read each checked document into the PersonalStorage object.
                for (int i = 0; i < srcDocumentFiles.Count; i++)
                {
                    // An error on one file is shown and the loop moves on to the next file.
                    try
                    {
                        //Exit the process if cancelled.
                        if (bClosing)
                        {
                            break;
                        }

                        try
                        {
                            if (strFolderNameForSkip.Length == 0)
                            {
                                // The search for ":\" starts at index 3, past the leading drive
                                // prefix; if a later match exists, the text before it becomes the
                                // source directory.
                                int iIndex = srcDocumentFiles[i].ToString().IndexOf(@":\", 3);
                                if (iIndex != -1)
                                {
                                    strSourceDirectory = srcDocumentFiles[i].ToString().Substring(0, iIndex);
                                    iPathLength = strSourceDirectory.Length;
                                }
                                else
                                {
                                    // Example: for "C:\mail\x.mbox" the root is "C:\" and
                                    // iPathLength becomes 2, so the relative path taken from index
                                    // 3 is "mail\x.mbox".
                                    strSourceDirectory = srcDocumentFiles[i].ToString().Substring(0, 3);
                                    //The drive root ends in its separator, where the relative path begins.
                                    iPathLength = strSourceDirectory.Length - 1;
                                }
                            }

                        }
                        catch
                        {

                        }

                        FolderInfo newFolderInfo = null;
                        string strRootFolderName = string.Empty;
                        // The last segment of the source directory names the top folder; for a
                        // bare drive root like "C:\" that segment is empty.
                        int iIndexBegin = strSourceDirectory.ToString().LastIndexOf(@"\");

                        if (iIndexBegin != -1)
                        {
                            //This is the parent folder.
                            strRootFolderName = strSourceDirectory.ToString().Substring(iIndexBegin + 1);
                            try
                            {
                                // If creating the folder throws, the store's existing Inbox is
                                // used instead.
                                newFolderInfo = pst.CreatePredefinedFolder(strRootFolderName, StandardIpmFolder.Inbox);
                            }
                            catch
                            {
                                newFolderInfo = pst.GetPredefinedFolder(StandardIpmFolder.Inbox);
                            }

                        }
                        else
                        {
                            // With no backslash in the source directory, a fixed folder name is
                            // used under the Inbox.
                            newFolderInfo = pst.CreatePredefinedFolder("CalsaRen-Email", StandardIpmFolder.Inbox);
                        }

                        //Create the right directories before writing.
                        string strFileNameWithPath = srcDocumentFiles[i].ToString().Substring(iPathLength + 1);
                        // strFileNameWithPath, taken just above, is the file path relative to the
                        // source directory.
                        iIndexBegin = strSourceDirectory.ToString().LastIndexOf(@"\");

                        if (iIndexBegin != -1)
                        {
                            // strParentDirectoryPath keeps at most the last 40 characters of the
                            // file's directory, prefixed with "..."; a 50-character path becomes
                            // 43 characters.
                            int iTemp = srcDocumentFiles[i].ToString().LastIndexOf(@"\");
                            if (iTemp != -1)
                            {
                                strParentDirectoryPath = srcDocumentFiles[i].ToString().Substring(0, iTemp);
                                string strTemp2 = strParentDirectoryPath;
                                if (strTemp2.Length > 40)
                                {
                                    strTemp2 = strTemp2.Remove(0, strTemp2.Length - 40);
                                    strTemp2 = "..." + strTemp2;
                                }
                                strParentDirectoryPath = strTemp2;
                            }

                            // Each loop pass takes one directory segment off the relative path. An
                            // existing subfolder with that name is reused and a missing one is
                            // added, so files from the same directory land in the same PST folder.
                            while (iIndexBegin != -1)
                            {
                                iIndexBegin = strFileNameWithPath.IndexOf(@"\");
                                if (iIndexBegin != -1)
                                {
                                    string strSubFolderName = strFileNameWithPath.Substring(0, iIndexBegin);
                                    FolderInfo mFolderInfo = newFolderInfo.GetSubFolder(strSubFolderName);
                                    if (mFolderInfo == null)
                                        newFolderInfo = newFolderInfo.AddSubFolder(strSubFolderName);
                                    else
                                        newFolderInfo = mFolderInfo;
                                    // Example: "mail\work\x.mbox" walks into "mail", then "work",
                                    // and leaves "x.mbox".
                                    strFileNameWithPath = strFileNameWithPath.Remove(0, iIndexBegin + 1);
                                }
                                else
                                {
                                    //exit the loop.
                                    break;
                                }
                            }
                        }

                        string strPath = string.Empty;
                        int ilastIndex = srcDocumentFiles[i].ToString().LastIndexOf(@"\");
                        if (ilastIndex != -1)
                        {
                            //Adding messages under root folder.
                            strPath = srcDocumentFiles[i].ToString().Substring(0, ilastIndex);
                            // Files in the same directory are numbered 1, 2, 3, and the count
                            // restarts at 1 when the directory changes. For a\1, a\2, b\3 the
                            // numbers are 1, 2, 1.
                            if (strPath == strOldFileName || strOldFileName.Length == 0)
                                iIterator++;
                            else
                                iIterator = 1;
                            strOldFileName = strPath;
                        }
                        else
                            iIterator = i;

                        // The file is converted into the PST folder found above, using the running
                        // number and the current conversion choice.
                        ConvertDocument(iIterator, m_conversionChoice, newFolderInfo, string.Empty, srcDocumentFiles[i].ToString(), string.Empty);
                    }
                    catch (Exception ex)
                    {
                        // After a cancel breaks the loop, the PST is still disposed below, which
                        // closes the file.
                        TopMostMessageBox.Show(ex.Message, strCaption);
                    }

                }

                //Close the PST.
                pst.Dispose();

                //Completed. Show message box.
                string strMsg;
                if (bClosing)
                    strMsg = "The operation has been cancelled.";
                else
                    strMsg = "The operation has been completed.";

                // The message is built from pathTextBox before ProcessComplete clears that box.
                strMsg = strMsg + "\nThe specified MBOX messages are converted to: " + pathTextBox.Text.Trim();

                string strOpenPath = string.Empty;
                int indexPath = pathTextBox.Text.LastIndexOf(@"\");
                if (indexPath != -1)
                {
                    // Keeps the directory with its trailing backslash; "C:\out\x.pst" gives
                    // "C:\out\".
                    strOpenPath = pathTextBox.Text.Remove(indexPath + 1);
                }

                // The form is restored before the blocking message boxes, so the controls are
                // usable while the messages are shown.
                ProcessComplete();


                TopMostMessageBox.Show(strMsg, strCaption);

                // The Explorer window opens only if the PST's directory exists.
                if (m_retainFolderStructure)
                {
                    strMsg = "If you prefer to export to PST without retaining the original folder structure," +
                                " do not use the 'Retain Folder Structure' option next time.";
                    DialogResult dResult = TopMostMessageBox.Show(strMsg, strCaption);
                }

                //Open folder after completion.
                if (Directory.Exists(strOpenPath))
                    System.Diagnostics.Process.Start("explorer", strOpenPath);

            }
            catch (Exception exc)
            {
                // On failure, the form is still restored so the user can start again.
                MessageBox.Show(exc.Message);
                ProcessComplete();
            }

        }
    }
}
