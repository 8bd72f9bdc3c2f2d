/*
 * Drives the browser form through its private fields by reflection and checks its custom context
 * menu. Start shows the form and pumps events until the browser reports navigation. It then hooks
 * the menu's Popup event and the page window's MouseDown event, so each test can record where a
 * sent mouse message ended up. Send queues a click that closes any open menu, and a timer closes
 * each message box, so no modal loop stalls a test.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

namespace WebBrowserSubClassing.Tests
{
    public class frmWebBrowserTests
    {
        private const Int32 WM_LBUTTONDOWN = 0x201;
        private const Int32 WM_RBUTTONDOWN = 0x204;
        private const Int32 WM_RBUTTONDBLCLK = 0x206;
        private const Int32 MK_LBUTTON = 0x1;
        private const Int32 MK_RBUTTON = 0x2;

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a fresh form and cleared
        /// recorded state.
        /// </summary>
        private frmWebBrowser form = new frmWebBrowser();
        private bool navigated;
        private Control menuSource;
        private MouseButtons pageMouseDown = MouseButtons.None;
        private string message;

        [DllImport("user32", EntryPoint = "SendMessage")]
        static extern Int32 SendMessage(IntPtr hWnd, Int32 Msg, Int32 wParam, Int32 lParam);

        /// <summary>
        /// Reads a private instance field of the form by name; a misspelt name makes GetField
        /// return null and this call throw.
        /// </summary>
        private object Field(string name)
        {
            return typeof(frmWebBrowser).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        // Shows the form and pumps its events until navigation completes; returns the page window
        private IntPtr Start()
        {
            AxSHDocVw.AxWebBrowser browser = (AxSHDocVw.AxWebBrowser)Field("wbBrowser");
            // Attached before Show, since the completion event is raised through the message queue
            // only once events are pumped.
            browser.NavigateComplete2 += new AxSHDocVw.DWebBrowserEvents2_NavigateComplete2EventHandler(OnNavigateComplete2);
            form.Show();
            // The loop gives up after 10 seconds, so a navigation that never completes shows up as
            // failed asserts rather than a hang.
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!navigated && DateTime.Now < end)
            {
                Application.DoEvents();
            }
            // The first test expects this to be a nonzero handle whose control text is the start
            // address.
            IntPtr page = new IEHwd().IEFromhWnd(form.Handle);
            ((ContextMenu)Field("IECustomContext")).Popup += new EventHandler(OnPopup);
            Control.FromHandle(page).MouseDown += new MouseEventHandler(OnPageMouseDown);
            return page;
        }

        private void OnNavigateComplete2(object sender, AxSHDocVw.DWebBrowserEvents2_NavigateComplete2Event e)
        {
            navigated = true;
        }

        private void OnPopup(object sender, EventArgs e)
        {
            menuSource = ((ContextMenu)sender).SourceControl;
        }

        private void OnPageMouseDown(object sender, MouseEventArgs e)
        {
            pageMouseDown = e.Button;
        }

        // Sends a message to the page window, with a queued click outside the menu that closes it if it opens
        private void Send(IntPtr page, Int32 msg, Int32 keys)
        {
            // Queued before sending because, if the menu opens, SendMessage may not return until
            // the menu closes; the DoEvents afterwards runs the queued click if nothing else did.
            form.BeginInvoke(new MethodInvoker(CloseMenu));
            SendMessage(page, msg, keys, 0);
            Application.DoEvents();
        }

        private void CloseMenu()
        {
            Message m = Message.Create(form.Handle, WM_LBUTTONDOWN, IntPtr.Zero, IntPtr.Zero);
            // Control.WndProc is protected, so it is called by reflection; the click at client
            // point 0,0 lands on the form, outside the menu.
            typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { m });
        }

        private void CloseMessageBox(object sender, EventArgs e)
        {
            // Runs on each timer tick: the first open form with a private msgbox_text field is
            // taken as the message box, and its text is recorded before it is closed.
            foreach (Form open in Application.OpenForms)
            {
                FieldInfo text = open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null)
                {
                    message = (string)text.GetValue(open);
                    open.Close();
                    return;
                }
            }
        }

        private void CancelClose(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
        }

        [Fact]
        public void StartShowsTheStartPageInTheBrowser()
        {
            IntPtr page = Start();
            Assert.Equal("Custom Context Menu", form.Text);
            Assert.Equal(form.ClientSize, ((Control)Field("wbBrowser")).Size);
            Assert.NotEqual(IntPtr.Zero, page);
            Assert.Equal("http://www.codeproject.com", Control.FromHandle(page).Text);
            form.Close();
        }

        [Fact]
        public void RightButtonDownOpensTheMenuAndOtherMessagesReachThePage()
        {
            IntPtr page = Start();
            // A double-click neither opens the menu nor reaches the page, a right press opens the
            // menu with the form as source and never reaches the page, and a left press reaches
            // MouseDown.
            Send(page, WM_RBUTTONDBLCLK, MK_RBUTTON);
            Assert.Null(menuSource);
            Assert.Equal(MouseButtons.None, pageMouseDown);
            Send(page, WM_RBUTTONDOWN, MK_RBUTTON);
            Assert.Same(form, menuSource);
            Assert.Equal(MouseButtons.None, pageMouseDown);
            Send(page, WM_LBUTTONDOWN, MK_LBUTTON);
            Assert.Equal(MouseButtons.Left, pageMouseDown);
            form.Close();
        }

        [Fact]
        public void ClosingGivesThePageItsOwnProcedureBack()
        {
            IntPtr page = Start();
            // Cancelling keeps the form open, so the later right press shows that closing already
            // restored the page's handling: no menu, and MouseDown sees Right.
            form.Closing += new CancelEventHandler(CancelClose);
            form.Close();
            Send(page, WM_RBUTTONDOWN, MK_RBUTTON);
            Assert.Null(menuSource);
            Assert.Equal(MouseButtons.Right, pageMouseDown);
            form.Closing -= new CancelEventHandler(CancelClose);
            form.Close();
        }

        [Fact]
        public void EachCommandShowsItsMessage()
        {
            // The timer fires inside each message box's modal loop, every 100 ms.
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += new EventHandler(CloseMessageBox);
            timer.Start();
            string[,] commands = { { "menuItem1", "Print Some Stuff" }, { "menuItem3", "Do some subscribing to something" }, { "menuItem7", "Hey!  See the webpage for help :)" } };
            for (int i = 0; i < commands.GetLength(0); i++)
            {
                // Reset so that a command showing no box leaves null and fails the assert.
                message = null;
                ((MenuItem)Field(commands[i, 0])).PerformClick();
                Assert.Equal(commands[i, 1], message);
            }
            timer.Dispose();
        }
    }
}
