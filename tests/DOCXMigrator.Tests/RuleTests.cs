/*
 * Checks how a conversion handles failures: a document that is not a valid package, an output
 * folder that cannot be created, and read-only files already under the output path. The first two
 * tests count the message boxes shown, one for each failing document plus the COMPLETED box.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace DOCXMigrator.Tests
{
    public class RuleTests : IDisposable
    {
        private readonly WindowHost host = new WindowHost();

        public void Dispose()
        {
            host.Dispose();
        }

        [Fact]
        public void ADocumentThatCannotBeRead_IsReportedAndTheOthersAreConverted()
        {
            string source = Path.Combine(host.Folder, "src");
            string output = Path.Combine(host.Folder, "out");
            host.MakeDocument("src/Good.docx", "Fine text");
            // A .docx that is plain text cannot be opened as a package.
            File.WriteAllText(Path.Combine(source, "Broken.docx"), "not a zip package");
            host.Convert(source, 4, output);
            host.WaitForMessage("COMPLETED");
            host.WaitForEnd();
            // Two boxes: one for Broken.docx and the COMPLETED box.
            Assert.Equal(2, host.Messages.Length);
            Assert.Contains("Fine text", File.ReadAllText(Path.Combine(output, "output", "Good.RTF")));
            Assert.False(File.Exists(Path.Combine(output, "output", "Broken.RTF")));
        }

        [Fact]
        public void AnOutputFolderThatCannotBeMade_IsReportedForEveryDocument()
        {
            host.MakeDocument("src/Good.docx", "Fine text");
            host.MakeDocument("src/Sub/Letter.docx", "Dear reader");
            // The output path names an existing file, so no folder can be created under it.
            string output = Path.Combine(host.Folder, "out.txt");
            File.WriteAllText(output, "a file, not a folder");
            //A path as Windows writes it, so that the output keeps the source's folders.
            host.Convert(host.Folder + "\\src", 4, output);
            host.WaitForMessage("COMPLETED");
            host.WaitForEnd();
            // Three boxes: one for each of the two documents and the COMPLETED box.
            Assert.Equal(3, host.Messages.Length);
        }

        [Fact]
        public void ReadOnlyOutputFiles_AreFoundAndMadeWritable()
        {
            string file = Path.Combine(host.Folder, "sub", "locked.pdf");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "x");
            host.Ui(() => host.Get<TextBox>("pathTextBox").Text = host.Folder);
            // CheckReadOnlyExist looks under the folder in pathTextBox, subfolders included. A
            // writable file does not count, a read-only one in sub does, and after DeleteReadOnly
            // none is found.
            Assert.False((bool)host.Call("CheckReadOnlyExist"));
            File.SetAttributes(file, FileAttributes.ReadOnly);
            Assert.True((bool)host.Call("CheckReadOnlyExist"));
            host.Call("DeleteReadOnly");
            Assert.False((bool)host.Call("CheckReadOnlyExist"));
        }
    }
}
