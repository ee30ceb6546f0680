/*
 * ConvertDocument loads one source document with Aspose.Words and writes it under
 * folderPath\output in the format chosen by iSavingType, with one branch for each value from 0 to
 * 20. Any other value writes nothing, but printcount still runs. Most branches can add a text
 * watermark through insertWatermark and then save directly. Branches 5, 6 and 7 save an RTF
 * temporary file and put its text into a template MAPI message. They then produce an .eml, an
 * .msg, or a message added to a PST folder, taking the date and sender from the form's controls.
 * Errors are shown in message boxes instead of being thrown to the caller.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Drawing;
using Aspose.Email;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using System.Drawing.Imaging;
using Aspose.Words.Drawing;
using Aspose.Words;
using Aspose.Words.Saving;
using Aspose.Words.Lists;
using Aspose.Words.Layout;

namespace DOCXMigrator
{
    public partial class MainWindow : System.Windows.Forms.Form
    {
        /// <summary>
        /// Converts the document at the given path into the selected output format
        /// </summary>
        public void ConvertDocument(int num, int iSavingType, FolderInfo folderInfo_Write, string folderPath, string strTreePath, string strCurrentFolder)
        {
            // An exception not handled by an inner catch reaches the outer catch at the end, which
            // shows it in an error dialog, so one failed file does not stop the caller.
            try
            {
                // msg and sr are declared once here but are used only by the mail branches 5, 6
                // and 7.
                MapiMessage msg = null;
                StreamReader sr = null;
                string subject = string.Empty;
                // subject is the file name without its folder and extension, and it becomes the
                // base name of each output file. For example, "C:\in\report.v2.docx" gives
                // "report.v2.docx" after the last backslash, then "report.v2" after cutting at the
                // last dot. With no backslash, subject stays empty and the output is named by its
                // extension alone, such as ".pdf". A name with no dot is kept whole.
                int id = strTreePath.LastIndexOf('\\');
                if (id != -1)
                {
                    subject = strTreePath.ToString().Substring(id + 1);
                    id = subject.ToString().LastIndexOf('.');
                    if (id != -1)
                        subject = subject.ToString().Substring(0, id);
                }
                // printcount receives num before any loading or saving, so it runs even when the
                // conversion later fails.
                printcount(num);
                // Each branch builds its path as folderPath\output\subject plus an extension. This
                // method does not create the output folder, so it must already exist for the save
                // to succeed.
                if (iSavingType == 0)
                {
                    string path = folderPath + "\\output\\" + subject + ".pdf";
                    // Every branch loads a fresh Document from strTreePath, so a watermark
                    // inserted here stays in this call's output only.
                    Aspose.Words.Document doc = new Document(strTreePath);
                    // isWatermark is a window field read at conversion time. When it is set, the
                    // watermark text is always the fixed string "Aspose".
                    if (isWatermark) insertWatermark(doc, "Aspose");
                    doc.Save(path, SaveFormat.Pdf);
                }
                else if (iSavingType == 1)
                {
                    string path = folderPath + "\\output\\" + subject + ".HTML";
                    Aspose.Words.Document doc = new Document(strTreePath);
                    if (isWatermark) insertWatermark(doc, "Aspose");
                    doc.Save(path, SaveFormat.Html);
                }
                else if (iSavingType == 2)
                {
                    string path = folderPath + "\\output\\" + subject + ".MHTML";
                    Aspose.Words.Document doc = new Document(strTreePath);
                    if (isWatermark) insertWatermark(doc, "Aspose");
                    doc.Save(path, SaveFormat.Mhtml);
                }
                else if (iSavingType == 3)
                {
                    string path = folderPath + "\\output\\" + subject + ".txt";
                    Aspose.Words.Document doc = new Document(strTreePath);
                    if (isWatermark) insertWatermark(doc, "Aspose");
                    doc.Save(path, SaveFormat.Text);
                }
                else if (iSavingType == 4)
                {
                    string path = folderPath + "\\output\\" + subject + ".RTF";
                    Aspose.Words.Document doc = new Document(strTreePath);
                    if (isWatermark) insertWatermark(doc, "Aspose");
                    doc.Save(path, SaveFormat.Rtf);
                }
                else if (iSavingType == 5)
                {
                    // Branch 5 produces an .eml. The document is first saved as RTF to a temporary
                    // file beside the final output, and that RTF text becomes the message body. No
                    // watermark step appears in this branch.
                    string path = folderPath + "\\output\\" + subject + ".RTF";
                    try
                    {
                        Aspose.Words.Document doc = new Document(strTreePath);
                        doc.Save(path, SaveFormat.Rtf);
                    }
                    catch (Exception ex) { TopMostMessageBox.Show(ex.Message, strCaption); }
                    if (File.Exists(path))
                    {
                        // The whole RTF file is read into a string and sr is closed before the
                        // cleanup below tries to delete that file.
                        sr = new StreamReader(path, Encoding.UTF8);
                        // The message starts from a template, rtf.msg under rtfPath\output, rather
                        // than an empty message. If the template is missing, Load throws and the
                        // outer catch reports it.
                        msg = MapiMessage.Load(rtfPath + "\\output\\" + "rtf.msg");
                        msg.BodyRtf = sr.ReadToEnd();
                        msg.Subject = subject;
                        // The MAPI submit flag is set on the message before it is saved.
                        msg.SetMessageFlags(MapiMessageFlags.MSGFLAG_SUBMIT);
                        sr.Close();

                        // The intermediate .msg is named after num, not subject. It exists only to
                        // be reloaded as a MailMessage and is deleted afterwards.
                        string path2 = folderPath + "\\output\\" + num.ToString() + ".msg";
                        msg.Save(path2);
                        if (File.Exists(path2))
                        {
                            // Reloading the saved .msg as a MailMessage gives access to Date and
                            // From, the properties the .eml output is built from.
                            MailMessage msg_eml = Aspose.Email.MailMessage.Load(path2);
                            try
                            {
                                // When mergeCheckBox is checked, every converted file gets the
                                // date from dateTimePicker. Otherwise each message gets the time
                                // of its own conversion. The empty catch keeps a failure here from
                                // stopping the save.
                                if (mergeCheckBox.Checked)
                                {
                                    msg_eml.Date = dateTimePicker.Value;
                                }
                                else
                                {
                                    msg_eml.Date = DateTime.Now;
                                }
                            }
                            catch { }
                            try
                            {
                                // An empty optionTextBox leaves the sender from the template
                                // unchanged. A value that cannot be assigned is dropped by the
                                // empty catch.
                                if (optionTextBox.Text.ToString().Length > 0)
                                    msg_eml.From = optionTextBox.Text;
                            }
                            catch { }
                            string path3 = folderPath + "\\output\\" + subject + ".eml";
                            // The final .eml takes the source file's base name, with
                            // Aspose.Email's default EML options.
                            msg_eml.Save(path3, Aspose.Email.SaveOptions.DefaultEml);
                        }
                        try
                        {
                            // Both temporary files are removed after the output is written. A
                            // failed delete is swallowed and leaves the file behind.
                            File.Delete(path);
                            File.Delete(path2);
                        }
                        catch { }
                    }
                }
                else if (iSavingType == 6)
                {
                    // Branch 6 matches branch 5 up to the intermediate .msg, but its final output
                    // is an .msg named after subject instead of an .eml.
                    string path = folderPath + "\\output\\" + subject + ".RTF";
                    try
                    {
                        Aspose.Words.Document doc = new Document(strTreePath);
                        doc.Save(path, SaveFormat.Rtf);
                    }
                    catch (Exception ex) { TopMostMessageBox.Show(ex.Message, strCaption); }
                    if (File.Exists(path))
                    {
                        sr = new StreamReader(path, Encoding.UTF8);
                        msg = MapiMessage.Load(rtfPath + "\\output\\" + "rtf.msg");
                        msg.BodyRtf = sr.ReadToEnd();
                        msg.Subject = subject;
                        msg.SetMessageFlags(MapiMessageFlags.MSGFLAG_SUBMIT);
                        sr.Close();

                        string path2 = folderPath + "\\output\\" + num.ToString() + ".msg";
                        msg.Save(path2);
                        if (File.Exists(path2))
                        {
                            // The date and sender are set directly on the MapiMessage after the
                            // intermediate file was saved, so only the final .msg saved below
                            // carries them.
                            try
                            {
                                if (mergeCheckBox.Checked)
                                {
                                    msg.ClientSubmitTime = dateTimePicker.Value;
                                }
                                else
                                {
                                    msg.ClientSubmitTime = DateTime.Now;
                                }
                            }
                            catch { }
                            // Unlike branch 5, this assignment has no try of its own. A failure
                            // here goes to the outer catch, which skips the final save and the
                            // cleanup.
                            if (optionTextBox.Text.ToString().Length > 0)
                                msg.SenderEmailAddress = optionTextBox.Text;
                            string path3 = folderPath + "\\output\\" + subject + ".msg";
                            msg.Save(path3);
                        }
                        try
                        {
                            File.Delete(path);
                            File.Delete(path2);
                        }
                        catch { }
                    }
                }
                else if (iSavingType == 7)
                {
                    // Branch 7 writes no output file of its own. The message is added to the PST
                    // folder passed in as folderInfo_Write, which the caller must supply.
                    string path = folderPath + "\\output\\" + subject + ".RTF";
                    try
                    {
                        Aspose.Words.Document doc = new Document(strTreePath);
                        doc.Save(path, SaveFormat.Rtf);
                    }
                    catch (Exception ex) { TopMostMessageBox.Show(ex.Message, strCaption); }
                    if (File.Exists(path))
                    {
                        sr = new StreamReader(path, Encoding.UTF8);
                        msg = MapiMessage.Load(rtfPath + "\\output\\" + "rtf.msg");
                        msg.BodyRtf = sr.ReadToEnd();
                        msg.Subject = subject;
                        msg.SetMessageFlags(MapiMessageFlags.MSGFLAG_SUBMIT);
                        sr.Close();

                        string path2 = folderPath + "\\output\\" + num.ToString() + ".msg";
                        msg.Save(path2);
                        if (File.Exists(path2))
                        {
                            MailMessage msg_eml = Aspose.Email.MailMessage.Load(path2);
                            try
                            {
                                if (mergeCheckBox.Checked)
                                {
                                    msg_eml.Date = dateTimePicker.Value;
                                }
                                else
                                {
                                    msg_eml.Date = DateTime.Now;
                                }
                            }
                            catch { }
                            try
                            {
                                if (optionTextBox.Text.ToString().Length > 0)
                                    msg_eml.From = optionTextBox.Text;
                            }
                            catch { }
                            // The MailMessage, with its updated Date and From, is converted back
                            // to a MapiMessage because AddMessage takes a MAPI message.
                            MapiMessage msgBody = MapiMessage.FromMailMessage(msg_eml);
                            // Each call appends one message to the folder, so converting the same
                            // source twice adds it twice.
                            folderInfo_Write.AddMessage(msgBody);
                        }
                        try
                        {
                            File.Delete(path);
                            File.Delete(path2);
                        }
                        catch { }
                    }
                }
                else if (iSavingType == 8)
                {
                    string path = folderPath + "\\output\\" + subject + ".XPS";
                    Aspose.Words.Document doc = new Document(strTreePath);
                    if (isWatermark) insertWatermark(doc, "Aspose");
                    doc.Save(path, SaveFormat.Xps);
                }
                else if (iSavingType == 9)
                {
                    string path = folderPath + "\\output\\" + subject + ".PS";
                    Aspose.Words.Document doc = new Document(strTreePath);
                    if (isWatermark) insertWatermark(doc, "Aspose");
                    doc.Save(path, SaveFormat.Ps);
                }
                else if (iSavingType == 10)
                {
                    string path = folderPath + "\\output\\" + subject + ".emf";
                    Aspose.Words.Document doc = new Document(strTreePath);
                    if (isWatermark) insertWatermark(doc, "Aspose");
                    doc.Save(path, SaveFormat.Emf);
                }
                else if (iSavingType == 11)
                {
                    string path = folderPath + "\\output\\" + subject + ".epub";
                    Aspose.Words.Document doc = new Document(strTreePath);
                    if (isWatermark) insertWatermark(doc, "Aspose");
                    doc.Save(path, SaveFormat.Epub);
                }
                else if (iSavingType == 12)
                {
                    string path = folderPath + "\\output\\" + subject + ".oxps";
                    Aspose.Words.Document doc = new Document(strTreePath);
                    if (isWatermark) insertWatermark(doc, "Aspose");
                    doc.Save(path, SaveFormat.OpenXps);
                }
                else if (iSavingType == 13)
                {
                    string path = folderPath + "\\output\\" + subject + ".jpeg";
                    Aspose.Words.Document doc = new Document(strTreePath);
                    if (isWatermark) insertWatermark(doc, "Aspose");
                    // A document with more than one page is saved through ImageSaveOptions with an
                    // explicit page range and a new PageSavingCallback. A single-page document is
                    // saved straight to path.
                    if (doc.PageCount > 1)
                    {
                        // intImageFormat and strTempPath are window fields set just before the
                        // multi-page save. This JPEG branch sets 2, while the GIF, BMP and PNG
                        // branches set 4, 3 and 1.
                        intImageFormat = 2;
                        strTempPath = folderPath + "\\output\\" + subject;
                        ImageSaveOptions options = new ImageSaveOptions(SaveFormat.Jpeg);
                        // PageRange uses zero-based, inclusive indices, so a 3-page document gets
                        // 0 to 2, which covers every page.
                        PageRange pr = new PageRange(0, doc.PageCount - 1);
                        options.PageSet = new PageSet(pr);
                        options.PageSavingCallback = new PageSavingCallback();
                        doc.Save(path, options);
                    }
                    else
                    {
                        // A plain image save renders the first page, which is the only page a
                        // one-page document has.
                        doc.Save(path, SaveFormat.Jpeg);
                    }
                }
                else if (iSavingType == 14)
                {
                    string path = folderPath + "\\output\\" + subject + ".gif";
                    Aspose.Words.Document doc = new Document(strTreePath);
                    if (isWatermark) insertWatermark(doc, "Aspose");
                    // Same page handling as the JPEG branch, with GIF output and intImageFormat
                    // set to 4.
                    if (doc.PageCount > 1)
                    {
                        intImageFormat = 4;
                        strTempPath = folderPath + "\\output\\" + subject;
                        ImageSaveOptions options = new ImageSaveOptions(SaveFormat.Gif);
                        PageRange pr = new PageRange(0, doc.PageCount - 1);
                        options.PageSet = new PageSet(pr);
                        options.PageSavingCallback = new PageSavingCallback();
                        doc.Save(path, options);
                    }
                    else
                    {
                        doc.Save(path, SaveFormat.Gif);
                    }
                }
                else if (iSavingType == 15)
                {
                    string path = folderPath + "\\output\\" + subject + ".bmp";
                    Aspose.Words.Document doc = new Document(strTreePath);
                    if (isWatermark) insertWatermark(doc, "Aspose");
                    // Same page handling as the JPEG branch, with BMP output and intImageFormat
                    // set to 3.
                    if (doc.PageCount > 1)
                    {
                        intImageFormat = 3;
                        strTempPath = folderPath + "\\output\\" + subject;
                        ImageSaveOptions options = new ImageSaveOptions(SaveFormat.Bmp);
                        PageRange pr = new PageRange(0, doc.PageCount - 1);
                        options.PageSet = new PageSet(pr);
                        options.PageSavingCallback = new PageSavingCallback();
                        doc.Save(path, options);
                    }
                    else
                    {
                        doc.Save(path, SaveFormat.Bmp);
                    }
                }
                else if (iSavingType == 16)
                {
                    string path = folderPath + "\\output\\" + subject + ".png";
                    Aspose.Words.Document doc = new Document(strTreePath);
                    if (isWatermark) insertWatermark(doc, "Aspose");
                    // Same page handling as the JPEG branch, with PNG output and intImageFormat
                    // set to 1.
                    if (doc.PageCount > 1)
                    {
                        intImageFormat = 1;
                        strTempPath = folderPath + "\\output\\" + subject;
                        ImageSaveOptions options = new ImageSaveOptions(SaveFormat.Png);
                        PageRange pr = new PageRange(0, doc.PageCount - 1);
                        options.PageSet = new PageSet(pr);
                        options.PageSavingCallback = new PageSavingCallback();
                        doc.Save(path, options);
                    }
                    else
                    {
                        doc.Save(path, SaveFormat.Png);
                    }
                }
                else if (iSavingType == 17)
                {
                    string path = folderPath + "\\output\\" + subject + ".tiff";
                    Aspose.Words.Document doc = new Document(strTreePath);
                    if (isWatermark) insertWatermark(doc, "Aspose");
                    // TIFF is saved in a single call with no page range or callback, unlike
                    // branches 13 to 16.
                    doc.Save(path, SaveFormat.Tiff);
                }
                else if (iSavingType == 18)
                {
                    // The file gets the extension ".doc9" while the content is saved in the binary
                    // Word .doc format.
                    string path = folderPath + "\\output\\" + subject + ".doc9";
                    Aspose.Words.Document doc = new Document(strTreePath);
                    if (isWatermark) insertWatermark(doc, "Aspose");
                    doc.Save(path, SaveFormat.Doc);
                }
                else if (iSavingType == 19)
                {
                    string path = folderPath + "\\output\\" + subject + ".docx";
                    Document doc = new Document(strTreePath);

                    try
                    {
                        // The first attempt writes Open XML with strict ISO/IEC 29500:2008
                        // compliance.
                        OoxmlSaveOptions saveOptions = new OoxmlSaveOptions();
                        saveOptions.Compliance = OoxmlCompliance.Iso29500_2008_Strict;
                        saveOptions.SaveFormat = SaveFormat.Docx;

                        if (isWatermark)
                            insertWatermark(doc, "Aspose");
                        doc.Save(path, saveOptions);
                    }
                    catch
                    {
                        // If anything in the try throws, this catch runs the watermark step again
                        // and saves with the default Docx options. An exception here goes to the
                        // outer catch.
                        if (isWatermark) insertWatermark(doc, "Aspose");
                        doc.Save(path, SaveFormat.Docx);
                    }
                }
                else if (iSavingType == 20)
                {
                    // Branch 20 follows branch 19 but writes the macro-enabled .docm format, with
                    // the same strict attempt and default fallback.
                    string path = folderPath + "\\output\\" + subject + ".docm";
                    Aspose.Words.Document doc = new Document(strTreePath);

                    try
                    {
                        OoxmlSaveOptions saveOptions = new OoxmlSaveOptions();
                        saveOptions.Compliance = OoxmlCompliance.Iso29500_2008_Strict;
                        saveOptions.SaveFormat = SaveFormat.Docm;

                        if (isWatermark) insertWatermark(doc, "Aspose");
                        doc.Save(path, saveOptions);
                    }
                    catch (Exception)
                    {
                        if (isWatermark) insertWatermark(doc, "Aspose");
                        doc.Save(path, SaveFormat.Docm);
                    }
                }
            }
            catch(Exception ex)
            {
                // The dialog uses strCaption as its title and an error icon. It is the only report
                // of failure, and the method then returns normally.
                DialogResult dialogresult1 = MessageBox.Show(ex.Message, strCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// insertWatermark builds one gray, diagonal WordArt shape holding watermarkText and passes
        /// it, wrapped in a paragraph, to InsertWatermarkIntoHeader for three header types of each
        /// section. It changes doc in place, so it must run before Save for the mark to reach the
        /// output.
        /// </summary>
        private static void insertWatermark(Aspose.Words.Document doc, string watermarkText)
        {
            // TextPlainText makes a WordArt shape whose text comes from TextPath rather than from
            // child paragraphs.
            Aspose.Words.Drawing.Shape watermark = new Aspose.Words.Drawing.Shape(doc, Aspose.Words.Drawing.ShapeType.TextPlainText);
            watermark.Name = "WaterMark";
            watermark.TextPath.Text = watermarkText;
            watermark.TextPath.FontFamily = "Arial";
            // Width and height are in points, giving a 500 by 100 box. A Rotation of -40 turns it
            // forty degrees counterclockwise.
            watermark.Width = 500;
            watermark.Height = 100;
            watermark.Rotation = -40;
            watermark.Fill.Color = Color.Gray;
            watermark.StrokeColor = Color.Gray;

            // Place the watermark in the page center.
            watermark.RelativeHorizontalPosition = RelativeHorizontalPosition.Page;
            // Aligning to the page rather than to the margin keeps the mark centered on the sheet
            // whatever the margins are.
            watermark.RelativeVerticalPosition = RelativeVerticalPosition.Page;
            // WrapType.None lets the shape float over the body text without pushing it aside.
            watermark.WrapType = Aspose.Words.Drawing.WrapType.None;
            watermark.VerticalAlignment = Aspose.Words.Drawing.VerticalAlignment.Center;
            watermark.HorizontalAlignment = Aspose.Words.Drawing.HorizontalAlignment.Center;

            // Create a new paragraph and append the watermark to this paragraph.
            Aspose.Words.Paragraph watermarkPara = new Aspose.Words.Paragraph(doc);
            // One paragraph holds the shape and is handed to all three header calls below.
            watermarkPara.AppendChild(watermark);

            // Insert the watermark into all headers of each document section.
            foreach (Section sect in doc.Sections)
            {
                // There could be up to three different headers in each section, since we want
                // the watermark to appear on all pages, insert into all headers.
                InsertWatermarkIntoHeader(watermarkPara, sect, HeaderFooterType.HeaderPrimary);
                // In Word, a first-page header is shown only when a section is set to a different
                // first page, and an even-page header only when odd and even pages differ.
                InsertWatermarkIntoHeader(watermarkPara, sect, HeaderFooterType.HeaderFirst);
                InsertWatermarkIntoHeader(watermarkPara, sect, HeaderFooterType.HeaderEven);
            }
        }
    }
}
