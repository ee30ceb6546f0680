/*
 * Drives the main window end to end through WindowHost. Each test builds a fixed source tree and
 * loads it into the folder tree, then changes controls on the UI thread and reads the window's
 * private fields or the message boxes it shows. Conversions run on the window's own thread, so
 * tests that convert first wait for the expected box and then for m_conversionThread to read null
 * before they check files. Converted files are read back with the Open XML SDK, MimeKit and
 * MsgReader. xUnit makes a new instance for each test, so each test gets its own window and
 * temporary folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DocumentFormat.OpenXml.Packaging;
using MimeKit;
using MsgReader.Outlook;
using Xunit;

namespace DOCXMigrator.Tests
{
    public class JobTests : IDisposable
    {
        private readonly WindowHost host = new WindowHost();
        private readonly string source;
        private readonly string output;

        /// <summary>
        /// The source holds Report.docx with two paragraphs, Sub/Letter.docx whose page break gives
        /// it two pages, an Empty folder and a text file, so tests can see that folders without
        /// documents and non-.docx files are left out.
        /// </summary>
        public JobTests()
        {
            source = Path.Combine(host.Folder, "src");
            output = Path.Combine(host.Folder, "out");
            host.MakeDocument("src/Report.docx", "Hello report", "Second line");
            host.MakeDocument("src/Sub/Letter.docx", "Dear reader", "\f", "Page two text");
            Directory.CreateDirectory(Path.Combine(source, "Empty"));
            File.WriteAllText(Path.Combine(source, "notes.txt"), "not a document");
        }

        public void Dispose()
        {
            host.Dispose();
        }

        /// <summary>
        /// Converted files land in an "output" subfolder of the chosen output path, not in the path
        /// itself.
        /// </summary>
        private string Output(string name)
        {
            return Path.Combine(output, "output", name);
        }

        [Fact]
        public void Start_SelectsTheFirstChoicesAndADatedDesktopOutput()
        {
            Assert.Equal(0, host.Get<ComboBox>("modeComboBox").SelectedIndex);
            Assert.Equal(0, host.Get<ComboBox>("serverComboBox").SelectedIndex);
            // The default output path is the desktop folder followed by today's date as yyyyMMdd,
            // and the Exchange box starts disabled.
            Assert.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\" + DateTime.Now.ToString("yyyyMMdd"), host.Get<TextBox>("pathTextBox").Text);
            Assert.False(host.Get<CheckBox>("exchangeCheckBox").Enabled);
        }

        [Fact]
        public void ChoosingAFolder_ListsItsDocumentsAndTheFoldersThatHoldSome()
        {
            TreeView tree = host.LoadTree(source);
            host.Ui(() =>
            {
                TreeNode root = tree.Nodes.Cast<TreeNode>().Single();
                Assert.Equal(source, root.Text);
                // Only Report.docx and Sub are listed, since notes.txt is not a .docx and Empty
                // holds no document.
                Assert.Equal(new[] { "Report.docx", "Sub" }, root.Nodes.Cast<TreeNode>().Select(node => node.Text));
                Assert.Equal(23, root.Nodes[0].ImageIndex);
                Assert.Equal("Letter.docx", root.Nodes[1].Nodes.Cast<TreeNode>().Single().Text);
                host.Get<Button>("selectFolderButton").PerformClick();
                Assert.False(tree.Visible);
                // After the folder is chosen the tree hides. Each of the EML and file buttons must
                // then be the visible control found 5 pixels inside its own corner, so nothing
                // left over covers them.
                foreach (Button button in new[] { host.Get<Button>("emlButton"), host.Get<Button>("fileButton") })
                    Assert.Same(button, button.Parent.GetChildAtPoint(button.Location + new System.Drawing.Size(5, 5), GetChildAtPointSkip.Invisible));
            });
            // Loading a second folder must replace the root node, not add a second one.
            string second = Path.GetDirectoryName(host.MakeDocument("second/Other.docx", "Other text"));
            host.LoadTree(second);
            host.Ui(() => Assert.Equal(new[] { second, "Other.docx" }, new[] { tree.Nodes[0].Text, tree.Nodes[0].Nodes[0].Text }));
        }

        [Fact]
        public void CheckingAFolder_ChecksTheDocumentsUnderIt()
        {
            TreeView tree = host.LoadTree(source);
            // Checking the Sub node adds only the documents beneath it to srcDocumentFiles, as
            // full backslash-joined paths.
            host.Ui(() => tree.Nodes[0].Nodes[1].Checked = true);
            Assert.Equal(new object[] { source + "\\Sub\\Letter.docx" }, host.Get<System.Collections.ArrayList>("srcDocumentFiles").ToArray());
            // Checking the root lists Report before Letter, in tree order, and unchecking it
            // empties the list.
            host.Ui(() => tree.Nodes[0].Checked = true);
            Assert.Equal(new object[] { source + "\\Report.docx", source + "\\Sub\\Letter.docx" }, host.Get<System.Collections.ArrayList>("srcDocumentFiles").ToArray());
            host.Ui(() => tree.Nodes[0].Checked = false);
            Assert.Empty(host.Get<System.Collections.ArrayList>("srcDocumentFiles"));
        }

        [Fact]
        public void MessageConversions_AloneOfferTheSenderAndDate()
        {
            // Of these choices only 5, 6 and 7 enable the sender box and show the merge box, while
            // 3 keeps both off; each change is copied into m_conversionChoice.
            foreach (int conversion in new[] { 3, 5, 6, 7 })
            {
                host.Ui(() => host.Get<ComboBox>("modeComboBox").SelectedIndex = conversion);
                Assert.Equal(conversion, host.Get<int>("m_conversionChoice"));
                Assert.Equal(conversion >= 5, host.Get<TextBox>("optionTextBox").Enabled);
                Assert.Equal(conversion >= 5, host.Get<CheckBox>("mergeCheckBox").Visible);
            }
        }

        [Fact]
        public void SaveInSourceFolder_OutputsBesideTheSourceUntilUnchecked()
        {
            host.LoadTree(source);
            // Checking office365CheckBox sets the output path to the source folder and disables
            // migrateButton. Unchecking it restores a desktop path starting with "DOCXMigrator "
            // and enables the button again.
            host.Ui(() => host.Get<CheckBox>("office365CheckBox").Checked = true);
            Assert.Equal(source, host.Get<TextBox>("pathTextBox").Text);
            Assert.False(host.Get<Button>("migrateButton").Enabled);
            host.Ui(() => host.Get<CheckBox>("office365CheckBox").Checked = false);
            Assert.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\DOCXMigrator ", host.Get<TextBox>("pathTextBox").Text);
            Assert.True(host.Get<Button>("migrateButton").Enabled);
        }

        /// <summary>
        /// Each row pairs a choice index with the extension it writes and the text the output must
        /// begin with; the extension's case must match exactly as written.
        /// </summary>
        [Theory]
        [InlineData(0, ".pdf", "%PDF")]
        [InlineData(1, ".HTML", "<!DOCTYPE html>")]
        [InlineData(2, ".MHTML", "From:")]
        [InlineData(3, ".txt", "Hello report")]
        [InlineData(4, ".RTF", "{\\rtf1")]
        [InlineData(8, ".XPS", "Hello report")]
        [InlineData(9, ".PS", "%!PS")]
        [InlineData(10, ".emf", "Hello report")]
        [InlineData(11, ".epub", "Hello report")]
        [InlineData(12, ".oxps", "Hello report")]
        [InlineData(17, ".tiff", "II*")]
        [InlineData(18, ".doc9", "Hello report")]
        [InlineData(20, ".docm", "PK")]
        public void Convert_WritesEachDocumentInTheChosenFormat(int conversion, string extension, string start)
        {
            // Convert returns once the click is made, so the test waits for the COMPLETED box,
            // whose text names the output path, and then for the worker thread to end before
            // reading files.
            host.Convert(source, conversion, output);
            Assert.StartsWith("COMPLETED\n\nFiles are saved on " + output, host.WaitForMessage("COMPLETED"));
            host.WaitForEnd();
            Assert.StartsWith(start, File.ReadAllText(Output("Report" + extension)));
            // Letter is looked for directly in the output folder, beside Report, not in a Sub
            // folder.
            Assert.True(File.Exists(Output("Letter" + extension)));
        }

        [Fact]
        public void ConvertToDocx_WritesAWordDocumentAndResetsTheScreen()
        {
            host.Convert(source, 19, output);
            host.WaitForMessage("COMPLETED");
            host.WaitForEnd();
            // InnerText joins the paragraphs with no separator, so the two paragraphs read as
            // "Hello reportSecond line".
            using (WordprocessingDocument document = WordprocessingDocument.Open(Output("Report.docx"), false))
                Assert.Equal("Hello reportSecond line", document.MainDocumentPart.Document.Body.InnerText);
            // When the conversion ends, the window clears the output path and enables the choice
            // box again.
            Assert.Equal(string.Empty, host.Get<TextBox>("pathTextBox").Text);
            Assert.True(host.Get<ComboBox>("modeComboBox").Enabled);
            string folder = source + "\\Sub";
            // The label shows "..\" plus the last 40 characters of the Sub folder's path plus " :
            // 1". The temporary folder name alone is 45 characters ("docxmigrator-" and 32 hex
            // digits), so the path is always longer than 40 and Substring has enough to cut.
            Assert.Equal("..\\" + folder.Substring(folder.Length - 40) + " : 1", host.Get<Label>("progressLabel").Text);
            // After the run, clicking processButton hides the progress group.
            host.Ui(() => host.Get<Button>("processButton").PerformClick());
            Assert.False(host.Get<GroupBox>("progressGroupBox").Visible);
        }

        [Theory]
        [InlineData(13, ".jpeg", new byte[] { 0xFF, 0xD8 })]
        [InlineData(14, ".gif", new byte[] { 0x47, 0x49 })]
        [InlineData(15, ".bmp", new byte[] { 0x42, 0x4D })]
        [InlineData(16, ".png", new byte[] { 0x89, 0x50 })]
        public void ConvertToImages_WritesOneImageAPageForLongerDocuments(int conversion, string extension, byte[] start)
        {
            host.Convert(source, conversion, output);
            host.WaitForMessage("COMPLETED");
            host.WaitForEnd();
            // Report has one page and keeps its name, while Letter's page break splits it into
            // Letter_1 and Letter_2. Each file must begin with the row's two bytes, and no plain
            // Letter image may exist.
            foreach (string name in new[] { "Report", "Letter_1", "Letter_2" })
                Assert.Equal(start, File.ReadAllBytes(Output(name + extension)).Take(2));
            Assert.False(File.Exists(Output("Letter" + extension)));
        }

        [Fact]
        public void ConvertToEml_WritesAMailFromTheSenderOnTheChosenDate()
        {
            // The sender, merge box and date are set before converting, so they apply to every
            // message written.
            host.Ui(() =>
            {
                host.Get<TextBox>("optionTextBox").Text = "writer@example.com";
                host.Get<CheckBox>("mergeCheckBox").Checked = true;
                host.Get<DateTimePicker>("dateTimePicker").Value = new DateTime(2020, 5, 6, 7, 8, 9);
            });
            host.Convert(source, 5, output);
            host.WaitForMessage("COMPLETED");
            host.WaitForEnd();
            MimeMessage message = MimeMessage.Load(Output("Report.eml"));
            Assert.Equal("Report", message.Subject);
            Assert.Equal("writer@example.com", message.From.Mailboxes.Single().Address);
            // The message date must equal the picked date and time, compared without its offset.
            Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9), message.Date.DateTime);
            Assert.Contains("Hello report", message.TextBody);
            // Only the two documents become messages; notes.txt yields no file.
            Assert.Equal(new[] { "Letter.eml", "Report.eml" }, Directory.GetFiles(Path.Combine(output, "output")).Select(Path.GetFileName).OrderBy(name => name));
        }

        [Fact]
        public void ConvertToMsg_WritesAnOutlookMessageFromTheSender()
        {
            // Only the sender is set here, and the body is checked through the message's RTF.
            host.Ui(() => host.Get<TextBox>("optionTextBox").Text = "writer@example.com");
            host.Convert(source, 6, output);
            host.WaitForMessage("COMPLETED");
            host.WaitForEnd();
            using (Storage.Message message = new Storage.Message(Output("Report.msg")))
            {
                Assert.Equal("Report", message.Subject);
                Assert.Equal("writer@example.com", message.Sender.Email);
                Assert.Contains("Hello report", message.BodyRtf);
            }
            Assert.Equal(new[] { "Letter.msg", "Report.msg" }, Directory.GetFiles(Path.Combine(output, "output")).Select(Path.GetFileName).OrderBy(name => name));
        }

        [Fact]
        public void ConvertToPst_PutsEveryDocumentIntoOneStore()
        {
            string pst = Path.Combine(host.Folder, "all.pst");
            // For choice 7 the output path is a single file, not a folder. Its end message differs
            // from the other conversions, and this test does not wait for the thread.
            host.Convert(source, 7, pst);
            Assert.StartsWith("The operation has been completed.", host.WaitForMessage("The operation"));
            string listing = File.ReadAllText(pst);
            Assert.Contains("Folder: CalsaRen-Email [Inbox]", listing);
            Assert.Contains("Report", listing);
            // Text from Letter's second page must be in the store as well, so the page break does
            // not cut the document short.
            Assert.Contains("Page two text", listing);
        }

        [Fact]
        public void Cancel_StopsTheConversion()
        {
            // processButton is clicked in the same UI callback, right after convertButton. The
            // test expects Letter.pdf, from the default choice 0, never to be written.
            TreeView tree = host.LoadTree(source);
            host.Ui(() =>
            {
                tree.Nodes[0].Checked = true;
                host.Get<TextBox>("pathTextBox").Text = output;
                host.Get<Button>("convertButton").PerformClick();
                host.Get<Button>("processButton").PerformClick();
            });
            host.WaitForMessage("CANCELLED");
            host.WaitForEnd();
            Assert.False(File.Exists(Output("Letter.pdf")));
        }

        [Fact]
        public void Convert_WithoutDocumentsOrOutput_SaysWhatIsMissing()
        {
            // With nothing checked, convertButton shows a box asking for documents.
            host.Ui(() => host.Get<Button>("convertButton").PerformClick());
            host.WaitForMessage("Please check the documents");
            TreeView tree = host.LoadTree(source);
            host.Ui(() =>
            {
                tree.Nodes[0].Checked = true;
                // A path of only a space counts as missing. Neither check starts a conversion
                // thread.
                host.Get<TextBox>("pathTextBox").Text = " ";
                host.Get<Button>("convertButton").PerformClick();
            });
            host.WaitForMessage("Please choose the output path");
            Assert.Null(host.Get<Thread>("m_conversionThread"));
        }

        [Fact]
        public void Closing_AsksFirstAndRefusesWhileAConversionRuns()
        {
            // Answer is No by default, so the close question is declined and the window stays
            // open.
            host.Ui(() => host.Window.Close());
            host.WaitForMessage("Are you sure you want to close the application?");
            Assert.True(host.Window.Visible);
            // A thread that only sleeps for three seconds is put into m_conversionThread. While it
            // is alive, closing shows a refusal instead of the question.
            Thread running = new Thread(() => Thread.Sleep(3000));
            running.Start();
            host.Set("m_conversionThread", running);
            host.Ui(() => host.Window.Close());
            host.WaitForMessage("Process is running.");
            Assert.True(host.Window.Visible);
        }
    }
}
