// Stand-in for QuartzTypeLib, the COM type library of DirectShow (quartz.dll), which is Windows
// only. It has just what syrilioVideo uses. It decodes and draws nothing: RenderFile only checks
// that the file opens, and Run "plays" the clip for 0.7 s, then queues EC_COMPLETE and sends the
// notification message to the window that SetNotifyWindow named, as the filter graph does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace QuartzTypeLib
{
    public interface IMediaControl
    {
        void Run();
        void Stop();
        void RenderFile(string strFilename);
    }

    public interface IBasicAudio
    {
        int Volume { get; set; }
    }

    public interface IVideoWindow
    {
        int WindowStyle { get; set; }
        int Visible { get; set; }
        int Owner { get; set; }
        void SetWindowPosition(int Left, int Top, int Width, int Height);
    }

    public interface IMediaEvent
    {
        void GetEvent(out int lEventCode, out int lParam1, out int lParam2, int msTimeout);
        void FreeEventParams(int lEvCode, int lParam1, int lParam2);
    }

    public interface IMediaEventEx : IMediaEvent
    {
        void SetNotifyWindow(int hwnd, int lMsg, int lInstanceData);
    }

    public interface IMediaPosition
    {
        double CurrentPosition { get; set; }
    }

    public class FilgraphManager : IMediaControl, IBasicAudio, IVideoWindow, IMediaEventEx, IMediaPosition
    {
        const int EC_COMPLETE = 1;
        const int E_ABORT = unchecked((int)0x80004004);
        // Off the program's half-second steps, so that a completion seldom meets the end of its
        // play length: under Mono an Application.Exit that runs inside the DoEvents of the
        // program's WndProc is lost, and the window would stay open.
        const int PlayMilliseconds = 700;

        readonly Queue<int> events = new Queue<int>();
        object playing;
        int notifyWindow, notifyMessage, notifyInstance;

        public int Volume { get; set; }
        public int WindowStyle { get; set; }
        public int Visible { get; set; }
        public int Owner { get; set; }
        public double CurrentPosition { get; set; }

        public void RenderFile(string strFilename)
        {
            File.OpenRead(strFilename).Dispose();
        }

        public void SetWindowPosition(int Left, int Top, int Width, int Height)
        {
        }

        public void Run()
        {
            object play = new object();
            lock (events) playing = play;
            new Thread(() =>
            {
                Thread.Sleep(PlayMilliseconds);
                Complete(play);
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            lock (events) playing = null;
        }

        void Complete(object play)
        {
            int window, message, instance;
            lock (events)
            {
                // A clip that was stopped or run again in the meantime does not complete.
                if (playing != play) return;
                playing = null;
                events.Enqueue(EC_COMPLETE);
                window = notifyWindow;
                message = notifyMessage;
                instance = notifyInstance;
            }
            if (window != 0) Notifier.Send((IntPtr)window, message, instance);
        }

        public void SetNotifyWindow(int hwnd, int lMsg, int lInstanceData)
        {
            lock (events)
            {
                notifyWindow = hwnd;
                notifyMessage = lMsg;
                notifyInstance = lInstanceData;
            }
        }

        /// <summary>Hands out the queued events; with none left it fails with E_ABORT.</summary>
        public void GetEvent(out int lEventCode, out int lParam1, out int lParam2, int msTimeout)
        {
            lock (events)
            {
                if (events.Count == 0) throw new COMException("No event is queued.", E_ABORT);
                lEventCode = events.Dequeue();
            }
            lParam1 = 0;
            lParam2 = 0;
        }

        public void FreeEventParams(int lEvCode, int lParam1, int lParam2)
        {
        }

        /// <summary>Calls the window's own WndProc with the message, on the window's thread.</summary>
        class Notifier : Control
        {
            public static void Send(IntPtr window, int message, int instance)
            {
                Control control = Control.FromHandle(window);
                if (control == null) return;
                control.BeginInvoke((MethodInvoker)delegate
                {
                    Message m = Message.Create(window, message, IntPtr.Zero, (IntPtr)instance);
                    ReflectMessage(window, ref m);
                });
            }
        }
    }
}
