/*
 * Shows a note's attached JPEG picture in a window sized to fit it, clamped between a fixed
 * minimum and the primary screen size, and centered on screen. The constructor that takes an
 * XElement reads the note's Media child and decodes the file named by its InsertPic attribute
 * under App.DataPathStr. It then sizes and places the window and the image. The return button
 * closes the window.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace BRINEVO {
    public partial class NotePreviewOnlyMedia : Window {
        public XElement NoteEle;
        public NotePreviewOnlyMedia() {
            this.InitializeComponent();
        }
        public NotePreviewOnlyMedia(XElement noteEle) {
            this.InitializeComponent();
            this.NoteEle = noteEle;
            // Loading happens only here, so the parameterless constructor leaves the image empty.
            this.loardNote(this.NoteEle);
        }
        private void loardNote(XElement noteEle) {
            XElement mediaEle = noteEle.Element("Media");
            if(mediaEle != null) {
                FileStream fs = new FileStream(App.DataPathStr + "\\" + mediaEle.Attribute("InsertPic").Value, FileMode.Open, FileAccess.Read);
                JpegBitmapDecoder decoder;
                try {
                    // OnLoad decodes the whole image during construction, so the frames stay
                    // usable after the finally block closes the stream.
                    decoder = new JpegBitmapDecoder(fs, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                } finally {
                    fs.Close();
                }
                double picW = decoder.Frames[0].Width;
                double picH = decoder.Frames[0].Height;
                this.ShowPicImg.MaxHeight = SystemParameters.PrimaryScreenHeight;
                this.ShowPicImg.MaxWidth = SystemParameters.PrimaryScreenWidth;
                // For example, a 2400x900 picture on a 1920x1080 screen gives a window 1920 wide
                // and 900 tall.
                this.Width = picW > SystemParameters.PrimaryScreenWidth ? SystemParameters.PrimaryScreenWidth : picW;
                this.Height = picH > SystemParameters.PrimaryScreenHeight ? SystemParameters.PrimaryScreenHeight : picH;
                this.MinHeight = 740;
                this.MinWidth = 500;
                if(this.Width < MinWidth) this.Width = MinWidth;
                if(this.Height < MinHeight) this.Height = MinHeight;
                this.Left = (SystemParameters.PrimaryScreenWidth - this.Width) / 2;
                this.Top = (SystemParameters.PrimaryScreenHeight - this.Height) / 2;
                this.ShowPicImg.Source = decoder.Frames[0];
                this.ShowPicImg.Width = picW;
                this.ShowPicImg.Height = picH;
                // A 300x200 picture in the 500x740 minimum window is offset to 100,270.
                if(picW < this.Width || picH < this.Height) {
                    Canvas.SetLeft(this.ShowPicImg, (this.Width - picW) / 2);
                    Canvas.SetTop(this.ShowPicImg, (this.Height - picH) / 2);
                }
            }
        }

        private void RetrunBtn_Click(object sender,RoutedEventArgs e) {
            this.Close();
        }
    }
}
