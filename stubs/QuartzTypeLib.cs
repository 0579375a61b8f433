// Stand-in for DirectShow's filter graph (QuartzTypeLib), the video renderer that no registry serves.
// It decodes and draws nothing: it keeps the clip's file, runs a clock over the clip's length (read from an
// AVI header; other files count as zero length) and posts the graph's notice to the notify window when the
// clip has ended, as the real graph does.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace QuartzTypeLib
{
    public interface IBasicAudio
    {
    }

    public interface IVideoWindow
    {
        int Owner { get; set; }
        int WindowStyle { get; set; }
        int Visible { get; set; }
        void SetWindowPosition(int Left, int Top, int Width, int Height);
    }

    public interface IMediaEvent
    {
        void GetEvent(out int lEventCode, out int lParam1, out int lParam2, int msTimeout);
        void FreeEventParams(int lEventCode, int lParam1, int lParam2);
    }

    public interface IMediaEventEx : IMediaEvent
    {
        void SetNotifyWindow(int hwnd, int lMsg, int lInstanceData);
    }

    public interface IMediaPosition
    {
        double Duration { get; }
        double CurrentPosition { get; set; }
    }

    public interface IMediaControl
    {
        void Run();
        void Pause();
        void Stop();
    }

    public interface FilgraphManager
    {
        void RenderFile(string strFilename);
    }

    public class FilgraphManagerClass : FilgraphManager, IBasicAudio, IVideoWindow, IMediaEventEx, IMediaPosition, IMediaControl
    {
        private const int EC_COMPLETE = 1;
        private const int E_ABORT = unchecked((int)0x80004004);

        private readonly Queue<int> events = new Queue<int>();
        private readonly Stopwatch clock = new Stopwatch();
        private Timer endTimer;
        private double duration;
        private double startPosition;
        private int notifyHwnd, notifyMsg, notifyInstance;

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// These are only stored. In DirectShow, setting Owner, WindowStyle or Visible reparents,
        /// restyles or shows the video window.
        /// </summary>
        public int Owner { get; set; }
        public int WindowStyle { get; set; }
        public int Visible { get; set; }

        /// <summary>
        /// Ignored: the DirectShow video window would move to this rectangle, but no window exists
        /// here.
        /// </summary>
        public void SetWindowPosition(int Left, int Top, int Width, int Height)
        {
        }

        public void RenderFile(string strFilename)
        {
            byte[] head = new byte[52];
            using (FileStream fs = new FileStream(strFilename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                fs.Read(head, 0, head.Length);
            }
            // RIFF "AVI " with the main header first: microseconds per frame at 32, total frames at 48.
            if (Encoding.ASCII.GetString(head, 0, 4) == "RIFF" && Encoding.ASCII.GetString(head, 8, 4) == "AVI "
                && Encoding.ASCII.GetString(head, 24, 4) == "avih")
            {
                duration = BitConverter.ToInt32(head, 32) / 1000000.0 * BitConverter.ToInt32(head, 48);
            }
        }

        public double Duration
        {
            get { return duration; }
        }

        public double CurrentPosition
        {
            get { return Math.Min(duration, startPosition + clock.Elapsed.TotalSeconds); }
            set
            {
                startPosition = value;
                if (clock.IsRunning)
                {
                    StartClock();
                }
                else
                {
                    clock.Reset();
                }
            }
        }

        public void Run()
        {
            startPosition = CurrentPosition;
            StartClock();
        }

        public void Pause()
        {
            startPosition = CurrentPosition;
            clock.Reset();
            SetEndTimer(null);
        }

        public void Stop()
        {
            Pause();
        }

        public void SetNotifyWindow(int hwnd, int lMsg, int lInstanceData)
        {
            notifyHwnd = hwnd;
            notifyMsg = lMsg;
            notifyInstance = lInstanceData;
        }

        /// <summary>
        /// msTimeout is ignored. With nothing queued, this throws E_ABORT at once, whereas
        /// DirectShow waits up to the timeout and returns E_ABORT only when it runs out.
        /// </summary>
        public void GetEvent(out int lEventCode, out int lParam1, out int lParam2, int msTimeout)
        {
            lock (events)
            {
                if (events.Count == 0)
                {
                    throw new COMException("No event is pending.", E_ABORT);
                }
                lEventCode = events.Dequeue();
            }
            lParam1 = 0;
            lParam2 = 0;
        }

        public void FreeEventParams(int lEventCode, int lParam1, int lParam2)
        {
        }

        private void StartClock()
        {
            clock.Restart();
            SetEndTimer(new Timer(ClipEnded, null, TimeSpan.FromSeconds(Math.Max(0, duration - startPosition)), Timeout.InfiniteTimeSpan));
        }

        private void SetEndTimer(Timer timer)
        {
            Timer old = Interlocked.Exchange(ref endTimer, timer);
            if (old != null)
            {
                old.Dispose();
            }
        }

        private void ClipEnded(object state)
        {
            if (!clock.IsRunning)
            {
                return;
            }
            lock (events)
            {
                events.Enqueue(EC_COMPLETE);
            }
            if (notifyHwnd != 0)
            {
                PostMessage(new IntPtr(notifyHwnd), notifyMsg, IntPtr.Zero, new IntPtr(notifyInstance));
            }
        }
    }
}
