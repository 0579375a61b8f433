/*
 * Fills one note's card from its XElement. The date comes from the ModifyDateTime attribute. The
 * optional Ink, Text and Media children each name a file in App.DataPathStr, which is loaded into
 * the ink canvas, the rich text box and the picture. The constructor loads the content first and
 * then colours the date from the IsReaded attribute. RefreshTxtClr is public, so the colour can be
 * set again after that attribute changes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace BRINEVO
{
    /// <summary>
    /// One note's card in the carousel: its picture, strokes and text as the preview shows them, and its date.
    /// </summary>
    public partial class MediaNote : UserControl
    {
        public XElement NoteEle;

        public MediaNote(XElement noteEle)
        {
            InitializeComponent();
            NoteEle = noteEle;
            loardNote(NoteEle);
            RefreshTxtClr();
        }

        public Border GetCardBorder()
        {
            return CardBorder;
        }

        /// <summary>
        /// An unread note ("F") shows its date in orange, a read one ("T") in gray.
        /// </summary>
        public void RefreshTxtClr()
        {
            // Any value other than "F" counts as read and shows gray.
            DateTxt.Foreground = NoteEle.Attribute("IsReaded").Value == "F" ? Brushes.OrangeRed : Brushes.Gray;
        }

        private void loardNote(XElement noteEle)
        {
            // The attribute holds DateTime ticks written as a decimal string. The date is shown in
            // 24-hour form, minutes included.
            DateTxt.Text = new DateTime(long.Parse(noteEle.Attribute("ModifyDateTime").Value)).ToString("yyyy-MM-dd HH:mm");

            XElement subNoteEle = noteEle.Element("Ink");
            if (subNoteEle != null)
            {
                // The File attribute is a bare name, resolved against the data folder and not
                // against the working directory.
                FileStream fs = new FileStream(App.DataPathStr + "\\" + subNoteEle.Attribute("File").Value, FileMode.Open, FileAccess.Read);
                inkCanvas.Strokes = new StrokeCollection(fs);
                fs.Close();
            }

            subNoteEle = noteEle.Element("Text");
            if (subNoteEle != null)
            {
                FileStream fs = new FileStream(App.DataPathStr + "\\" + subNoteEle.Attribute("File").Value, FileMode.Open, FileAccess.Read);
                // Loading over the range from ContentStart to ContentEnd replaces the whole
                // document with the saved XAML content.
                new TextRange(textBox.Document.ContentStart, textBox.Document.ContentEnd).Load(fs, DataFormats.Xaml);
                fs.Close();
            }

            subNoteEle = noteEle.Element("Media");
            if (subNoteEle != null)
            {
                FileStream fs = new FileStream(App.DataPathStr + "\\" + subNoteEle.Attribute("File").Value, FileMode.Open, FileAccess.Read);
                // OnLoad decodes the pixels right away, so the stream can be closed on the next
                // line. Only the first frame of the JPEG is shown.
                ShowPicImg.Source = new JpegBitmapDecoder(fs, BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
                fs.Close();
            }
        }
    }
}
