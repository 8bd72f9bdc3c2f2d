/*
 * Hosts the browser control in a form and replaces its right-click menu with IECustomContext.
 * After a navigation completes, the form uses IEHwd to find the inner server window, hands over
 * the menu and the form, and subclasses that window so right-button presses show the custom menu.
 * On closing, the form finds the server window again and restores its original window procedure.
 */
namespace WebBrowserSubClassing
{
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;

    // Form that hosts the external instance of the host OCX
    public class frmWebBrowser : System.Windows.Forms.Form
    {
        AxSHDocVw.AxWebBrowser wbBrowser;
        System.Windows.Forms.ContextMenu IECustomContext;
        MenuItem menuItem2;
        MenuItem menuItem3;
        MenuItem menuItem7;
        MenuItem menuItem8;
        MenuItem menuItem1;
        private System.ComponentModel.Container components = null;
        // Create instance of the IEHwd object
        private IEHwd ieHwd = new IEHwd();

        public frmWebBrowser()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        // Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Docks the browser over the whole client area, builds the five-entry menu with two
        /// separators, and wires the NavigateComplete2, Load and Closing handlers.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmWebBrowser));
            this.wbBrowser = new AxSHDocVw.AxWebBrowser();
            this.IECustomContext = new System.Windows.Forms.ContextMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem8 = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.wbBrowser)).BeginInit();
            this.SuspendLayout();
            // 
            // wbBrowser
            // 
            this.wbBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wbBrowser.Enabled = true;
            this.wbBrowser.Location = new System.Drawing.Point(0, 0);
            this.wbBrowser.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("wbBrowser.OcxState")));
            this.wbBrowser.Size = new System.Drawing.Size(632, 446);
            this.wbBrowser.TabIndex = 0;
            this.wbBrowser.NavigateComplete2 += new AxSHDocVw.DWebBrowserEvents2_NavigateComplete2EventHandler(this.wbBrowser_NavigateComplete2);
            // 
            // IECustomContext
            // 
            this.IECustomContext.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                            this.menuItem1,
                                                                                            this.menuItem2,
                                                                                            this.menuItem3,
                                                                                            this.menuItem8,
                                                                                            this.menuItem7});
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 0;
            this.menuItem1.Text = "&Print";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 1;
            this.menuItem2.Text = "-";
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 2;
            this.menuItem3.Text = "&Subscribe...";
            this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
            // 
            // menuItem8
            // 
            this.menuItem8.Index = 3;
            this.menuItem8.Text = "-";
            // 
            // menuItem7
            // 
            this.menuItem7.Index = 4;
            this.menuItem7.Text = "&Help";
            this.menuItem7.Click += new System.EventHandler(this.menuItem7_Click);
            // 
            // frmWebBrowser
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(632, 446);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                           this.wbBrowser});
            this.Name = "frmWebBrowser";
            this.Text = "Custom Context Menu";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmWebBrowser_Closing);
            this.Load += new System.EventHandler(this.frmWebBrowser_Load);
            ((System.ComponentModel.ISupportInitialize)(this.wbBrowser)).EndInit();
            this.ResumeLayout(false);

        }

        // The main entry point for the application.
        [STAThread]
        static void Main() 
        {
            // The single-threaded apartment is needed to host the ActiveX browser control; Run
            // blocks until this form closes.
            Application.Run(new frmWebBrowser());
        }

        // Open the start page when the form loads
        private void frmWebBrowser_Load(object sender, System.EventArgs e)
        {
            // Missing.Value fills the optional by-reference COM arguments of Navigate.
            object missing = System.Reflection.Missing.Value;
            wbBrowser.Navigate("http://www.codeproject.com", ref missing, ref missing, ref missing, ref missing);
        }

        // When the form closes the hWnd gets unsubclassed
        private void frmWebBrowser_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The server window is looked up again rather than stored; StopSubclass writes back
            // the window procedure saved in oldWndProc.
            ieHwd.StopSubclass(ieHwd.IEFromhWnd(wbBrowser.Handle));
        }

        // Navigatecomplete is a safe place to get the hWnd of the 
        //  Internet Explorer_Server
        private void wbBrowser_NavigateComplete2(object sender, AxSHDocVw.DWebBrowserEvents2_NavigateComplete2Event e)
        {
            // Ensure the server is not already subclassed
            if(ieHwd.oldWndProc.ToInt32() == 0)
            {
                // StartSubclass leaves oldWndProc nonzero, so later NavigateComplete2 events skip
                // this block.
                IntPtr localhWnd = IntPtr.Zero;
                // Get the hWnd of the server
                localhWnd = ieHwd.IEFromhWnd(wbBrowser.Handle);
                // Both must be set before StartSubclass, because the new window procedure uses
                // them on the first right-button press.
                ieHwd.IEContextMenu = IECustomContext;
                ieHwd.CurrForm = this;
                // Start the subclassing routine
                ieHwd.StartSubclass(localhWnd);
            } 

        }

        // Demo events for the context menu
        private void menuItem1_Click(object sender, System.EventArgs e)
        {
            MessageBox.Show("Print Some Stuff");
        }

        private void menuItem3_Click(object sender, System.EventArgs e)
        {
            MessageBox.Show("Do some subscribing to something");
        }

        private void menuItem7_Click(object sender, System.EventArgs e)
        {
            MessageBox.Show("Hey!  See the webpage for help :)");
        }

    }
}
