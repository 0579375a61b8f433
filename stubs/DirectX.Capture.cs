// Stand-in for DirectX.Capture, the camera library that no registry serves. It offers one stand-in video
// device and no audio device. The device sees nothing: each frame is a plain gray picture of FrameSize,
// grabbed stills go to FrameEvent2, and a recording is written to Filename as an MJPEG AVI whose length
// is the time between Start and Stop.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace DirectX.Capture
{
    public class Filter
    {
        public string Name;
        public string MonikerString;

        public Filter(string name, string monikerString)
        {
            Name = name;
            MonikerString = monikerString;
        }
    }

    public class FilterCollection
    {
        private readonly List<Filter> filters = new List<Filter>();

        public FilterCollection(params Filter[] devices)
        {
            filters.AddRange(devices);
        }

        public int Count
        {
            get { return filters.Count; }
        }

        public Filter this[int index]
        {
            get { return filters[index]; }
        }
    }

    public class Filters
    {
        public FilterCollection VideoInputDevices = new FilterCollection(new Filter("Stand-in Camera", "@device:sw:stand-in camera"));
        public FilterCollection AudioInputDevices = new FilterCollection();
    }

    public class Capture : IDisposable
    {
        public enum RecFileModeType
        {
            Avi
        }

        public delegate void HeFrame(Bitmap e);

        public event HeFrame FrameEvent2;

        public string Filename;
        public Size FrameSize = new Size(320, 240);
        public RecFileModeType RecFileMode = RecFileModeType.Avi;
        public bool AllowSampleGrabber;

        private const int FrameRate = 15;
        private static readonly Color FrameColor = Color.Gray;
        private readonly Stopwatch recordClock = new Stopwatch();
        private FileStream recordFile;
        private Control previewWindow;

        /// <summary>
        /// The devices and the third argument are ignored, whereas the real library builds its
        /// capture graph around the chosen video and audio devices.
        /// </summary>
        public Capture(Filter videoDevice, Filter audioDevice, bool reserved)
        {
        }

        public Control PreviewWindow
        {
            get { return previewWindow; }
            // Only the background colour of the control is set; the real library renders live
            // camera video into the preview window.
            set
            {
                previewWindow = value;
                previewWindow.BackColor = FrameColor;
            }
        }

        public void GrapImg()
        {
            if (AllowSampleGrabber && FrameEvent2 != null)
            {
                FrameEvent2(NewFrame());
            }
        }

        public void Start()
        {
            Stop();
            // The file is created empty here and filled only at Stop, with one gray frame
            // repeated, whereas a real capture writes frames to the file as they arrive.
            recordFile = new FileStream(Filename, FileMode.Create, FileAccess.Write);
            recordClock.Restart();
        }

        public void Stop()
        {
            if (recordFile == null)
            {
                return;
            }
            byte[] frame;
            using (MemoryStream ms = new MemoryStream())
            using (Bitmap bmp = NewFrame())
            {
                bmp.Save(ms, ImageFormat.Jpeg);
                frame = ms.ToArray();
            }
            WriteAvi(new BinaryWriter(recordFile), frame, Math.Max(1, (int)(recordClock.Elapsed.TotalSeconds * FrameRate)));
            recordFile.Close();
            recordFile = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private Bitmap NewFrame()
        {
            Bitmap bmp = new Bitmap(FrameSize.Width, FrameSize.Height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(FrameColor);
            }
            return bmp;
        }

        /// <summary>
        /// RIFF AVI: the main and stream headers, the frames as "00dc" chunks in "movi", and the index.
        /// </summary>
        private void WriteAvi(BinaryWriter w, byte[] frame, int frames)
        {
            int padded = frame.Length + (frame.Length & 1);
            int hdrlSize = 4 + (8 + 56) + (8 + 4 + (8 + 56) + (8 + 40));
            int moviSize = 4 + frames * (8 + padded);
            int idxSize = frames * 16;

            WriteFourCC(w, "RIFF");
            w.Write(4 + (8 + hdrlSize) + (8 + moviSize) + (8 + idxSize));
            WriteFourCC(w, "AVI ");

            WriteFourCC(w, "LIST");
            w.Write(hdrlSize);
            WriteFourCC(w, "hdrl");
            WriteFourCC(w, "avih");
            w.Write(56);
            w.Write(1000000 / FrameRate);
            w.Write(padded * FrameRate);
            w.Write(0);
            w.Write(0x10);
            w.Write(frames);
            w.Write(0);
            w.Write(1);
            w.Write(padded);
            w.Write(FrameSize.Width);
            w.Write(FrameSize.Height);
            w.Write(new byte[16]);

            WriteFourCC(w, "LIST");
            w.Write(4 + (8 + 56) + (8 + 40));
            WriteFourCC(w, "strl");
            WriteFourCC(w, "strh");
            w.Write(56);
            WriteFourCC(w, "vids");
            WriteFourCC(w, "MJPG");
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(1);
            w.Write(FrameRate);
            w.Write(0);
            w.Write(frames);
            w.Write(padded);
            w.Write(-1);
            w.Write(0);
            w.Write((short)0);
            w.Write((short)0);
            w.Write((short)FrameSize.Width);
            w.Write((short)FrameSize.Height);
            WriteFourCC(w, "strf");
            w.Write(40);
            w.Write(40);
            w.Write(FrameSize.Width);
            w.Write(FrameSize.Height);
            w.Write((short)1);
            w.Write((short)24);
            WriteFourCC(w, "MJPG");
            w.Write(FrameSize.Width * FrameSize.Height * 3);
            w.Write(new byte[16]);

            WriteFourCC(w, "LIST");
            w.Write(moviSize);
            WriteFourCC(w, "movi");
            for (int i = 0; i < frames; i++)
            {
                WriteFourCC(w, "00dc");
                w.Write(frame.Length);
                w.Write(frame);
                w.Write(new byte[padded - frame.Length]);
            }

            WriteFourCC(w, "idx1");
            w.Write(idxSize);
            for (int i = 0; i < frames; i++)
            {
                WriteFourCC(w, "00dc");
                w.Write(0x10);
                w.Write(4 + i * (8 + padded));
                w.Write(frame.Length);
            }
            w.Flush();
        }

        private static void WriteFourCC(BinaryWriter w, string fourCC)
        {
            w.Write(Encoding.ASCII.GetBytes(fourCC));
        }
    }
}
