/*
 * Hosts MainWindow for tests on one shared STA thread with a message loop, which is created once
 * for the process; each WindowHost makes its own window and temporary folder on that thread. A
 * background thread polls the open forms, records each message box's text in a shared list and
 * closes the box with Answer, so code that shows a box does not block. Tests reach the window's
 * private fields and methods by reflection, marshalled onto the UI thread with Invoke. Waits poll
 * with a 30 second limit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace DOCXMigrator.Tests
{
    /// <summary>
    /// Runs a MainWindow on a UI thread with its message loop, as the program does, and answers its message boxes.
    /// </summary>
    public sealed class WindowHost : IDisposable
    {
        /// <summary>
        /// Created once, on first use. Every window is made on, and invoked through, this control's
        /// thread.
        /// </summary>
        private static readonly Control host = StartUiThread();
        /// <summary>
        /// Shared by all instances and cleared by each constructor, so it holds only the boxes
        /// shown since the latest host was made.
        /// </summary>
        private static readonly List<string> messages = new List<string>();

        /// <summary>
        /// Static and read when each box is found, so a change applies to every later box.
        /// </summary>
        public static DialogResult Answer = DialogResult.No;

        public readonly MainWindow Window;
        /// <summary>
        /// A new GUID for each host keeps test folders apart.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "docxmigrator-" + Guid.NewGuid().ToString("N"));

        public WindowHost()
        {
            lock (messages) messages.Clear();
            Directory.CreateDirectory(Folder);
            // The window is created and shown on the UI thread, since a control belongs to the
            // thread that creates it.
            Window = (MainWindow)host.Invoke((Func<MainWindow>)(() =>
            {
                MainWindow window = new MainWindow();
                window.Show();
                return window;
            }));
            Set("rtfPath", AppDomain.CurrentDomain.BaseDirectory);
        }

        private static Control StartUiThread()
        {
            Control control = null;
            // The event holds the caller until the control's handle exists, because Invoke on the
            // control needs a created handle.
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread ui = new Thread(() =>
            {
                control = new Control();
                control.CreateControl();
                ready.Set();
                // Application.Run with no form keeps the loop going until ExitThread. Because the
                // thread is a background one, it does not keep the process alive.
                Application.Run();
            }) { IsBackground = true };
            // WinForms needs a single-threaded apartment on its UI thread.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            ready.WaitOne();
            //Ends the message loop before the test domain unloads, as Mono's unload of a running window thread corrupts memory.
            AppDomain.CurrentDomain.DomainUnload += (sender, e) => control.Invoke((MethodInvoker)Application.ExitThread);
            new Thread(AnswerMessageBoxes) { IsBackground = true }.Start();
            return control;
        }

        /// <summary>
        /// Notes the text of each message box that shows and closes it with the set answer.
        /// </summary>
        private static void AnswerMessageBoxes()
        {
            // Each box is recorded once, even if it is still open on later polls.
            HashSet<Form> answered = new HashSet<Form>();
            while (true)
            {
                Thread.Sleep(100);
                try
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        // Boxes are found by the internal form type's name, and their text is read
                        // from its private msgbox_text field.
                        if (form.GetType().Name != "MessageBoxForm" || !form.Visible || !answered.Add(form))
                            continue;
                        string text = (string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                        lock (messages) messages.Add(text);
                        // The answer is copied before BeginInvoke, so the box gets the answer that
                        // was current when it was found.
                        DialogResult answer = Answer;
                        // Setting DialogResult on a modal form closes it, and BeginInvoke runs
                        // that on the form's own thread without waiting.
                        form.BeginInvoke((MethodInvoker)(() => form.DialogResult = answer));
                    }
                }
                catch (InvalidOperationException) { }
            }
        }

        public string[] Messages
        {
            get { lock (messages) return messages.ToArray(); }
        }

        public void WaitFor(Func<bool> condition)
        {
            // Polls every 50 ms for up to 30 seconds. On timeout the exception lists every
            // recorded message, to show what the window said.
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("Messages: " + string.Join(" | ", Messages));
                Thread.Sleep(50);
            }
        }

        public string WaitForMessage(string start)
        {
            // Any message since the host was made counts, including ones shown before this call,
            // and the first one with the prefix is returned.
            WaitFor(() => Messages.Any(message => message.StartsWith(start)));
            return Messages.First(message => message.StartsWith(start));
        }

        public void Ui(Action action)
        {
            Window.Invoke(action);
        }

        public T Get<T>(string name)
        {
            // Reads the field on the UI thread. Invoke called from the UI thread itself runs the
            // delegate directly, so Get and Call also work inside Ui without deadlock.
            return (T)Window.Invoke((Func<object>)(() => Field(name).GetValue(Window)));
        }

        public void Set(string name, object value)
        {
            Ui(() => Field(name).SetValue(Window, value));
        }

        public object Call(string name, params object[] args)
        {
            // The method is looked up by name among instance members, and args are passed as
            // given.
            MethodInfo method = typeof(MainWindow).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            return Window.Invoke((Func<object>)(() => method.Invoke(Window, args)));
        }

        private static FieldInfo Field(string name)
        {
            return typeof(MainWindow).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
        }

        /// <summary>
        /// Picks the folder as the folder and files buttons do after their dialog, and waits for the tree.
        /// </summary>
        public TreeView LoadTree(string folder)
        {
            // LoadFolderTree is called only after the path is set. The wait until the tree is
            // visible covers loading that finishes later.
            Ui(() => Get<TextBox>("selectedPathTextBox").Text = folder);
            Call("LoadFolderTree");
            TreeView tree = Get<TreeView>("folderTreeView");
            WaitFor(() => (bool)Window.Invoke((Func<bool>)(() => tree.Visible)));
            return tree;
        }

        /// <summary>
        /// Loads the folder, checks all its documents, picks the conversion and output, and converts.
        /// </summary>
        public void Convert(string source, int conversion, string output)
        {
            TreeView tree = LoadTree(source);
            Ui(() =>
            {
                // All changes and the click happen in one UI callback, and the method returns
                // without waiting for the conversion.
                tree.Nodes[0].Checked = true;
                Get<ComboBox>("modeComboBox").SelectedIndex = conversion;
                Get<TextBox>("pathTextBox").Text = output;
                Get<Button>("convertButton").PerformClick();
            });
        }

        public void WaitForEnd()
        {
            // The conversion is taken as over once the window's m_conversionThread reads null.
            WaitFor(() => Get<System.Threading.Thread>("m_conversionThread") == null);
        }

        /// <summary>
        /// Writes a .docx whose paragraphs are the texts; a "\f" text is a page break.
        /// </summary>
        public string MakeDocument(string relativePath, params string[] texts)
        {
            string path = Path.Combine(Folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (WordprocessingDocument package = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
            {
                W.Body body = new W.Body();
                // Each text becomes one paragraph with one run; "\f" becomes a page break instead
                // of text.
                foreach (string text in texts)
                    body.Append(new W.Paragraph(new W.Run(text == "\f" ? (OpenXmlElement)new W.Break { Type = W.BreakValues.Page } : new W.Text(text))));
                package.AddMainDocumentPart().Document = new W.Document(body);
            }
            return path;
        }

        public void Dispose()
        {
            // The window is disposed on its own thread.
            Ui(() => Window.Dispose());
            // An IOException from deleting the folder, such as one from a file still in use, is
            // ignored so cleanup does not break the test.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
