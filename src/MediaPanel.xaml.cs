/*
 * Plays one media file in a DirectShow filter graph and draws its video inside the WinForms
 * panel1. Setting MediaSource only marks the clip as unloaded, and the next PlayBtn_Click builds
 * the graph through MediaLoard. The pause and stop handlers then drive that graph, and CleanUp
 * tears it down again. All of them share the interface fields, which MediaLoard obtains from one
 * FilgraphManager object. The graph posts WM_GRAPHNOTIFY to Hwnd, and CheckStatus reads the queued
 * events and rewinds the clip when it completes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace BRINEVO
{
    public partial class MediaPanel : System.Windows.Controls.UserControl
    {
        private const int WS_CHILD = 0x40000000;
        private const int WS_CLIPCHILDREN = 0x02000000; 
        private const int WM_GRAPHNOTIFY = 0x400 + 2;
        private const int EC_COMPLETE = 1;

        private QuartzTypeLib.FilgraphManager m_objFilterGraph;
        private QuartzTypeLib.IBasicAudio m_objBasicAudio;
        private QuartzTypeLib.IVideoWindow m_objVideoWindow;
        private QuartzTypeLib.IMediaEvent m_objMediaEvent;
        private QuartzTypeLib.IMediaEventEx m_objMediaEventEx;
        private QuartzTypeLib.IMediaPosition m_objMediaPosition;
        private QuartzTypeLib.IMediaControl m_objMediaControl;

        /// <summary>
        /// Starts as None and is set by the play, pause and stop handlers, CleanUp and CheckStatus.
        /// It only records the last command and is never read back from the graph.
        /// </summary>
        public MediaStatus m_CurrentStatus = MediaStatus.None;
       /// <summary>
       /// Tells PlayBtn_Click whether MediaLoard must run first. It is set only after a graph was
       /// fully built and is cleared by the MediaSource setter and CleanUp.
       /// </summary>
       private bool isSourceLoarded = false;
        private string mediaSource;

        /// <summary>
        /// The window that receives the graph's event notices (WM_GRAPHNOTIFY).
        /// </summary>
        public IntPtr Hwnd;

        public string MediaSource
        {
            get { return mediaSource; }
            set
            {
                mediaSource = value;
                // A new path only takes effect on the next PlayBtn_Click, which then rebuilds the
                // graph.
                this.isSourceLoarded = false;

            }
        }

        #region ================构造函数==============
        public MediaPanel()
        {
            InitializeComponent();
        }
        #endregion
        #region =================加载媒体==================
        public void MediaLoard()
        {

            // The previous graph must be stopped and its video window detached before it is
            // replaced, or dropped when there is no source.
            this.CleanUp();
            // With a null source the fields stay null after CleanUp, so every button handler does
            // nothing.
            if (this.mediaSource != null)
            {
                this.m_objFilterGraph = new QuartzTypeLib.FilgraphManagerClass();
                try
                {
                    this.m_objFilterGraph.RenderFile(this.mediaSource);
                }
                catch (Exception)
                {
                    // The graph object stays assigned but no control interface is set, so Play
                    // does nothing and retries the load on its next click.
                    return;
                }

                // Get references to interfaces
                this.m_objBasicAudio = this.m_objFilterGraph as QuartzTypeLib.IBasicAudio;

                try
                {
                    this.m_objVideoWindow = (QuartzTypeLib.IVideoWindow)m_objFilterGraph;

                    // The handle is converted to int because the interop Owner property takes one,
                    // and it makes panel1 the parent of the video window.
                    this.m_objVideoWindow.Owner = this.panel1.Handle.ToInt32();
                    this.m_objVideoWindow.WindowStyle = WS_CHILD | WS_CLIPCHILDREN;// only show the video

                    // Coordinates come from panel1's client area, so the video fills the panel.
                    // panel1_SizeChanged repeats this after resizes.
                    this.m_objVideoWindow.SetWindowPosition(panel1.ClientRectangle.Left, panel1.ClientRectangle.Top,
                                                        panel1.ClientRectangle.Width,
                                                        panel1.ClientRectangle.Height);

                }
                catch (Exception)
                {
                    // Leaving this null makes CleanUp and panel1_SizeChanged skip the video
                    // window, while sound can still play.
                    this.m_objVideoWindow = null;
                }

                m_objMediaEvent = (QuartzTypeLib.IMediaEvent)this.m_objFilterGraph;
                m_objMediaEventEx = (QuartzTypeLib.IMediaEventEx)this.m_objFilterGraph;
                m_objMediaPosition = (QuartzTypeLib.IMediaPosition)this.m_objFilterGraph;
                m_objMediaControl = (QuartzTypeLib.IMediaControl)this.m_objFilterGraph;
                // Hwnd must be set before loading, or the notices go to whatever handle it holds
                // at that time.
                m_objMediaEventEx.SetNotifyWindow(this.Hwnd.ToInt32(), WM_GRAPHNOTIFY, 0);
                this.isSourceLoarded = true;


            }
        }
        #endregion
        #region ==========播放按钮========================

        public void PlayBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!this.isSourceLoarded)
            {
                this.MediaLoard();
            }
            if (m_objMediaControl != null)
            {
                this.showPanel.Visibility = Visibility.Visible;
                m_objMediaControl.Run();
                m_CurrentStatus = MediaStatus.Running;
            }
        }
        #endregion

        #region ================ 暂停按钮 =========================

        public void PauseBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (m_objMediaControl != null)
            {
                m_objMediaControl.Pause();
                m_CurrentStatus = MediaStatus.Paused;
                // If the pause lands exactly at the end, the clip is rewound so the next Run
                // starts from the beginning.
                if (this.m_objMediaPosition.CurrentPosition == m_objMediaPosition.Duration)
                    this.m_objMediaPosition.CurrentPosition = 0;
            }

        }
        #endregion
        #region ====== 停止按钮 =============
        public void StopBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (m_objMediaControl != null)
            {
                this.m_objMediaControl.Stop();
                // Stop does not rewind by itself, so the position is reset here.
                this.m_objMediaPosition.CurrentPosition = 0;
                m_CurrentStatus = MediaStatus.Stopped;
            }
        }
        #endregion
        #region ============ 卸载时
        private void Window_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            CleanUp();
        }
        #endregion
        #region =================关闭媒体
        /// <summary>
        /// Also runs before each load and on unload. It is harmless when nothing is loaded, apart
        /// from setting the status to Stopped.
        /// </summary>
        public void CleanUp()
        {
            if (this.m_objMediaControl != null)
            {
                this.m_objMediaControl.Stop();
            }
            this.m_CurrentStatus = MediaStatus.Stopped;

            if (this.m_objMediaEventEx != null)
            {
                // Playback is stopped first, then notices to Hwnd are switched off before the
                // references are dropped.
                this.m_objMediaEventEx.SetNotifyWindow(0, 0, 0);

            }
            if (this.m_objVideoWindow != null)
            {
                this.m_objVideoWindow.Visible = 0;
                // Hiding the window and clearing its owner detaches the video from panel1 before
                // the graph is let go.
                this.m_objVideoWindow.Owner = 0;
            }

            if (this.m_objMediaControl != null) this.m_objMediaControl = null;
            if (this.m_objMediaPosition != null) this.m_objMediaPosition = null;
            if (this.m_objMediaEventEx != null) this.m_objMediaEventEx = null;
            if (this.m_objMediaEvent != null) this.m_objMediaEvent = null;
            if (this.m_objVideoWindow != null) this.m_objVideoWindow = null;
            if (this.m_objBasicAudio != null) this.m_objBasicAudio = null;
            if (this.m_objFilterGraph != null) this.m_objFilterGraph = null;
            // Forces the next PlayBtn_Click to rebuild the graph from MediaSource.
            this.isSourceLoarded = false;

        }
       #endregion
        #region =================事件通知
        /// <summary>
        /// Reads the graph's pending events. At the end of the clip playback stops and rewinds.
        /// </summary>
        public void CheckStatus()
        {
            int lEventCode, lParam1, lParam2;
            // Reads every queued event in one call. GetEvent with a zero timeout throws when the
            // queue is empty, and the catch then ends the loop.
            while (this.m_objMediaEvent != null)
            {
                try
                {
                    this.m_objMediaEvent.GetEvent(out lEventCode, out lParam1, out lParam2, 0);
                    // Only the local event code is used after the parameters are freed.
                    this.m_objMediaEvent.FreeEventParams(lEventCode, lParam1, lParam2);
                }
                catch (Exception)
                {
                    break;
                }
                if (lEventCode == EC_COMPLETE)
                {
                    // At end of stream the graph is stopped and rewound, as StopBtn_Click does.
                    this.m_objMediaControl.Stop();
                    this.m_objMediaPosition.CurrentPosition = 0;
                    this.m_CurrentStatus = MediaStatus.Stopped;
                }
            }
        }
        #endregion

         public enum MediaStatus
         {
             None,
             Stopped,
             Paused,
             Running

         }

        private void panel1_SizeChanged(object sender, EventArgs e)
        {
            // The video window is resized only when one exists, for example not for a clip without
            // video.
            if (this.m_objVideoWindow!=null)
            this.m_objVideoWindow.SetWindowPosition(panel1.ClientRectangle.Left, panel1.ClientRectangle.Top, panel1.ClientRectangle.Width, panel1.ClientRectangle.Height);
        }
    }
}
