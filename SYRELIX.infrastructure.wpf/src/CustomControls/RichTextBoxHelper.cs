/*
 * Lets a RichTextBox's content be bound as an RTF string through the attached DocumentRtf
 * property. Each change builds a new FlowDocument from the string and assigns it to the box, and a
 * Changed handler on that document saves edits back to the property as RTF, which runs the
 * callback again.
 */
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SYRELIX.infrastructure.wpf.CustomControls
{
    public class RichTextBoxHelper : DependencyObject
    {
        public static readonly DependencyProperty DocumentRtfProperty =
            DependencyProperty.RegisterAttached("DocumentRtf", typeof(string),
            typeof(RichTextBoxHelper), 
            new FrameworkPropertyMetadata()
            {
                BindsTwoWayByDefault = true,
                PropertyChangedCallback = (obj, e) =>
                {
                    RichTextBox richTextBox = (RichTextBox)obj;
                    string rtfText = GetDocumentRtf(richTextBox);

                    FlowDocument doc = new FlowDocument();

                    TextRange documentTextRange = new TextRange(doc.ContentStart, doc.ContentEnd);
                    // A null string leaves the new document empty; other text is encoded as UTF-8
                    // bytes and loaded as RTF.
                    if (rtfText != null)
                        documentTextRange.Load(new MemoryStream(Encoding.UTF8.GetBytes(rtfText)), 
                            DataFormats.Rtf);

                    richTextBox.Document = doc;

                    documentTextRange.Changed += (obj2, e2) =>
                    {
                        // Handlers on documents that a later change has replaced stay attached but
                        // do nothing, since only the box's current document is written back.
                        if (richTextBox.Document == doc)
                        {
                            MemoryStream stream = new MemoryStream();
                            documentTextRange.Save(stream, DataFormats.Rtf);
                            SetDocumentRtf(richTextBox, Encoding.UTF8.GetString(stream.ToArray()));
                        }
                    };
                }
            });

        public static string GetDocumentRtf(DependencyObject obj)
        {
            return (string)obj.GetValue(DocumentRtfProperty);
        }

        public static void SetDocumentRtf(DependencyObject obj, string value)
        {
            obj.SetValue(DocumentRtfProperty, value);
        }
    }
}
