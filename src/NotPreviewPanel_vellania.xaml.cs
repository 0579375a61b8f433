/*
 * A WPF window that previews one saved note described by an XML element. It loads the note's ink
 * strokes, its read-only XAML text and its JPEG photo from files under App.DataPathStr. It then
 * moves the email, image and print buttons between three panels, depending on whether the note has
 * an inserted picture larger than 320x240 or a video. The export handlers render the card border
 * of the MediaNote passed in, then mail it (through Outlook interop or MAPI), save it as a JPEG in
 * Pictures, or print it scaled to the page. Video playback goes through ShowMedia, whose status
 * changes reach the window as message 0x402 through a hook installed in OnSourceInitialized. Only
 * the MediaNote constructor sets note and NoteEle and runs loardNote.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Printing;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Net.Mail;
using Microsoft.Win32;

namespace BRINEVO
{
    /// <summary>
    /// Interaction logic for NotPreviewPanel_vellania.xaml
    /// </summary>
    public partial class NotPreviewPanel_vellania : Window
    {
        /// <summary>
        /// Message number checked in WndProc; when it arrives, ShowMedia rechecks its status and
        /// the buttons are refreshed.
        /// </summary>
        const int WM_NOTIFY = 0x402;      // message for event notification
        /// <summary>
        /// Full path of the note's video. loardNote sets it only when the Media element has a Video
        /// attribute; otherwise it stays null, and PlayBtn_Click then clears ShowMedia's source
        /// instead of playing.
        /// </summary>
        public string MediaPathStr;
        /// <summary>
        /// Supplies the card Border that the email, image and print handlers render.
        /// </summary>
        MediaNote note; //MediaWindNote(no vellania)
        /// <summary>
        /// Passed as is to NotePreviewOnlyMedia when the enlarge button is clicked.
        /// </summary>
        public System.Xml.Linq.XElement NoteEle;

        public NotPreviewPanel_vellania()
        {
            InitializeComponent();
        }

        /// <summary>
        /// InitializeComponent has to run before loardNote, because loardNote fills and rearranges
        /// the named controls from the XAML.
        /// </summary>
        public NotPreviewPanel_vellania(MediaNote note)
        {
            InitializeComponent();
            this.note = note; // MediaWindNote(no vellania)
            this.NoteEle = note.NoteEle;
            loardNote(NoteEle);
        }

        /// <summary>
        /// Reads the optional children Ink, Text and Media, skipping any that are absent. Each File
        /// value is a file name joined to App.DataPathStr with a backslash. A present element
        /// without a File attribute, or a file that cannot be opened, throws out through the
        /// constructor.
        /// </summary>
        private void loardNote(System.Xml.Linq.XElement noteEle)
        {
            //Ink attachment
            System.Xml.Linq.XElement newEle = noteEle.Element("Ink");
            if (newEle != null)
            {
                // The StrokeCollection constructor reads the whole stroke stream, so the file can
                // be closed straight after.
                FileStream strokeData = new FileStream(App.DataPathStr + "\\" + newEle.Attribute("File").Value, FileMode.Open, FileAccess.Read);
                StrokeCollection sc = new StrokeCollection(strokeData);
                strokeData.Close();
                inkCanvas.Strokes = sc;

            }

            //Text note
            newEle = noteEle.Element("Text");
            if (newEle != null)
            {
                // The text is shown as a transparent, borderless, read-only overlay on the ink
                // canvas at a fixed 480x360. Scrolling and hit testing are off, so the box never
                // takes input away from the canvas.
                RichTextBox textbox = new RichTextBox();
                textbox.Background = new SolidColorBrush(Colors.Transparent);
                textbox.IsReadOnly = true;
                textbox.BorderThickness = new Thickness(0);
                textbox.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                textbox.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                textbox.IsHitTestVisible = false;
                textbox.FontSize = 30;
                // Any exception from setting the font is swallowed, and the default font is kept.
                try
                {
                    textbox.FontFamily = new FontFamily("Times New Roman");
                }
                catch { }

                textbox.Width = 480;
                textbox.Height = 360;
                FileStream textData = new FileStream(App.DataPathStr + "\\" + newEle.Attribute("File").Value, FileMode.Open, FileAccess.Read);
                TextRange range = new TextRange(textbox.Document.ContentStart, textbox.Document.ContentEnd);
                // Loads the stored XAML flow content in place of the empty document range.
                range.Load(textData, DataFormats.Xaml);
                textData.Close();
                inkCanvas.Children.Add(textbox);
            }

            //Photo
            newEle = noteEle.Element("Media");
            if (newEle != null)
            {
                FileStream fs = new FileStream(App.DataPathStr + "\\" + newEle.Attribute("File").Value, FileMode.Open, FileAccess.Read);
                try
                {
                    // OnLoad decodes the pixels immediately, so the stream can be closed in
                    // finally. Only the two caught exception types show a message; any other
                    // exception propagates after the file is closed.
                    JpegBitmapDecoder decoder = new JpegBitmapDecoder(fs, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    ShowPicImg.Source = decoder.Frames[0];
                }
                catch (System.ArgumentNullException) { MessageBox.Show("ArgumentNullException"); }
                catch (System.IO.FileFormatException) { MessageBox.Show("FileFormatException"); }
                finally { fs.Close(); }

                // Only the size of the inserted picture is used here. For example, a 400x300 JPEG
                // has Width 400 > 320, so the buttons move to enLargePanel, while an exact 320x240
                // picture leaves the panels as they were.
                if (newEle.Attribute("InsertPic") != null)
                {
                    FileStream insertFs = new FileStream(App.DataPathStr + "\\" + newEle.Attribute("InsertPic").Value, FileMode.Open, FileAccess.Read);
                    JpegBitmapDecoder decoder = new JpegBitmapDecoder(insertFs, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);

                    insertFs.Close();
                    if (decoder.Frames[0].Height > 240 || decoder.Frames[0].Width > 320)
                    {
                        defaultPanel.Children.Remove(EMailBtn);
                        defaultPanel.Children.Remove(ImgBtn);
                        defaultPanel.Children.Remove(PrintBtn);
                        // The buttons are placed around the panel's existing children: email at
                        // index 0, image at index 1, print at the end.
                        enLargePanel.Children.Insert(0, EMailBtn);
                        enLargePanel.Children.Insert(1, ImgBtn);
                        enLargePanel.Children.Add(PrintBtn);
                        enLargePanel.Visibility = Visibility.Visible;
                    }

                }
                else
                {
                    // The buttons are moved back to defaultPanel only when enLargePanel has
                    // exactly four children; any other count leaves them where they are.
                    if (enLargePanel.Children.Count == 4)
                    {
                        defaultPanel.Children.Add(EMailBtn);
                        defaultPanel.Children.Add(ImgBtn);
                        defaultPanel.Children.Add(PrintBtn);
                        enLargePanel.Children.Remove(EMailBtn);
                        enLargePanel.Children.Remove(ImgBtn);
                        enLargePanel.Children.Remove(PrintBtn);
                    }
                    enLargePanel.Visibility = Visibility.Hidden;
                }

                //Video attachment
                if (newEle.Attribute("Video") != null)
                {
                    // Video placement overrides enlarge placement. The buttons are removed from
                    // both possible parents, then put into MultiCtrlPanel with email first, image
                    // second and print last.
                    MediaPathStr = App.DataPathStr + "\\" + newEle.Attribute("Video").Value;
                    defaultPanel.Children.Remove(EMailBtn);
                    defaultPanel.Children.Remove(ImgBtn);
                    defaultPanel.Children.Remove(PrintBtn);
                    enLargePanel.Children.Remove(EMailBtn);
                    enLargePanel.Children.Remove(ImgBtn);
                    enLargePanel.Children.Remove(PrintBtn);
                    MultiCtrlPanel.Children.Insert(0, EMailBtn);
                    MultiCtrlPanel.Children.Insert(1, ImgBtn);
                    MultiCtrlPanel.Children.Add(PrintBtn);
                    MultiCtrlPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    if (enLargePanel.Children.Count == 6)
                    {
                        defaultPanel.Children.Add(EMailBtn);
                        defaultPanel.Children.Add(ImgBtn);
                        defaultPanel.Children.Add(PrintBtn);
                        MultiCtrlPanel.Children.Remove(EMailBtn);
                        MultiCtrlPanel.Children.Remove(ImgBtn);
                        MultiCtrlPanel.Children.Remove(PrintBtn);
                    }
                    // Without a video, the media control panel is always hidden.
                    MultiCtrlPanel.Visibility = Visibility.Hidden;

                }
                // The default panel shows only when neither special panel is visible. If the
                // inserted picture was small, enLargePanel keeps whatever visibility it already
                // had.
                if (MultiCtrlPanel.Visibility == Visibility.Hidden && enLargePanel.Visibility == Visibility.Hidden)
                {
                    defaultPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    defaultPanel.Visibility = Visibility.Hidden;
                }

            } //end - if (newEle != null) "Media"
        } //end - private void loardNote()


        //Back Button clicked event
        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        //Window loaded Animation
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A DoubleAnimation with only a target value starts from the current value, so Opacity
            // is set to 0.3 first and then fades to 1 over 800 ms.
            DoubleAnimation DAni = new DoubleAnimation(1, TimeSpan.FromMilliseconds(800));
            this.Opacity = 0.3;
            this.BeginAnimation(OpacityProperty, DAni);
        }

        //Window unloaded then close the media
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Playback is stopped only when the media panel is visible; PlayBtn_Click sets it
            // visible and StopBtn_Click hides it.
            if (ShowMedia.Visibility == System.Windows.Visibility.Visible) { ShowMedia.StopBtn_Click(null, null); }
        }


        //Email button clicked event
        private void EMailBtn_Click(object sender, RoutedEventArgs e)
        {
            Border brdr = note.GetCardBorder();     //MediaWindNote(no vellania)
            // Renders at twice the size and 192 dpi, so the picture keeps its size in
            // device-independent units with double pixel density. For example, a 400x300 border
            // gives an 800x600 bitmap.
            RenderTargetBitmap rtbMap = new RenderTargetBitmap((int)(brdr.Width * 2), (int)(brdr.Height * 2), 96 * 2, 96 * 2, PixelFormats.Default);
            rtbMap.Render(brdr);

            // A fixed file name, overwritten on every send because FileMode.Create truncates it.
            String mypath = App.DataPathStr + @"\pelravelWindNotes.png";

            FileStream pngFile = File.Open(mypath, FileMode.Create, FileAccess.Write);

            PngBitmapEncoder png = new PngBitmapEncoder();
            png.Frames.Add(BitmapFrame.Create(rtbMap));
            png.Save(pngFile);
            pngFile.Close();

            // The choice rests only on whether the App Paths registry key for OUTLOOK.EXE exists.
            if (isOutlookInstalled())
            {
                try
                {
                    // Starts Outlook, or brings a running instance forward, before the automation
                    // object is created.
                    PopupOutlook();

                    Microsoft.Office.Interop.Outlook.Application outlookObj 
                        = new Microsoft.Office.Interop.Outlook.Application();
                    
                    Microsoft.Office.Interop.Outlook.MailItem messageNEW 
                        = (Microsoft.Office.Interop.Outlook.MailItem)outlookObj.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
                    messageNEW.BodyFormat = Microsoft.Office.Interop.Outlook.OlBodyFormat.olFormatHTML;
                    // Attaches the PNG by value at position 1 with the display name Img1; the
                    // content-id property set next lets the HTML body's cid:Img1 show it inline.
                    Microsoft.Office.Interop.Outlook.Attachment attachment = messageNEW.Attachments.Add(mypath, Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue,
                                              1, "Img1");
                    // The picture's content id, which the body's cid: reference names.
                    attachment.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001F", "Img1");
                    messageNEW.HTMLBody = "<img src=\"@@IMAGE@@\" />";
                    messageNEW.HTMLBody = messageNEW.HTMLBody.Replace("@@IMAGE@@", "cid:Img1");
                    // Display(true) shows the message modally, so the delete below runs only after
                    // the mail window closes.
                    messageNEW.Display(true);

                    System.IO.File.Delete(mypath);
                }
                catch (Exception ex)
                {
                    // On failure, the delete is skipped and the PNG stays in the data folder.
                    MessageBox.Show("Failed : " + ex.Message);
                }

            }
            else
            {
                try
                {
                    // Fallback path without Outlook; any exception here is swallowed without a
                    // message.
                    SendFileTo.MAPI mail = new SendFileTo.MAPI();
                    mail.AddAttachment(mypath);
                    mail.SendMailPopup("", "");
                    System.IO.File.Delete(mypath);
                }
                catch { }
            }
            // Whichever mail path ran, the process working directory is reset to the folder of the
            // executing assembly.
            System.Environment.CurrentDirectory = System.IO.Path.GetDirectoryName(
                System.Reflection.Assembly.GetExecutingAssembly().Location);

        }

        /// <summary>
        /// Uses App.GetRunningInstance to find Outlook. If Outlook is running, the instance goes to
        /// App.HandleRunningInstance; otherwise the executable named by the App Paths key's default
        /// value is launched. Every exception is ignored, including a missing key, so the caller
        /// carries on either way.
        /// </summary>
        void PopupOutlook()
        {
            try
            {
                System.Diagnostics.Process instance =
                     App.GetRunningInstance("OUTLOOK");

                if (instance == null)
                {
                    RegistryKey lm = Registry.LocalMachine;
                    lm = lm.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE");
                    object o = lm.GetValue("");
                    if (o != null)
                    {
                        String s = o.ToString();
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(s) { CreateNoWindow = true, UseShellExecute = false });
                    }
                }
                else
                {
                    App.HandleRunningInstance(instance);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true when the App Paths key opens. Whether the executable actually exists on
        /// disk is not checked.
        /// </summary>
        bool isOutlookInstalled()
        {
            try
            {
                RegistryKey lm = Registry.LocalMachine;
                lm = lm.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE");
                return lm != null;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Reads the whole attachment stream as text with a StreamReader.
        /// </summary>
        private string GetStreamAttachment(Attachment attachment)
        {
            System.IO.Stream stream = attachment.ContentStream; //Attachment stream
            StreamReader reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }

        //Print button clicked event
        private void PrintBtn_Click(object sender, RoutedEventArgs e)
        {
            PrintDialog pDlg = new PrintDialog();

            if (pDlg.ShowDialog() == true)
            {
                // Fetched only after the dialog is confirmed, so cancelling prints nothing; the
                // working directory is still reset.
                Border brdr = note.GetCardBorder();   //MediaWindNote(no vellania)

                PrintCapabilities capabilities = pDlg.PrintQueue.GetPrintCapabilities(pDlg.PrintTicket);

                //以下方法可以讓大 Canvas 依照縮小打印的方法.
                Size canvasSize = new Size(capabilities.PageImageableArea.ExtentWidth,
                                           capabilities.PageImageableArea.ExtentHeight);

                // Determine the scale factors needed to fit the canvas on the selected
                // print size.
                double widthScale = capabilities.PageImageableArea.ExtentWidth / brdr.ActualWidth;
                double heightScale = capabilities.PageImageableArea.ExtentHeight / brdr.ActualHeight;
                // The smaller factor keeps the aspect ratio. For example, a 720x960 imageable area
                // and a 400x300 border give 1.8 and 3.2, so the scale is 1.8 and the printout is
                // 720x540.
                double printScale = Math.Min(widthScale, heightScale);
                // The on-screen transform is saved and restored after printing. UpdateLayout makes
                // the scale take effect before PrintVisual captures the border.
                Transform oldT = brdr.LayoutTransform;
                brdr.LayoutTransform = new ScaleTransform(printScale, printScale);
                brdr.UpdateLayout();
                pDlg.PrintVisual(brdr, "Print A Wind Note"); 
                brdr.LayoutTransform = oldT;
            }
            System.Environment.CurrentDirectory = System.IO.Path.GetDirectoryName(
                System.Reflection.Assembly.GetExecutingAssembly().Location);
        }


        //Play Button Clicked then Play Media
        private void PlayBtn_Click(object sender, RoutedEventArgs e)
        {
            // The source is reassigned only when it differs from MediaPathStr, so pressing Play
            // after Pause resumes the same media instead of loading it again.
            if (ShowMedia.MediaSource != MediaPathStr) { ShowMedia.MediaSource = MediaPathStr; }
            if (ShowMedia.MediaSource != null)
            {
                ShowMedia.Visibility = Visibility.Visible;
                ShowMedia.PlayBtn_Click(null, null);
                updateBtnStatus();
            }
        }


        //Pause Button Clicked then Pause Media
        private void PauseBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ShowMedia.MediaSource != null)
            {
                ShowMedia.PauseBtn_Click(null, null);
                updateBtnStatus();
            }
        }


        //Stop Button Clicked then Stop Media
        private void StopBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ShowMedia.MediaSource != null)
            {
                ShowMedia.Visibility = Visibility.Hidden;
                // Clearing the source makes the next Play assign MediaPathStr again.
                ShowMedia.MediaSource = null;
                ShowMedia.StopBtn_Click(null, null);
                updateBtnStatus();
            }
        }
        private void enLargeBtn_Click(object sender, RoutedEventArgs e)
        {
            // Opens a modal window owned by this one, built from the same XML element.
            NotePreviewOnlyMedia np = new NotePreviewOnlyMedia(NoteEle);
            np.Owner = this;
            np.ShowDialog();
        }
        /// <summary>
        /// The hook is added here because the native handle exists only once the source is
        /// initialized. ShowMedia receives the handle even when it is zero.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // Filter window messages
            IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            if (hwnd != IntPtr.Zero)   // Ensure handle not null
            {
                System.Windows.Interop.HwndSource source;
                source = System.Windows.Interop.HwndSource.FromHwnd(hwnd);
                source.AddHook(new System.Windows.Interop.HwndSourceHook(WndProc));
            }
            this.ShowMedia.Hwnd = hwnd;
        }
        /// <summary>
        /// Only WM_NOTIFY is acted on. handled stays false in every case, so each message still
        /// goes on to default processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_NOTIFY:
                    ShowMedia.CheckStatus();
                    updateBtnStatus();
                    return IntPtr.Zero;
                default:
                    break;
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// Play is enabled when paused or stopped, Pause only while running, and Stop while paused
        /// or running. Statuses not listed leave the buttons unchanged.
        /// </summary>
        void updateBtnStatus()
        {
            switch (ShowMedia.m_CurrentStatus)
            {
                case MediaPanel.MediaStatus.None:
                    PlayBtn.IsEnabled = false;
                    PauseBtn.IsEnabled = false;
                    StopBtn.IsEnabled = false;
                    break;
                case MediaPanel.MediaStatus.Paused:
                    PlayBtn.IsEnabled = true;
                    PauseBtn.IsEnabled = false;
                    StopBtn.IsEnabled = true;
                    break;
                case MediaPanel.MediaStatus.Running:
                    PlayBtn.IsEnabled = false;
                    PauseBtn.IsEnabled = true;
                    StopBtn.IsEnabled = true;
                    break;
                case MediaPanel.MediaStatus.Stopped:
                    PlayBtn.IsEnabled = true;
                    PauseBtn.IsEnabled = false;
                    StopBtn.IsEnabled = false;
                    break;
            }
        }

        private void ImgBtn_Click(object sender, RoutedEventArgs e)
        {
            Border brdr = note.GetCardBorder();                         //MediaWindNote(no vellania)
            // Uses the same double-resolution render as the email path but saves a JPEG under
            // Pictures\Wind Note, creating the folder when it is missing.
            RenderTargetBitmap rtbMap = new RenderTargetBitmap((int)(brdr.Width * 2), (int)(brdr.Height * 2), 96 * 2, 96 * 2, PixelFormats.Default);
            rtbMap.Render(brdr);
            string dirPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) + "\\" + "Wind Note";
            if (!System.IO.Directory.Exists(dirPath))
            {
                System.IO.Directory.CreateDirectory(dirPath);
            }
            // The current tick count is used as the file name, so successive saves get distinct
            // names.
            string fileName = DateTime.Now.Ticks.ToString();
            String fileNameWithPath = dirPath + "\\" + fileName + ".jpg";
            FileStream jpgfile = File.Open(fileNameWithPath, FileMode.OpenOrCreate, FileAccess.Write);

            JpegBitmapEncoder jpg = new JpegBitmapEncoder();
            jpg.Frames.Add(BitmapFrame.Create(rtbMap));
            jpg.Save(jpgfile);
            jpgfile.Close();
            MessageBox.Show("File save successful at" + "\n" + fileNameWithPath);
        }
    }
}
