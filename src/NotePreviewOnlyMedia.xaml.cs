using System;
using System.Windows;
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
            this.loardNote(this.NoteEle);
        }
        private void loardNote(XElement noteEle) {
            // Without a Media element the window keeps its default size and shows no picture.
            var _element = noteEle.Element("Media");
            if(_element != null) {
                System.IO.FileStream _FileStream = new System.IO.FileStream(App.DataPathStr + @"\" + _element.Attribute("InsertPic").Value, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                System.Windows.Media.Imaging.JpegBitmapDecoder _JpegBitmapDecoder;
                try {
                    _JpegBitmapDecoder = new System.Windows.Media.Imaging.JpegBitmapDecoder(_FileStream, System.Windows.Media.Imaging.BitmapCreateOptions.None, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
                } finally {
                    // Closing the stream here is possible because OnLoad decodes all pixels before the
                    // decoder returns.
                    _FileStream.Close();
                }
                double _picW = _JpegBitmapDecoder.Frames[0].Width;
                double _picH = _JpegBitmapDecoder.Frames[0].Height;
                // These caps override the picture-sized Width and Height set below.
                this.ShowPicImg.MaxHeight = SystemParameters.PrimaryScreenHeight;
                this.ShowPicImg.MaxWidth = SystemParameters.PrimaryScreenWidth;
                this.Width = _picW > SystemParameters.PrimaryScreenWidth ? SystemParameters.PrimaryScreenWidth : _picW;
                this.Height = _picH > SystemParameters.PrimaryScreenHeight ? SystemParameters.PrimaryScreenHeight : _picH;
                // These minimums apply after the screen clamp, so the window can end up larger
                // than the picture or the screen.
                this.MinHeight = 740;
                this.MinWidth = 500;
                if(this.Width < MinWidth) this.Width = MinWidth;
                if(this.Height < MinHeight) this.Height = MinHeight;
                this.Left = (SystemParameters.PrimaryScreenWidth - this.Width) / 2;
                this.Top = (SystemParameters.PrimaryScreenHeight - this.Height) / 2;
                this.ShowPicImg.Source = _JpegBitmapDecoder.Frames[0];
                this.ShowPicImg.Width = _picW;
                this.ShowPicImg.Height = _picH;
                // Offsets are set only when the picture is smaller than the window in some
                // direction. For example, a 400x300 picture in the 500x740 minimum window sits at
                // (50, 220).
                if(_picW < this.Width || _picH < this.Height) {
                    System.Windows.Controls.Canvas.SetLeft(this.ShowPicImg, (this.Width - _picW) / 2);
                    System.Windows.Controls.Canvas.SetTop(this.ShowPicImg, (this.Height - _picH) / 2);
                }
            }
        }

        private void RetrunBtn_Click(object sender,RoutedEventArgs e) {
            this.Close();
        }
    }
}
