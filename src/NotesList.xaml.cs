/*
 * Full-screen WPF window for a note board: it stacks two transparent scrollable canvases and a 3D
 * note panel on dataCanvas and lays them out in proportion to the primary screen. The layout is
 * redone whenever the display settings change. Button handlers act on a note picked from v3dPanel:
 * editing and trashing use the note being dragged, and previewing uses the note at the panel's
 * middle index. Note data lives in the App.xElementDataItems XML tree, which is saved to
 * App.xmlFileStr after each change made here. Minimizing swaps in a small icon window, and
 * restoring happens through the Activated handler or a custom window message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Xml.Linq;
using System.IO;
using SD = System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace BRINEVO
{
    /// <summary>
    /// NotesList.xaml 的交互逻辑
    /// </summary>
    public partial class NotesList : Window
    {
        #region Structure variable

        private Viewport3DPanel v3dPanel;
        private Window smallWnd;
        /// <summary>
        /// The small window is 128 units wide, centered horizontally on the work area and placed
        /// 128 units above its bottom edge; e.g. a 1366-wide work area gives a left of (1366 - 128)
        /// / 2 = 619.
        /// </summary>
        public double smallWndLeft = (SystemParameters.WorkArea.Width - 128) / 2;
        public double smallWndTop = SystemParameters.WorkArea.Height - 128;
        ScollableCanvas scollableCanvas;
        ScollableCanvas scrollableCanvasBottom;
        public Storyboard trashStory;
        public Storyboard editStory;

        //用户自定义消息 唤醒
        private const int WM_USER = 0x400;
        /// <summary>
        /// The first message number after the WM_USER base; WndProc restores the window when it
        /// receives this message.
        /// </summary>
        private const int WM_SHOW = WM_USER + 1;


        #endregion

        /// <summary>
        /// The constructor must create all three child panels before calling AutoSizeComponents,
        /// because that method reads and sizes each of them.
        /// </summary>
        public NotesList()
        {
            this.InitializeComponent();
            this.ResizeMode = System.Windows.ResizeMode.NoResize;
            // The window is pinned to the screen origin and cannot be resized, so it covers the
            // whole primary screen.
            this.Top = 0;
            this.Left = 0;

            this.Height = SystemParameters.PrimaryScreenHeight;
            this.Width = SystemParameters.PrimaryScreenWidth;


            //监听系统显示的大小变化
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(WindowDisplayChanged);
            this.Deactivated += new EventHandler(OnDeactivatedWindow);

            //creat v3d scene
            v3dPanel = new Viewport3DPanel();
            // Gives the 3D panel a back reference to this window.
            v3dPanel.viewCon = this;
            dataCanvas.Children.Add(v3dPanel);

            scollableCanvas = new ScollableCanvas(this, this.v3dPanel);
            scollableCanvas.Background = new SolidColorBrush(Colors.Transparent);
            // Z-index -2 puts the top canvas behind the bottom canvas (-1), and both draw behind
            // v3dPanel, which keeps the default 0.
            Panel.SetZIndex(scollableCanvas, -2);
            dataCanvas.Children.Add(scollableCanvas);

            scrollableCanvasBottom = new ScollableCanvas(this, this.v3dPanel);
            scrollableCanvasBottom.Background = new SolidColorBrush(Colors.Transparent);
            Panel.SetZIndex(scrollableCanvasBottom, -1);
            dataCanvas.Children.Add(scrollableCanvasBottom);

            AutoSizeComponents();
            // The 3D objects are initialized only after AutoSizeComponents has given the panel its
            // width and height.
            v3dPanel.Ini3DObjs();

            // Turns off stylus flick gestures on this window, so pen flicks are not turned into
            // system actions.
            System.Windows.Input.Stylus.SetIsFlicksEnabled(this, false);
        }


        /// <summary>
        /// Heights are scaled from a 768-unit reference height. On a 768-high screen the top canvas
        /// is 220 high, the 3D panel spans 220 to 620, and the bottom canvas starts at 400 + 220 /
        /// 2 = 510, which is 110 units into the 3D panel. At 1080 high the values become 309.375,
        /// 562.5 and 717.1875.
        /// </summary>
        private void AutoSizeComponents()
        {
            this.Height = SystemParameters.PrimaryScreenHeight;
            this.Width = SystemParameters.PrimaryScreenWidth;

            // ---------------- set scoll bar ---------

            scollableCanvas.Width = this.Width;
            scollableCanvas.Height = this.Height / 768 * 220;
            Canvas.SetTop(scollableCanvas, 0);
            Canvas.SetLeft(scollableCanvas, 0);

            //-------------v3d canvas------------
            v3dPanel.Width = this.Width;
            v3dPanel.Height = this.Height / 768 * 400;
            Canvas.SetLeft(v3dPanel, 0);
            // The 3D panel sits directly below the top canvas, so the top canvas must be sized
            // first.
            Canvas.SetTop(v3dPanel, scollableCanvas.Height);

            scrollableCanvasBottom.Width = this.Width;
            scrollableCanvasBottom.Height = scollableCanvas.Height;
            // This offset is worked out from the 3D panel's height, not its bottom edge, so the
            // bottom canvas overlaps the 3D panel.
            Canvas.SetTop(scrollableCanvasBottom, v3dPanel.Height + scollableCanvas.Height / 2);
            Canvas.SetLeft(scrollableCanvasBottom, 0);

            //--------Button Layout----------------
            double padingBetween = this.Width / 4;

            Canvas.SetBottom(NewBtn, 0);
            Canvas.SetLeft(NewBtn, padingBetween);
            // Int32.MaxValue keeps the buttons above every other child, including the 3D panel.
            Panel.SetZIndex(NewBtn, Int32.MaxValue);

            Canvas.SetBottom(EditBtn, 0);
            Canvas.SetLeft(EditBtn, (this.Width - EditBtn.Width) / 2);
            Panel.SetZIndex(EditBtn, Int32.MaxValue);

            Canvas.SetBottom(TrashBtn, 0);
            Canvas.SetRight(TrashBtn, padingBetween);
            Panel.SetZIndex(TrashBtn, Int32.MaxValue);
            //自动按钮层的宽度
            BtnRange.Width = this.Width;
        }

        /// <summary>
        /// Runs on every display settings change and recomputes all sizes from the new primary
        /// screen dimensions.
        /// </summary>
        private void WindowDisplayChanged(object sender, System.EventArgs e)
        {
            AutoSizeComponents();
        }
        #region Event Handle


        /// <summary>
        /// Whenever the window loses activation, for example when another window takes focus during
        /// a gesture, the 3D panel is told through DragFinished(true).
        /// </summary>
        private void OnDeactivatedWindow(object sender, EventArgs e)
        {
            v3dPanel.DragFinished(true);
        }

        /// <summary>
        /// Edits the note currently held as the drag element, not the one at the middle index.
        /// Nothing happens if no note is being dragged or the note has no visual. Also runs with
        /// null arguments from editStory_Completed.
        /// </summary>
        public void EditBtn_Click(object sender, RoutedEventArgs e)
        {
            if (v3dPanel.currentDargEle != null)
            {
                DynamicVisual3D currEle = v3dPanel.currentDargEle;

                Viewport2DVisual3D currObj = currEle.GetVisual3D();
                if (null == currObj) { return; }

                MediaNote element = currObj.Visual as MediaNote;

                // The dialog is modal. The note is updated in the 3D panel only if the dialog
                // reports a change, and the flag is then cleared.
                InkPanel_vellania editPanel = new InkPanel_vellania(element.NoteEle);
                editPanel.Owner = this;
                this.Opacity = 0.2;
                editPanel.ShowDialog();
                if (editPanel.isModified)
                {
                    v3dPanel.EditXElement(currEle, element.NoteEle);
                    editPanel.isModified = false;
                }
            }
        }

        /// <summary>
        /// Builds a five-frame background animation for the trash button on the first call and
        /// caches it in trashStory. Frames switch every 100 ms from 100 to 500 ms, and the
        /// storyboard lasts 600 ms. Every call restarts it from the beginning, even if it is still
        /// running.
        /// </summary>
        public void TrashBorderAnima()
        {
            if (trashStory == null)
            {
                ObjectAnimationUsingKeyFrames brushKeyFrames = new ObjectAnimationUsingKeyFrames();
                brushKeyFrames.Duration = new Duration(TimeSpan.FromMilliseconds(600));

                DiscreteObjectKeyFrame discreteObjectKeyFrame0 = new DiscreteObjectKeyFrame();
                discreteObjectKeyFrame0.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(100));

                BitmapImage brImg0 = new BitmapImage(new Uri("Image\\Trashcan_01.png", UriKind.Relative));
                brImg0.CacheOption = BitmapCacheOption.OnLoad;
                ImageBrush brush0 = new ImageBrush(brImg0);
                discreteObjectKeyFrame0.Value = brush0;
                brushKeyFrames.KeyFrames.Add(discreteObjectKeyFrame0);

                DiscreteObjectKeyFrame discreteObjectKeyFrame1 = new DiscreteObjectKeyFrame();
                discreteObjectKeyFrame1.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(200));

                BitmapImage brImg1 = new BitmapImage(new Uri("Image\\Trashcan_02.png", UriKind.Relative));
                brImg1.CacheOption = BitmapCacheOption.OnLoad;
                ImageBrush brush1 = new ImageBrush(brImg1);
                discreteObjectKeyFrame1.Value = brush1;
                brushKeyFrames.KeyFrames.Add(discreteObjectKeyFrame1);

                DiscreteObjectKeyFrame discreteObjectKeyFrame2 = new DiscreteObjectKeyFrame();
                discreteObjectKeyFrame2.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(300));

                BitmapImage brImg2 = new BitmapImage(new Uri("Image\\Trashcan_03.png", UriKind.Relative));
                brImg2.CacheOption = BitmapCacheOption.OnLoad;
                ImageBrush brush2 = new ImageBrush(brImg2);
                discreteObjectKeyFrame2.Value = brush2;
                brushKeyFrames.KeyFrames.Add(discreteObjectKeyFrame2);

                DiscreteObjectKeyFrame discreteObjectKeyFrame3 = new DiscreteObjectKeyFrame();
                discreteObjectKeyFrame3.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(400));

                BitmapImage brImg3 = new BitmapImage(new Uri("Image\\Trashcan_04.png", UriKind.Relative));
                brImg3.CacheOption = BitmapCacheOption.OnLoad;
                ImageBrush brush3 = new ImageBrush(brImg3);
                discreteObjectKeyFrame3.Value = brush3;
                brushKeyFrames.KeyFrames.Add(discreteObjectKeyFrame3);

                DiscreteObjectKeyFrame discreteObjectKeyFrame4 = new DiscreteObjectKeyFrame();
                discreteObjectKeyFrame4.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(500));

                BitmapImage brImg4 = new BitmapImage(new Uri("Image\\Trashcan_05.png", UriKind.Relative));
                brImg4.CacheOption = BitmapCacheOption.OnLoad;
                ImageBrush brush4 = new ImageBrush(brImg4);
                discreteObjectKeyFrame4.Value = brush4;
                brushKeyFrames.KeyFrames.Add(discreteObjectKeyFrame4);


                trashStory = new Storyboard();
                Storyboard.SetTarget(brushKeyFrames, TrashBtn);
                Storyboard.SetTargetProperty(brushKeyFrames, new PropertyPath(Border.BackgroundProperty));
                trashStory.Children.Add(brushKeyFrames);
                trashStory.Completed += new EventHandler(trashStory_Completed);
            }
            // The second argument makes the storyboard controllable, which is needed for the Stop
            // call in trashStory_Completed to take effect.
            trashStory.Begin(TrashBtn,true);
           
        }
        /// <summary>
        /// Stopping removes the animated value, so the button goes back to its normal background
        /// instead of holding the last frame.
        /// </summary>
        void trashStory_Completed(object sender, EventArgs e)
        {
            trashStory.Stop(TrashBtn);
        }



        /// <summary>
        /// Works like TrashBorderAnima, but adds a sixth frame at 600 ms that returns to
        /// Editing_00. The first call builds, caches and starts the storyboard, then returns. Later
        /// calls restart it only when its clock is Stopped, so calls made while it is running are
        /// ignored.
        /// </summary>
        public void EditBorderAnima()
        {
            if (editStory == null)
            {
                ObjectAnimationUsingKeyFrames brushKeyFrames = new ObjectAnimationUsingKeyFrames();
                brushKeyFrames.Duration = new Duration(TimeSpan.FromMilliseconds(600));

                DiscreteObjectKeyFrame discreteObjectKeyFrame0 = new DiscreteObjectKeyFrame();
                discreteObjectKeyFrame0.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(100));

                BitmapImage brImg0 = new BitmapImage(new Uri("Image\\Editing_01.png", UriKind.Relative));
                brImg0.CacheOption = BitmapCacheOption.OnLoad;
                ImageBrush brush0 = new ImageBrush(brImg0);
                discreteObjectKeyFrame0.Value = brush0;
                brushKeyFrames.KeyFrames.Add(discreteObjectKeyFrame0);

                DiscreteObjectKeyFrame discreteObjectKeyFrame1 = new DiscreteObjectKeyFrame();
                discreteObjectKeyFrame1.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(200));

                BitmapImage brImg1 = new BitmapImage(new Uri("Image\\Editing_02.png", UriKind.Relative));
                brImg1.CacheOption = BitmapCacheOption.OnLoad;
                ImageBrush brush1 = new ImageBrush(brImg1);
                discreteObjectKeyFrame1.Value = brush1;
                brushKeyFrames.KeyFrames.Add(discreteObjectKeyFrame1);

                DiscreteObjectKeyFrame discreteObjectKeyFrame2 = new DiscreteObjectKeyFrame();
                discreteObjectKeyFrame2.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(300));

                BitmapImage brImg2 = new BitmapImage(new Uri("Image\\Editing_03.png", UriKind.Relative));
                brImg2.CacheOption = BitmapCacheOption.OnLoad;
                ImageBrush brush2 = new ImageBrush(brImg2);
                discreteObjectKeyFrame2.Value = brush2;
                brushKeyFrames.KeyFrames.Add(discreteObjectKeyFrame2);

                DiscreteObjectKeyFrame discreteObjectKeyFrame3 = new DiscreteObjectKeyFrame();
                discreteObjectKeyFrame3.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(400));

                BitmapImage brImg3 = new BitmapImage(new Uri("Image\\Editing_04.png", UriKind.Relative));
                brImg3.CacheOption = BitmapCacheOption.OnLoad;
                ImageBrush brush3 = new ImageBrush(brImg3);
                discreteObjectKeyFrame3.Value = brush3;
                brushKeyFrames.KeyFrames.Add(discreteObjectKeyFrame3);

                DiscreteObjectKeyFrame discreteObjectKeyFrame4 = new DiscreteObjectKeyFrame();
                discreteObjectKeyFrame4.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(500));

                BitmapImage brImg4 = new BitmapImage(new Uri("Image\\Editing_05.png", UriKind.Relative));
                brImg4.CacheOption = BitmapCacheOption.OnLoad;
                ImageBrush brush4 = new ImageBrush(brImg4);
                discreteObjectKeyFrame4.Value = brush4;
                brushKeyFrames.KeyFrames.Add(discreteObjectKeyFrame4);

                DiscreteObjectKeyFrame discreteObjectKeyFrame5 = new DiscreteObjectKeyFrame();
                discreteObjectKeyFrame5.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(600));

                BitmapImage brImg5 = new BitmapImage(new Uri("Image\\Editing_00.png", UriKind.Relative));
                brImg5.CacheOption = BitmapCacheOption.OnLoad;
                ImageBrush brush5 = new ImageBrush(brImg5);
                discreteObjectKeyFrame5.Value = brush5;
                brushKeyFrames.KeyFrames.Add(discreteObjectKeyFrame5);

                editStory = new Storyboard();
                Storyboard.SetTarget(brushKeyFrames, EditBtn);
                Storyboard.SetTargetProperty(brushKeyFrames, new PropertyPath(Border.BackgroundProperty));
                editStory.Children.Add(brushKeyFrames);
                editStory.Completed += new EventHandler(editStory_Completed);
                // Begun as controllable so that GetCurrentState and Stop work against EditBtn.
                editStory.Begin(EditBtn, true);

                return;
            }
            ClockState clockState = editStory.GetCurrentState(EditBtn);
            if (clockState == ClockState.Stopped)
            {
                editStory.Begin(EditBtn, true);
            }

        }
        /// <summary>
        /// After the animation finishes and is stopped, the edit dialog opens through
        /// EditBtn_Click. Each completed run of the edit animation therefore opens an edit.
        /// </summary>
        void editStory_Completed(object sender, EventArgs e)
        {
            editStory.Stop(EditBtn);
            EditBtn_Click(null, null);
        }

        /// <summary>
        /// Deletes the note's files and XML entry first, then takes its visual out of the 3D panel.
        /// Nothing happens when no note is being dragged.
        /// </summary>
        public void TrashBtn_Click(object sender, RoutedEventArgs e)
        {
            if (v3dPanel.currentDargEle != null)
            {
                DynamicVisual3D currEle = v3dPanel.currentDargEle;

                Viewport2DVisual3D currObj = currEle.GetVisual3D();
                if (null == currObj) { return; }

                MediaNote element = currObj.Visual as MediaNote;

                removeElement(element.NoteEle);
                v3dPanel.RemoveNoteXElement(currEle);

            }
        }

        /// <summary>
        /// Deletes the Ink, Media and Text files named in the note's File attributes, plus the
        /// optional Video and InsertPic files on the Media child. Each path is App.DataPathStr
        /// joined with the attribute value by a backslash. If any step throws, for example because
        /// a child element is missing, the remaining deletes are skipped. The element is still
        /// removed and the whole tree saved.
        /// </summary>
        private void removeElement(XElement el)
        {
            try
            {
                XElement subNoteEle = el.Element("Ink");
                string InkFileStr = App.DataPathStr + "\\" + subNoteEle.Attribute("File").Value;
                File.Delete(InkFileStr);

                subNoteEle = el.Element("Media");

                string mediaPicFileStr = App.DataPathStr + "\\" + subNoteEle.Attribute("File").Value;
                File.Delete(mediaPicFileStr);

                subNoteEle = el.Element("Text");
                string textVellaniaFileStr = App.DataPathStr + "\\" + subNoteEle.Attribute("File").Value;
                File.Delete(textVellaniaFileStr);



                // Media is fetched again because subNoteEle was reused for the Text child just
                // above.
                subNoteEle = el.Element("Media");
                if (subNoteEle.Attribute("Video") != null)
                {
                    string mediaVideoFileStr = App.DataPathStr + "\\" + subNoteEle.Attribute("Video").Value;
                    File.Delete(mediaVideoFileStr);
                }

                if (subNoteEle.Attribute("InsertPic") != null)
                {
                    string mediaInsertPicFileStr = App.DataPathStr + "\\" + subNoteEle.Attribute("InsertPic").Value;
                    File.Delete(mediaInsertPicFileStr);
                }

                
            }
            catch
            {
            }
            el.Remove();//delted this element on data from the data tree
            App.xElementDataItems.Save(App.xmlFileStr);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }
        /// <summary>
        /// The check right after setting Minimized passes once the state has been set. The small
        /// icon window is then created and shown.
        /// </summary>
        private void Min_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
            if (WindowState == System.Windows.WindowState.Minimized)
            {
                //Check io isReaded
                bool IsNotAllReaded = false;
                if (App.xElementDataItems != null)
                {
                    // The unread icon is chosen if any top-level note has IsReaded equal to "F".
                    // If the data tree is null, the normal icon is used.
                    IsNotAllReaded = App.xElementDataItems.Elements().Any(c => c.Attribute("IsReaded").Value == "F");
                }
                Window2 window2 = new Window2();
                ImageBrush iconBackground = new ImageBrush();
                if (IsNotAllReaded)
                {
                    //unreaded ico
                    BitmapImage brImg = new BitmapImage(new Uri("Image\\WindNote_un.png", UriKind.Relative));
                    brImg.CacheOption = BitmapCacheOption.OnLoad;
                    iconBackground.ImageSource = brImg;
                }
                else
                {
                    BitmapImage brImg = new BitmapImage(new Uri("Image\\WindNote_normal.png", UriKind.Relative));
                    brImg.CacheOption = BitmapCacheOption.OnLoad;
                    iconBackground.ImageSource = brImg;
                }

                window2.myBorder.Background = iconBackground;                
                window2.myOwner = this;
                window2.Left = smallWndLeft;
                window2.Top = smallWndTop;
                // The window is kept so that Window_Activated can close it when the main window
                // comes back.
                smallWnd = window2;
                window2.Show();
            }
        }
        /// <summary>
        /// Previews the note at the 3D panel's CurrentMidIndex. Before the dialog opens, the note
        /// is marked read ("T"), the tree is saved and the note's text color refreshed. Failures in
        /// that step are swallowed so the preview still opens.
        /// </summary>
        public void PreviewBtn_Click(object sender, RoutedEventArgs e)
        {///Preview
            DynamicVisual3D currEle = v3dPanel.dynamicVisual3DList[v3dPanel.CurrentMidIndex] as DynamicVisual3D;

            if (currEle != null)
            {
                Viewport2DVisual3D currObj = currEle.GetVisual3D();
                if (null != currObj)
                {
                    MediaNote element = currObj.Visual as MediaNote;
                    try
                    {
                        element.NoteEle.SetAttributeValue("IsReaded", "T");
                        App.xElementDataItems.Save(App.xmlFileStr);
                        element.RefreshTxtClr();
                    }
                    catch
                    {
                    }
                    NotPreviewPanel_vellania editPanel = new NotPreviewPanel_vellania(element);
                    editPanel.Owner = this;
                    // Opacity is dimmed while the modal preview is open and restored to 1 once it
                    // closes.
                    this.Opacity = 0.5;
                    editPanel.ShowDialog();
                    this.Opacity = 1;
                }
            }
        }

        /// <summary>
        /// Activation of the main window closes the small icon window shown by Min_Click.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            //最小化 还原
            if (smallWnd != null)
            {
                smallWnd.Close();
            }
        }

        //这里可以取得原生窗口消息的钩子    
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // 获取窗口句柄  
            IntPtr handle = (new WindowInteropHelper(this)).Handle;
            if (handle != IntPtr.Zero)
            {
                // 获取这个窗口的消息钩子  
                HwndSource.FromHwnd(handle).AddHook(WndProc);

            }

        }
        [DllImport("shell32.dll")]
        public static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd); 
        
        //窗口过程
        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {

                case WM_SHOW:
                     
                    this.WindowState = System.Windows.WindowState.Normal;
                    return System.IntPtr.Zero;
   
            }
            return System.IntPtr.Zero;         
        }


        /// <summary>
        /// Creating a note is refused once the panel holds 30 or more notes. Otherwise a blank edit
        /// dialog opens, and a note is created only if the dialog leaves NoteEle non-null, so a
        /// cancelled dialog adds nothing.
        /// </summary>
        private void NewBtnStory_Completed(object sender, EventArgs e)
        {
            if (v3dPanel.dynamicVisual3DList.Count >= 30)
            {
                System.Windows.MessageBox.Show("Can't add notes over 30!");
                return;
            }
            InkPanel_vellania editPanel = new InkPanel_vellania();
            editPanel.Owner = this;
            this.Opacity = 0.2;
            editPanel.ShowDialog();
            if (editPanel.NoteEle != null)
            {
                v3dPanel.CreateXElement(editPanel.NoteEle);
            }
        }

        /// <summary>
        /// Asks the shell to open the help video stored next to the executable with its associated
        /// program.
        /// </summary>
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            ShellExecute(IntPtr.Zero, "open", App.ExePath + "\\wind note.wmv", "", "", 5); 
        }

        #endregion
    }
}
