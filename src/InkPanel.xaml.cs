/*
 * A WPF window for composing or editing a note that combines pen ink, rich text typed over the
 * ink, and one picture, inserted image or short recording from a webcam. The constructors load
 * either a default background or the note's existing ink, media and text files. The toolbar
 * handlers switch the InkCanvas among ink, point-erase, stroke-erase and text modes, and one
 * colour and font state is shared between the canvas and the RichTextBox. Camera frames arrive
 * through a DirectX.Capture object whose frame event replaces MediaPic, and recordings go to a
 * temporary AVI that playback and saving copy. Saving writes each part to a tick-named file under
 * App.DataPathStr, records the names as attributes on a Note XElement and saves the whole XML
 * store, while a window hook keeps the play, pause and stop buttons in step with the media panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using System.Drawing;
using DirectX.Capture;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Ink;
using System.Windows.Resources;
using System.Windows.Interop;
using Color = System.Windows.Media.Color;
using Brushes = System.Windows.Media.Brushes;
using FontFamily = System.Windows.Media.FontFamily;
using Image = System.Drawing.Image;

namespace BRINEVO
{
    public partial class InkPanel_vellania : Window
    {
        /// <summary>
        /// Message number that WndProc compares against; when it arrives, the media panel re-reads
        /// its status and the playback buttons are refreshed.
        /// </summary>
        const int WM_NOTIFY = 0x400 + 2;
        /// <summary>
        /// StrokeColorGrid_Loaded turns each entry into one swatch button, in this order; clicking
        /// a swatch applies that colour to both ink and text.
        /// </summary>
        public static readonly Color[] setColor = new Color[]{ Colors.Green,Colors.Orange,Colors.SkyBlue,Colors.Yellow,
                                                               Colors.Black,Colors.DarkBlue,Colors.Red,Colors.Purple
                                                             };
        /// <summary>
        /// Created on the first snapshot or record click by initPicCamera and stopped and disposed
        /// in Window_Unloaded; it stays null when no video input device exists.
        /// </summary>
        private Capture capture;
        /// <summary>
        /// Device enumeration used by initPicCamera; if its constructor throws in InitElement, it
        /// stays null and the snapshot and record buttons are disabled.
        /// </summary>
        private Filters filters;

        /// <summary>
        /// Last swatch colour picked; b_Click also copies it into fontColor.
        /// </summary>
        private Color currColor = Colors.Black;

        /// <summary>
        /// MediaPathStr is the note's saved video when editing; MediaTempPathStr is the single file
        /// each recording overwrites, deleted when the window unloads.
        /// </summary>
        public string MediaPathStr, MediaTempPathStr = App.DataPathStr + "\\Temp.avi";
        /// <summary>
        /// InkPathStr is set from the note's Ink element when editing, and edit-mode saving
        /// rewrites ink only when it is non-null.
        /// </summary>
        public string InkPathStr, InsertPicPathStr;
        
        /// <summary>
        /// Default background next to the executable; a new note without a snapshot gets a copy of
        /// it as its picture, and editing replaces it with the note's own picture path so saving
        /// can delete that file.
        /// </summary>
        public string PicPathStr = Environment.CurrentDirectory + "\\pelravel_bg.jpg";
        private Image mediaPic;
        /// <summary>
        /// Tick-named copies of the temporary recording made for playback; Window_Unloaded deletes
        /// each of them.
        /// </summary>
        public List<string> MediaTempAry = new List<string>(); 

        /// <summary>
        /// The setter also shows a 320 by 240 scaled copy in pictureBox1. Saving writes that scaled
        /// copy as the note picture and the unscaled MediaPic as the inserted picture.
        /// </summary>
        private Image MediaPic
        {
            get { return mediaPic;}
            set { 
                mediaPic = value; 
                pictureBox1.Image = new Bitmap(mediaPic,new System.Drawing.Size(320,240));
            }
        }
        
        /// <summary>
        /// True only through the XElement constructor; makes SaveBtn_Click update NoteEle in place
        /// instead of building a new Note.
        /// </summary>
        private bool isEditModule = false;
        /// <summary>
        /// hasVideo shows the playback controls and makes saving copy the temporary AVI;
        /// hasSnapShot makes saving write pictureBox1's image; hasInsertPic makes saving also write
        /// the full-size MediaPic as an inserted picture.
        /// </summary>
        private bool hasVideo = false, hasSnapShot = false,hasInsertPic = false;
        /// <summary>
        /// True means the next PlayBtn_Click chooses a fresh media source; PauseBtn_Click clears it
        /// so Play resumes the current source.
        /// </summary>
        private bool hasPause = true;
        /// <summary>
        /// Mirrors whether the InkCanvas is in any editing mode; InputBtn_Click only moves the
        /// caret to the end and takes focus when coming from an ink or erase mode.
        /// </summary>
        private bool isFirstInput = true;
        public bool isModified = false;
        
        /// <summary>
        /// Style given to each run that inputText_PreviewTextInput creates for IME text; kept
        /// current by the font combo boxes and the swatches.
        /// </summary>
        private double fontSize = 30;
        private string fontFamily = "Times New Roman";
        private Color fontColor = Colors.DarkBlue;
        /// <summary>
        /// Set by inputText_PreviewKeyDown for an IME-processed key and cleared by the next text
        /// input event.
        /// </summary>
        private bool isImeStart = false;
        /// <summary>
        /// Null for a new note until it is saved; inputText_Loaded uses it to find the saved text
        /// file.
        /// </summary>
        public XElement NoteEle;

        //Initial
        public InkPanel_vellania()
        {
            // Resets the working directory to the executable's folder for the code that follows in
            // this constructor.
            Environment.CurrentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            
            InitializeComponent();
            // Loads the default background into MediaPic so the preview box shows an image before
            // any capture or insert.
            FileStream fs = new FileStream(PicPathStr, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            MediaPic = new Bitmap(fs);
            fs.Close();
            InitElement();
        }

        public InkPanel_vellania(XElement editNote)
        {
            Environment.CurrentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // Set before loading so that saving updates this existing note rather than appending a
            // new one.
            isEditModule = true; 
            InitializeComponent();
            NoteEle = editNote;
            InitElement();
            // Runs after InitElement, so the loaded strokes replace the empty collection once
            // drawing attributes are set; the note's text is loaded later, in inputText_Loaded,
            // because NoteEle is now non-null.
            loardNote(NoteEle);
        }

        //Loard Note into inkPanel
        private void loardNote(XElement noteEle)
        {
            // Each child element is optional. File names in the note are relative and are joined
            // to App.DataPathStr; the Ink file is read as a serialized StrokeCollection that
            // replaces the canvas strokes.
            XElement subNoteEle = noteEle.Element("Ink");
            if (subNoteEle != null)
            {
                string inkPath = App.DataPathStr + "\\" + subNoteEle.Attribute("File").Value;
                FileStream fs = new FileStream(inkPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                StrokeCollection sc = new StrokeCollection(fs);
                fs.Close();
                inkCanvas.Strokes = sc;
                InkPathStr = inkPath;
            }

            // A Video attribute marks the note as having a recording and shows the playback
            // controls; PlayBtn_Click plays MediaPathStr when no temporary recording exists.
            subNoteEle = noteEle.Element("Media");
            if (subNoteEle != null)
            {
                if (subNoteEle.Attribute("Video") != null)
                {
                    MediaPathStr = App.DataPathStr + "\\" + subNoteEle.Attribute("Video").Value;
                    hasVideo = true;
                    MultiCtrlPanel.Visibility = Visibility.Visible;
                }
                // With an inserted picture, the preview shows it while PicPathStr still records
                // the File picture, so a later save can delete both old files; otherwise the File
                // picture itself is shown.
                if (subNoteEle.Attribute("InsertPic") != null)
                {
                    hasInsertPic = true;
                    InsertPicPathStr = App.DataPathStr + "\\" + subNoteEle.Attribute("InsertPic").Value;
                    PicPathStr = App.DataPathStr + "\\" + subNoteEle.Attribute("File").Value;
                    FileStream fs = new FileStream(InsertPicPathStr,FileMode.OpenOrCreate);
                    MediaPic = new Bitmap(fs);
                    fs.Close();
                }
                else
                {
                    PicPathStr = App.DataPathStr + "\\" + subNoteEle.Attribute("File").Value;
                    FileStream fs = new FileStream(PicPathStr,FileMode.OpenOrCreate);
                    MediaPic = new Bitmap(fs);
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Wires the text events, gives the pen a 10 by 10 tip in fontColor that ignores pressure,
        /// colours the text selection, sizes the eraser from the checked eraser button, starts in
        /// Ink mode and then tries to enumerate capture devices.
        /// </summary>
        private void InitElement()
        {
            this.inputText.Loaded += new RoutedEventHandler(inputText_Loaded);
            this.inkCanvas.EditingModeChanged += new RoutedEventHandler(inkCanvas_EditingModeChanged);

            this.inputText.PreviewTextInput += new TextCompositionEventHandler(inputText_PreviewTextInput);
            this.inputText.PreviewKeyDown += new KeyEventHandler(inputText_PreviewKeyDown);
            DrawingAttributes drawAttr = inkCanvas.DefaultDrawingAttributes;
            drawAttr.Height = 10;
            drawAttr.Width = 10;
            drawAttr.Color = fontColor;
            inputText.Selection.ApplyPropertyValue(RichTextBox.ForegroundProperty, new SolidColorBrush(fontColor));
            // The eraser size buttons carry their size in FontSize; the loop keeps the first
            // checked one, and the shape set below requires one of them to be checked.
            UIElementCollection thickness = EraserSizePanel.Children;
            foreach (RadioButton rbs in thickness)
            {
                if (rbs.IsChecked == true)
                {
                    oldEraserBtn = rbs;
                    break;
                }
            }

            //Set Eraser Shape as Rectangle
            inkCanvas.EraserShape = new RectangleStylusShape(oldEraserBtn.FontSize, oldEraserBtn.FontSize);
            // Ignoring pressure gives every stroke the chosen width whatever the stylus reports.
            drawAttr.IgnorePressure = true;
            inkCanvas.DefaultDrawingAttributes = drawAttr;
            inkCanvas.EditingMode = InkCanvasEditingMode.Ink;
            

            //Initial camera
            try
            {
                // Filters lists the video and audio input devices; any exception from it disables
                // both capture buttons so initPicCamera is not reached through them.
                filters = new Filters();
            }
            catch
            {
                SnapBtn.IsEnabled = false;
                RecordBtn.IsEnabled = false;
            }
        }

        /// <summary>
        /// Only edited notes have text to load: the Text element's XAML file replaces the whole
        /// document content.
        /// </summary>
        private void inputText_Loaded(object sender, RoutedEventArgs e)
        {
            if (NoteEle == null) return;

            XElement subNoteEle = NoteEle.Element("Text");
            if (subNoteEle != null)
            {
                string inputTextPath = App.DataPathStr + "\\" + subNoteEle.Attribute("File").Value;
                FileStream fileStream = new FileStream(inputTextPath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                TextRange textRange = new TextRange(inputText.Document.ContentStart, inputText.Document.ContentEnd);
                textRange.Load(fileStream, DataFormats.Xaml);
                fileStream.Close();
            }
        }

        /// <summary>
        /// Each swatch is a 45 by 42 button with transparent border and foreground, so only its
        /// background colour shows; that background is read back in b_Click.
        /// </summary>
        private void StrokeColorGrid_Loaded(object sender, RoutedEventArgs e)
        {
            Button b; 
            foreach (Color item in setColor)
            {
                b = new Button();
                b.Width = 45;
                b.Height = 42;
                b.Margin = new Thickness(0, 2, 0, 2);
                b.Background = new SolidColorBrush(item);
                b.Foreground = Brushes.Transparent;
                b.BorderBrush = Brushes.Transparent;
                b.Click += new RoutedEventHandler(b_Click);
                StrokeColorGrid.Children.Add(b);
            }
        }

        /// <summary>
        /// Reassigning DefaultDrawingAttributes makes the canvas use the new colour. In text mode
        /// the text box is refocused so typing continues; in any other mode PenBtn_Click is called,
        /// so picking a colour while erasing returns to the pen. The colour is then applied to the
        /// selected text and kept in fontColor for later IME runs.
        /// </summary>
        void b_Click(object sender, RoutedEventArgs e)
        {
            SolidColorBrush brush = (SolidColorBrush)(sender as Button).Background;
            currColor = brush.Color;
            DrawingAttributes drawAttr = inkCanvas.DefaultDrawingAttributes;
            drawAttr.Color = currColor;
            inkCanvas.DefaultDrawingAttributes = drawAttr;

            if (inkCanvas.EditingMode == InkCanvasEditingMode.None)
                inputText.Focus();
            else {
                PenBtn.IsChecked = true;
                PenBtn_Click(null, null);
            }
            inputText.Selection.ApplyPropertyValue(RichTextBox.ForegroundProperty, brush);
            
            fontColor = currColor;
        }

        /// <summary>
        /// Last eraser size button chosen, set in InitElement and on each size click.
        /// </summary>
        RadioButton oldEraserBtn;
        //Eraser Size Btn
        private void RectangleButton_Click(object sender, RoutedEventArgs e)
        {
            RadioButton btn = (sender as RadioButton);
            oldEraserBtn = btn;
            //Eraser Shape as Rectangle
            inkCanvas.EditingMode = InkCanvasEditingMode.None;
            // The mode passes through None around the shape change so the point eraser comes back
            // with the new size; this also fires inkCanvas_EditingModeChanged twice, ending with
            // isFirstInput true.
            inkCanvas.EraserShape = new RectangleStylusShape(btn.FontSize, btn.FontSize);
            inkCanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
        }

        //DrawSizeBtn
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            // The pen's width and height are both taken from the clicked button's FontSize, giving
            // a round tip of that size.
            RadioButton btn = (sender as RadioButton);
            DrawingAttributes drawAttr = inkCanvas.DefaultDrawingAttributes;
            drawAttr.Height = btn.FontSize;
            drawAttr.Width = btn.FontSize;
            inkCanvas.DefaultDrawingAttributes = drawAttr;
        }

        /// <summary>
        /// Also called from b_Click with null arguments; shows only the stroke size panel and
        /// returns the canvas to inking.
        /// </summary>
        private void PenBtn_Click(object sender, RoutedEventArgs e)
        {
            EraserSizePanel.Visibility = Visibility.Collapsed;
            FontPanel.Visibility = Visibility.Collapsed;

            StrokeSizePanel.Visibility = Visibility.Visible;
            inkCanvas.EditingMode = InkCanvasEditingMode.Ink;
        }

        private void ErStrokBtn_Click(object sender, RoutedEventArgs e)
        {
            // Whole-stroke erasing; in this mode OnPreviewMouseDown also deletes text under a
            // click through to the document end, and no panel changes.
            inkCanvas.EditingMode = InkCanvasEditingMode.EraseByStroke;
        }

        /// <summary>
        /// Point erasing with the eraser size panel; in this mode OnPreviewMouseDown also deletes
        /// one character under a click.
        /// </summary>
        private void EraseBtn_Click(object sender, RoutedEventArgs e)
        {
            StrokeSizePanel.Visibility = Visibility.Collapsed;
            FontPanel.Visibility = Visibility.Collapsed;

            EraserSizePanel.Visibility = Visibility.Visible;
            inkCanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
        }

        //Capture and Record funciton
        private void SnapBtn_Click(object sender, RoutedEventArgs e)
        {
            // Stops any playback, shows the capture panel with the snapshot control and opens the
            // camera on first use; the same capture object is reused by later clicks.
            ShowMedia.CleanUp();
            StopBtn_Click(null, null);
            CaptureMultiCtrPanel.Visibility = Visibility.Hidden;
            capPic.Visibility = Visibility.Visible;
            capFilm.Visibility = Visibility.Hidden;

            MultiPanel.Visibility = System.Windows.Visibility.Visible;

            UpdateState();
            if (capture == null)
                initPicCamera();
        }

        /// <summary>
        /// Same preparation as the snapshot button but shows the recording controls, with Stop
        /// disabled until recording starts.
        /// </summary>
        private void RecordBtn_Click(object sender, RoutedEventArgs e)
        {
            ShowMedia.CleanUp();
            StopBtn_Click(null, null);
            CaptureMultiCtrPanel.Visibility = Visibility.Hidden;
            MultiPanel.Visibility = System.Windows.Visibility.Visible;
            UpdateState();

            capPic.Visibility = Visibility.Hidden;
            capFilm.Visibility = Visibility.Visible;

            StopRecBtn.IsEnabled = false;
            StartRecBtn.IsEnabled = true;

            if (capture == null)
                initPicCamera();
        }

        //Insert media into inkCanvas
        private void InsertBtn_Click(object sender, RoutedEventArgs e)
        {
            // Stops playback, then loads the chosen JPEG or BMP into MediaPic. hasSnapShot makes
            // saving write the scaled preview as the note picture, hasInsertPic makes it also
            // write the full image, and hasVideo is cleared so the playback controls hide; a
            // cancelled dialog leaves FileName empty and the flags unchanged.
            ShowMedia.CleanUp();
            StopBtn_Click(null, null);
            Microsoft.Win32.OpenFileDialog fd = new Microsoft.Win32.OpenFileDialog();
            fd.Filter = "Media Files|*.jpg;*.bmp";
            fd.ShowDialog();
            if (fd.FileName != "")
            {
                MediaPic = new Bitmap(fd.FileName);
                hasSnapShot = true;
                hasVideo = false;
                hasInsertPic = true;
            }
            // Restores the working directory to the executable's folder once the dialog has
            // closed.
            Environment.CurrentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            UpdateState();
        }

        //Save note
        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            //Loard the instane values to NoteEle
            try
            {
                // Edit mode updates NoteEle and its files in place; otherwise a new Note element
                // is built and appended to App.xElementDataItems. DateTime.Now.Ticks strings serve
                // both as ModifyDateTime and as new file names.
                if (isEditModule)
                {
                    // IsReaded is reset to "F" on every save, in both branches.
                    NoteEle.SetAttributeValue("ModifyDateTime",DateTime.Now.Ticks.ToString());
                    NoteEle.SetAttributeValue("IsReaded","F");
                    // FileMode.Create truncates, so the ink file is overwritten at the same path
                    // and the Ink element needs no change.
                    if (InkPathStr != null)
                    {
                        //Save inkcanvas information
                        FileStream fs = new FileStream(InkPathStr, FileMode.Create, FileAccess.ReadWrite);
                        inkCanvas.Strokes.Save(fs);
                        fs.Close();
                    }
                    // Media is rewritten only when this session produced a snapshot, insert or
                    // recording; a recording counts because RecFilm_Click grabs a still first,
                    // which sets hasSnapShot.
                    if (hasSnapShot)
                    {

                        //Save snapshot.jpg picture information
                        XElement subNoteEle = NoteEle.Element("Media");
                        string picFileStr = subNoteEle.Attribute("File").Value;
                        // All Media attributes are dropped and only File, InsertPic and Video are
                        // re-added below as the flags allow; for example, an old note with a Video
                        // attribute that gets a new snapshot ends up with no Video.
                        subNoteEle.RemoveAttributes();
                        picFileStr = DateTime.Now.Ticks.ToString() + ".jpg";
                        string tempPicPathStr = App.DataPathStr + "\\" + picFileStr;
                        // Writes the 320 by 240 preview image, not the full MediaPic, as the note
                        // picture.
                        pictureBox1.Image.Save(tempPicPathStr, System.Drawing.Imaging.ImageFormat.Jpeg);
                        try
                        {
                            // The old picture and old inserted picture are deleted after the new
                            // one is written; a failure here shows a message and saving carries
                            // on.
                            if (File.Exists(PicPathStr))
                                File.Delete(PicPathStr);
                            if (File.Exists(InsertPicPathStr))
                                File.Delete(InsertPicPathStr);
                        }
                        catch
                        {
                            MessageBox.Show("Fail to Save the same file");
                        }
                        subNoteEle.SetAttributeValue("File", picFileStr);


                        // The inserted picture's name joins two random file names without
                        // extensions, so it differs in form from the tick-based names.
                        if (hasInsertPic)
                        {
                            string random1 = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetRandomFileName());
                            string random2 = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetRandomFileName());
                            string insertPicFileStr = random1 + random2 + ".jpg";

                            string insertPicPathStr = App.DataPathStr + "\\" + insertPicFileStr;
                            MediaPic.Save(insertPicPathStr, System.Drawing.Imaging.ImageFormat.Jpeg);
                            subNoteEle.SetAttributeValue("InsertPic", insertPicFileStr);
                        }

                        // The temporary recording is copied to a tick-named AVI, overwriting any
                        // file of that name.
                        if (hasVideo)
                        {       
                            //Save video.avi information
                            picFileStr = DateTime.Now.Ticks.ToString() + ".avi";
                            tempPicPathStr = App.DataPathStr + "\\" + picFileStr;
                            System.IO.File.Copy(MediaTempPathStr, tempPicPathStr, true);
                            subNoteEle.SetAttributeValue("Video", picFileStr);
                        }

                        // The old video is removed after the new media attributes are set;
                        // File.Exists returns false for a null path, so notes without a video skip
                        // this.
                        if (File.Exists(MediaPathStr))
                            File.Delete(MediaPathStr);
                    }
                }
                else
                {
                    //Save inkcanvas information
                    string inkFileStr = DateTime.Now.Ticks.ToString() + ".ist";
                    // The Ink element stores only the file name, which loardNote later joins to
                    // App.DataPathStr.
                    InkPathStr = inkFileStr;
                    string inkPathStr = App.DataPathStr + "\\" + inkFileStr;
                    FileStream fs = new FileStream(inkPathStr, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                    inkCanvas.Strokes.Save(fs);
                    fs.Close();
                    
                    XElement inkNoteEle = new XElement("Ink", new XAttribute("File", inkFileStr));
                    XElement mediaNoteEle = new XElement("Media");

                    // A new note always gets a picture file: the scaled snapshot when one exists,
                    // otherwise a copy of the default background at PicPathStr.
                    string picFileStr = DateTime.Now.Ticks.ToString() + ".jpg";
                    string tempPicPathStr = App.DataPathStr + "\\" + picFileStr;
                    if (hasSnapShot)
                    {
                        //Save snapshot.jpg picture information
                        pictureBox1.Image.Save(tempPicPathStr, System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                    else
                    {
                        //Save default picture information
                        System.IO.File.Copy(PicPathStr, tempPicPathStr, true);
                    }
                    mediaNoteEle.SetAttributeValue("File",picFileStr);

                    if (hasInsertPic)
                    {
                        string random1 = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetRandomFileName());
                        string random2 = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetRandomFileName());
                        string insertPicFileStr = random1 + random2 + ".jpg";

                        string insertPicPathStr = App.DataPathStr + "\\" + insertPicFileStr;
                        MediaPic.Save(insertPicPathStr,System.Drawing.Imaging.ImageFormat.Jpeg);
                        mediaNoteEle.SetAttributeValue("InsertPic", insertPicFileStr);
                    }

                    // A video is copied only when the temporary recording exists and the last
                    // capture action was a recording.
                    FileInfo fi = new FileInfo(MediaTempPathStr);
                    if (fi.Exists&&hasVideo)
                    {
                        //Save video.avi information
                        picFileStr = DateTime.Now.Ticks.ToString() + ".avi";
                        tempPicPathStr = App.DataPathStr + "\\" + picFileStr;
                        System.IO.File.Copy(MediaTempPathStr, tempPicPathStr, true);
                        mediaNoteEle.SetAttributeValue("Video", picFileStr);
                    }
                    // The new note carries ModifyDateTime, IsReaded, Ink and Media; Text is added
                    // below, and the element is appended to the store that is saved at the end.
                    NoteEle = new XElement("Note");
                    NoteEle.SetAttributeValue("ModifyDateTime", DateTime.Now.Ticks.ToString());
                    NoteEle.SetAttributeValue("IsReaded", "F");
                    NoteEle.Add(inkNoteEle);
                    NoteEle.Add(mediaNoteEle);
                    App.xElementDataItems.Add(NoteEle);
                }




                // Text is saved for both modes. An existing Text element is reused and its old
                // file deleted with errors ignored, the document is written as XAML to a new
                // tick-named file, and the element is attached only if it was just created, which
                // the null Parent shows.
                TextPointer Start = inputText.Document.ContentStart;
                if (Start != null)
                {                
                    XElement TextNoteEle = new XElement("Text");
                    if (NoteEle.Element("Text") != null)
                    {
                        TextNoteEle = NoteEle.Element("Text");
                        XAttribute preTextAtt = TextNoteEle.Attribute("File");
                        try
                        {
                            string preTextFileStr = App.DataPathStr + "\\" + preTextAtt.Value;
                            File.Delete(preTextFileStr);
                        }
                        catch
                        {
                        }
                    }
                    string textFileStr = DateTime.Now.Ticks.ToString() + ".xaml";
                    string textPathStr = App.DataPathStr + "\\" + textFileStr;
                    TextNoteEle.SetAttributeValue("File",textFileStr);
                    TextRange textRange = new TextRange(inputText.Document.ContentStart, inputText.Document.ContentEnd);
                    FileStream fileStream = new FileStream(textPathStr, FileMode.Create);
                    textRange.Save(fileStream, DataFormats.Xaml);
                    fileStream.Close();
                    if (TextNoteEle.Parent == null)
                        NoteEle.Add(TextNoteEle);
                }
                // The whole XML store is written to App.xmlFileStr before isModified is set and
                // the window closes.
                App.xElementDataItems.Save(App.xmlFileStr);
                isModified = true;
                Close();
            }
            catch (Exception ex) {
                // Any failure closes the window through ExitBtn_Click with isModified false before
                // the error is shown; files written before the failure stay on disk.
                isModified = false;
                ExitBtn_Click(null, null);
                string einfo = "Failed : "+ ex.ToString();
                MessageBox.Show(einfo);
            }
        }

        /// <summary>
        /// Closes without saving; isModified false reports that nothing was stored.
        /// </summary>
        private void ExitBtn_Click(object sender, RoutedEventArgs e)
        {
            isModified = false;
            Close();
        }

        //Dispose camera
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops playback if it is showing, restores the owner's opacity, deletes the temporary
            // recording and every playback copy, then stops and disposes the camera; a delete
            // failure shows a message but the camera is still released.
            if (ShowMedia.Visibility == Visibility.Visible)
                ShowMedia.StopBtn_Click(null, null);

            // Requires the window to have an Owner.
            Owner.Opacity = 1.0;
            try
            {
                if (System.IO.File.Exists(MediaTempPathStr))
                    System.IO.File.Delete(MediaTempPathStr);
                foreach (string tempStr in MediaTempAry)
                {
                    File.Delete(tempStr);
                }
            }
            catch (Exception er)
            {
                MessageBox.Show("Failed : " + er.ToString());
            }
            if (capture != null)
            {
                capture.Stop();
                capture.Dispose();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Fades the window in from 30 percent to full opacity over 800 milliseconds.
            DoubleAnimation da1 = new DoubleAnimation(1.0, TimeSpan.FromMilliseconds(800));
            this.Opacity = 0.3;
            this.BeginAnimation(Window.OpacityProperty, da1);
        }

        //Play the video and update the button status
        private void PlayBtn_Click(object sender, RoutedEventArgs e)//Play
        {
            // While hasPause is true a source is chosen: the saved video when no temporary
            // recording exists, otherwise a fresh tick-named copy of it, tracked in MediaTempAry
            // for deletion. After a pause, hasPause is false, so the current source is reused and
            // playback resumes.
            if (hasPause)
            {
                if (!System.IO.File.Exists(MediaTempPathStr))
                {
                    ShowMedia.MediaSource = MediaPathStr;
                }                
                else
                {
                    string copyFile = App.DataPathStr + "\\" + DateTime.Now.Ticks.ToString() + ".avi";
                    System.IO.File.Copy(MediaTempPathStr, copyFile);
                    MediaTempAry.Add(copyFile);
                    ShowMedia.MediaSource = copyFile;
                }
            }
            if (ShowMedia.MediaSource != null)
            {
                ShowMedia.Visibility = System.Windows.Visibility.Visible;
                ShowMedia.PlayBtn_Click(null, null);
                hasPause = true;
                updateBtnStatus();
            }
        }

        /// <summary>
        /// Clearing hasPause makes the next Play resume the same source instead of making another
        /// copy.
        /// </summary>
        private void PauseBtn_Click(object sender, RoutedEventArgs e)//Pause
        {
            if (ShowMedia.MediaSource != null)
                ShowMedia.PauseBtn_Click(null, null);
            hasPause = false;
            updateBtnStatus();
        }

        /// <summary>
        /// Acts only when a source is set; also called by the snapshot, record and insert buttons
        /// so the media panel is hidden and cleared before capture.
        /// </summary>
        private void StopBtn_Click(object sender, RoutedEventArgs e)//Stop
        {
            if (ShowMedia.MediaSource != null)
            {
                ShowMedia.Visibility = System.Windows.Visibility.Hidden;
                ShowMedia.MediaSource = null;
                ShowMedia.StopBtn_Click(null, null);
                hasPause = true;
                updateBtnStatus();
            }
        }

        //Setting the magic-I and camera status
        private void initMagicI()
        {
            // Reads an executable path from a value under HKEY_LOCAL_MACHINE and starts it without
            // a window; a missing key or value does nothing and any exception is swallowed.
            try
            {
                Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine;
                //get the register of magic-i visual effects
                regKey = regKey.OpenSubKey(@"SOFTWARE\ArcSoft\Magic-i Visual Effects\2.0");
                if (regKey != null)
                {
                    Object obj = regKey.GetValue("AppName");
                    if (obj != null)
                    {
                        string magicIPath = obj.ToString();
                        Process.Start(new ProcessStartInfo(magicIPath) { CreateNoWindow = true, UseShellExecute = false });//call magic-i preview
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Works on a device moniker string: from its USB segment, text up to the second '#' after
        /// "USB#" has each '#' changed to a backslash to form a key under Enum. For example
        /// "usb#vid_x&amp;pid_y#inst#{...}" becomes "usb\vid_x&amp;pid_y\inst". It returns true
        /// only when that key's Class value is "Image"; non-USB monikers and any exception give
        /// false.
        /// </summary>
        private bool IsCamera(string str)
        {
            try
            {
                int pos = str.IndexOf(@"\USB#", StringComparison.CurrentCultureIgnoreCase);
                if (pos == -1)
                    return false;
                str = str.Substring(pos + 1);
                pos = str.IndexOf('#',4) + 1;
                pos = str.IndexOf('#', pos);
                str = str.Substring(0, pos).Replace('#', '\\');
                //Get the device information
                Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine;//get the ristry
                regKey = regKey.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\"+str);

                object obj;
                if (regKey != null)
                {
                    obj = regKey.GetValue("Class");
                    if (obj != null)
                        return obj.ToString().Equals("Image", StringComparison.CurrentCultureIgnoreCase);
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Picks a video device and builds the capture object; capture stays null when filters
        /// lists no video device at all.
        /// </summary>
        public void initPicCamera()
        {
            Filter videoDevice = null;
            Filter audioDevice = null;

            // Skips one device by name and stops at the first that IsCamera confirms; if none is
            // confirmed, videoDevice is left as the last device examined, so any non-empty device
            // list still produces a capture.
            for (int i = 0; i < filters.VideoInputDevices.Count; i++)//Find the PC camera
            {
                videoDevice = filters.VideoInputDevices[i];
                if (videoDevice.Name == "PELRAVEL Live Virtual Camera")continue;
                if (IsCamera(videoDevice.MonikerString))
                    break;
            }
            // Starts the external helper from the registry before the capture object is opened.
            initMagicI();

            // Uses the first audio input when one exists, otherwise records without audio.
            audioDevice = filters.AudioInputDevices.Count > 0 ? filters.AudioInputDevices[0] : null;

            if (videoDevice != null)//When getting the camera connect with camera object
            {
                // The capture starts pointed at PicPathStr, sized 320 by 240 and set to AVI, with
                // the sample grabber enabled so FrameEvent2 hands frames to CaptureDone; the
                // preview is drawn into panelVideo.
                capture = new Capture(videoDevice, audioDevice, false);
                capture.Filename = PicPathStr;
                capture.FrameSize = new System.Drawing.Size(320, 240);//Setting the size of video frame
                capture.RecFileMode = Capture.RecFileModeType.Avi;//Type of start video file is .avi
                capture.AllowSampleGrabber = true;
                if (capture != null)
                    capture.FrameEvent2 += new Capture.HeFrame(CaptureDone);
            }

            if (capture != null)
            {
                capture.PreviewWindow = panelVideo;//Product the preview window
            }
        }

        //Generate Frame event handle
        private void CaptureDone(System.Drawing.Bitmap e)
        {
            // Each frame from the capture library becomes MediaPic, which also refreshes the
            // preview box.
            MediaPic = e;
        }

        //Callback function of capture the picture
        private void capPic_Click(object sender, RoutedEventArgs e)
        {
            // Requests a frame and marks the result as a plain snapshot, clearing the video and
            // inserted-picture flags so saving writes only this picture; UpdateState then hides
            // the playback controls.
            if (capture != null)//If the capture is requisition
            {
                capture.GrapImg();
                hasVideo = false;
                hasSnapShot = true;
                hasInsertPic = false;
                UpdateState();
            }
        }

        //Callback function of recording the video
        private void RecFilm_Click(object sender, RoutedEventArgs e)
        {
            // Back, save and exit are disabled while recording. A still is grabbed first so the
            // note has a picture, the capture is pointed at the temporary AVI and started, and the
            // UI thread sleeps two seconds before showing the recording status and enabling Stop.
            // Any exception restores the buttons.
            if (capture != null)
            {
                try
                {
                    //The state of control panel
                    StartRecBtn.IsEnabled = false;
                    BackBtn.IsEnabled = false;
                    SaveBtn.IsEnabled = false;
                    ExitBtn.IsEnabled = false;
                    ShowMedia.Visibility = System.Windows.Visibility.Hidden;
                    capPic_Click(null, null);//For getting the media picture

                    capture.Filename = MediaTempPathStr;//Setting the file store path and name

                    capture.Start();
                    System.Threading.Thread.Sleep(2000);////Pause
                    RecStatus.Visibility = Visibility.Visible;
                    StopRecBtn.IsEnabled = true;
                }
                catch
                {
                    StartRecBtn.IsEnabled = true;
                    StopRecBtn.IsEnabled = false;
                    BackBtn.IsEnabled = true;
                    SaveBtn.IsEnabled = true;
                    ExitBtn.IsEnabled = true;
                }
                UpdateState();
            }
        }

        //Callback stop for recording the video
        private void StopFilm_Click(object sender, RoutedEventArgs e)
        {
            // Stops the capture and marks the note as having a video while hasSnapShot stays true
            // from the still, so saving writes both the picture and the AVI; the buttons disabled
            // during recording are re-enabled.
            if (capture != null)
            {
                capture.Stop();

            }

            hasVideo = true;
            hasInsertPic = false;
            StartRecBtn.IsEnabled = true;
            StopRecBtn.IsEnabled = false;
            BackBtn.IsEnabled = true;
            SaveBtn.IsEnabled = true;
            ExitBtn.IsEnabled = true;
            RecStatus.Visibility = Visibility.Hidden;

            UpdateState();
        }

        //Return to normal button
        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            // Leaves the capture panel and shows the normal controls again; the capture object is
            // kept for the next snapshot or recording.
            CaptureMultiCtrPanel.Visibility = Visibility.Visible;
            MultiPanel.Visibility = System.Windows.Visibility.Hidden;
            UpdateState();
        }

        //update
        private void UpdateState()
        {
            // The playback controls are visible exactly when hasVideo is true.
            if (hasVideo)
            {
                MultiCtrlPanel.Visibility = Visibility.Visible;
            }
            else
            {
                MultiCtrlPanel.Visibility = Visibility.Hidden;
            }
        }

        //Setting the window hWnd event
        protected override void OnSourceInitialized(EventArgs e)
        {
            // The hook can only be added once the window handle exists, which is why this runs in
            // OnSourceInitialized; the handle is also passed to the media panel.
            base.OnSourceInitialized(e);

            IntPtr wndHandle = new WindowInteropHelper(this).Handle;//Get the window wndHandle
            if (wndHandle != IntPtr.Zero)
            {//Create the window event
                HwndSource source = HwndSource.FromHwnd(wndHandle);
                source.AddHook(WndProc);
            }
            ShowMedia.Hwnd = wndHandle;
        }

        //The event process for window hWnd producing from outside
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // On the notify message the media panel refreshes its status and the buttons follow;
            // handled is left unchanged and zero is returned for every message.
            if (msg == WM_NOTIFY)
            {
                ShowMedia.CheckStatus();
                updateBtnStatus();
                return IntPtr.Zero;
            }
            else
            {
                return IntPtr.Zero;
            }
        }

        //Status update
        private void updateBtnStatus()
        {
            // Play is enabled when paused or stopped, Pause only while running, Stop when paused
            // or running; any other status leaves the buttons as they are.
            switch (ShowMedia.m_CurrentStatus)
            {
                case MediaPanel.MediaStatus.None://None
                    PlayBtn.IsEnabled = false;
                    PauseBtn.IsEnabled = false;
                    StopBtn.IsEnabled = false;
                    break;
                case MediaPanel.MediaStatus.Paused://Pause
                    PlayBtn.IsEnabled = true;
                    PauseBtn.IsEnabled = false;
                    StopBtn.IsEnabled = true;
                    break;
                case MediaPanel.MediaStatus.Running://Play
                    PlayBtn.IsEnabled = false;
                    PauseBtn.IsEnabled = true;
                    StopBtn.IsEnabled = true;
                    break;
                case MediaPanel.MediaStatus.Stopped://Stop
                    PlayBtn.IsEnabled = true;
                    PauseBtn.IsEnabled = false;
                    StopBtn.IsEnabled = false;
                    break;
                default: break;
            }
        }
        
        //Click event
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // Runs at window level before the canvas handles the click. In the two erase modes it
            // also removes text under the pointer; base is called in every case so ink erasing
            // still happens.
            if (inkCanvas.EditingMode == InkCanvasEditingMode.EraseByStroke)
            {
                // With snapping off, GetPositionFromPoint returns null when the click is not over
                // text, so such clicks only erase ink.
                TextPointer pointer = inputText.GetPositionFromPoint(e.GetPosition(inputText), false);
                if (pointer != null)
                {
                    // Erase Stroke removes text from the character before the click, or from the
                    // click at the start of the text, to the end of the document.
                    pointer = pointer.GetNextInsertionPosition(LogicalDirection.Backward) ?? pointer;
                    inputText.Selection.Select(pointer, inputText.Document.ContentEnd);
                    inputText.Selection.Text = "";
                }

            }
            else if (inkCanvas.EditingMode == InkCanvasEditingMode.EraseByPoint)
            {
                TextPointer pointer = inputText.GetPositionFromPoint(e.GetPosition(inputText), false);
                if (pointer != null)
                {
                    // Deletes the character after the pointer within its run; when none is there,
                    // for example a click at the end of "abc", it steps back one position and
                    // deletes the "c" instead.
                    int cnt = pointer.DeleteTextInRun(1);
                    if (cnt < 1)
                    {
                        TextPointer pointerNext = pointer.GetNextInsertionPosition(LogicalDirection.Backward);
                        pointerNext?.DeleteTextInRun(1);
                    }
                }
            }
            base.OnPreviewMouseDown(e);
        }

        private void inkCanvas_EditingModeChanged(object sender, RoutedEventArgs e)
        {
            // True in any ink or erase mode and false in text mode (None).
            if (inkCanvas.EditingMode != InkCanvasEditingMode.None) isFirstInput = true;
            else isFirstInput = false;
        }

        private void InputBtn_Click(object sender, RoutedEventArgs e)
        {
            // Coming from an ink or erase mode, the canvas is set to None so clicks reach the text
            // box, and the caret goes to the document end; already in text mode, the caret is left
            // where it is. The font panel is shown either way.
            if (isFirstInput)
            {
                inkCanvas.EditingMode = InkCanvasEditingMode.None;
                inputText.Selection.Select(inputText.Document.ContentEnd, inputText.Document.ContentEnd);
                inputText.Focus();
            }
            EraserSizePanel.Visibility = Visibility.Collapsed;
            StrokeSizePanel.Visibility = Visibility.Collapsed;
            FontPanel.Visibility = Visibility.Visible;
        }

        //Setting the text style
        private void fontFamilyCb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skipped while inputText is null. The family is applied to the selection and
            // remembered for IME runs, and in text mode the text box is refocused so typing
            // continues.
            ComboBox cb = sender as ComboBox;
            if (inputText != null)
            {
                inputText.Selection.ApplyPropertyValue(RichTextBox.FontFamilyProperty, new FontFamily(cb.SelectedItem.ToString()));
                fontFamily = cb.SelectedItem.ToString();
                if (inkCanvas.EditingMode == InkCanvasEditingMode.None)
                    inputText.Focus();
            }
        }

        private void fontFamilyCb_Loaded(object sender, RoutedEventArgs e)
        {
            // Lists the name of each installed font family, then preselects the remembered family;
            // a name not in the list leaves nothing selected.
            foreach (FontFamily f in Fonts.SystemFontFamilies)
            {
                fontFamilyCb.Items.Add(f.Source);
            }
            fontFamilyCb.SelectedItem = fontFamily;
        }

        private void fontSizeCb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (inputText != null)
            {
                // The size string is applied to the selection and also parsed into fontSize for
                // IME runs; each item added by fontSizeCb_Loaded is a plain number.
                inputText.Selection.ApplyPropertyValue(RichTextBox.FontSizeProperty, cb.SelectedItem.ToString());
                fontSize = double.Parse(cb.SelectedItem.ToString());
                if (inkCanvas.EditingMode == InkCanvasEditingMode.None)
                    inputText.Focus();
            }
        }
        private void fontSizeCb_Loaded(object sender, RoutedEventArgs e)
        {
            // Adds ten sizes, 20, 30 and so on up to 110, as strings; the default fontSize of 30
            // formats as "30" and so matches an item.
            for (int i = 0; i < 10; i++)
            {
                double temp = 20 + i * 10;
                fontSizeCb.Items.Add(temp + "");
            }
            fontSizeCb.SelectedItem = fontSize + "";
        }

        private void inputText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // A key handled by an IME arms the flag so the next text input is restyled.
            if (e.ImeProcessedKey != Key.None || e.ImeProcessedKey == Key.ImeProcessed)
                isImeStart = true;
        }

        //Input some charactor to show in the inkCanvas
        private void inputText_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // For IME text, the characters already inserted before the selection end are deleted,
            // as many as e.Text holds, and a new Run with the remembered family, size and colour
            // is inserted there with the caret after it. For example, committing "ab" removes two
            // characters and inserts a styled "ab"; marking the event handled keeps the text from
            // being inserted a second time.
            if (isImeStart)
            {
                isImeStart = false;


                TextPointer Pointer;
                Pointer = inputText.Selection.End;
                Pointer.DeleteTextInRun(-e.Text.Length);
                Run r = new Run(e.Text, Pointer);

                r.FontFamily = new FontFamily(fontFamily);
                r.FontSize = fontSize;
                r.Foreground = new SolidColorBrush(fontColor);

                inputText.Selection.Select(r.ContentEnd, r.ContentEnd);


                e.Handled = true;
            }
        }
    }
}
