// Stand-in for the wrapper that aximp generates for Internet Explorer's
// WebBrowser ActiveX control (shdocvw.dll), which can't run here. Navigate
// shows the address in the page window and raises NavigateComplete2; no page
// is fetched or drawn.
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace AxSHDocVw
{
    public delegate void DWebBrowserEvents2_NavigateComplete2EventHandler(object sender, DWebBrowserEvents2_NavigateComplete2Event e);

    /// <summary>
    /// In this stub the event args carry no data. The real ones hold pDisp and uRL.
    /// </summary>
    public class DWebBrowserEvents2_NavigateComplete2Event
    {
    }

    public class AxWebBrowser : Control, ISupportInitialize
    {
        private AxHost.State ocxState;
        private ServerWindow page = new ServerWindow();

        public event DWebBrowserEvents2_NavigateComplete2EventHandler NavigateComplete2;

        public AxWebBrowser()
        {
            page.Dock = DockStyle.Fill;
            Controls.Add(page);
        }

        public AxHost.State OcxState
        {
            get { return ocxState; }
            set { ocxState = value; }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
        {
            page.Text = URL;
            // Raised once the message loop runs, as the real control does after it navigates
            BeginInvoke(new MethodInvoker(OnNavigateComplete2));
        }

        private void OnNavigateComplete2()
        {
            if (NavigateComplete2 != null)
            {
                NavigateComplete2(this, new DWebBrowserEvents2_NavigateComplete2Event());
            }
        }
    }

    // The page window, which IE creates with the class "Internet Explorer_Server"
    internal class ServerWindow : Label
    {
        private const Int32 GWL_WNDPROC = (-4);
        private const Int32 WM_MOUSEFIRST = 0x200;
        private const Int32 WM_MOUSELAST = 0x20E;

        private delegate Int32 Win32WndProc(IntPtr hWnd, Int32 Msg, Int32 wParam, Int32 lParam);
        // Kept so that the collector leaves it alone while user32 holds it
        private Win32WndProc ownWndProc;

        [StructLayout(LayoutKind.Sequential)]
        private struct XClassHint
        {
            public string res_name;
            public string res_class;
        }

        [DllImport("libX11")]
        static extern IntPtr XOpenDisplay(IntPtr display_name);
        [DllImport("libX11")]
        static extern Int32 XSetClassHint(IntPtr display, IntPtr w, ref XClassHint class_hints);
        [DllImport("libX11")]
        static extern Int32 XCloseDisplay(IntPtr display);
        [DllImport("user32", EntryPoint = "SetWindowLong")]
        static extern IntPtr SetWindowLong(IntPtr hWnd, Int32 nIndex, Win32WndProc newProc);
        [DllImport("user32", EntryPoint = "SendMessage")]
        static extern Int32 SendMessage(IntPtr hWnd, Int32 Msg, Int32 wParam, Int32 lParam);

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            XClassHint hint = new XClassHint();
            hint.res_name = "Internet Explorer_Server";
            hint.res_class = "Internet Explorer_Server";
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            XSetClassHint(display, Handle, ref hint);
            XCloseDisplay(display);
            ownWndProc = new Win32WndProc(OwnWndProc);
            SetWindowLong(Handle, GWL_WNDPROC, ownWndProc);
        }

        // The window's own procedure: the control's own handling
        private Int32 OwnWndProc(IntPtr hWnd, Int32 Msg, Int32 wParam, Int32 lParam)
        {
            Message m = Message.Create(hWnd, Msg, (IntPtr)wParam, (IntPtr)lParam);
            base.WndProc(ref m);
            return m.Result.ToInt32();
        }

        // Mouse messages go to the procedure set for the window, as on Windows
        protected override void WndProc(ref Message m)
        {
            if (m.Msg >= WM_MOUSEFIRST && m.Msg <= WM_MOUSELAST)
            {
                m.Result = (IntPtr)SendMessage(Handle, m.Msg, m.WParam.ToInt32(), m.LParam.ToInt32());
            }
            else
            {
                base.WndProc(ref m);
            }
        }
    }
}
