using System;
using System.Drawing;
using System.Text;
using System.Runtime.InteropServices;

namespace WebBrowserSubClassing
{

	public class IEHwd
	{
		public IntPtr oldWndProc = IntPtr.Zero;
        
        // Name of our delegates
        private delegate Int32 Win32WndProc(IntPtr hWnd, Int32 Msg, Int32 wParam, Int32 lParam);
        private delegate Int32 EnumChildProc(IntPtr hWnd, IntPtr lParam);
        // Delegate reference
        private Win32WndProc newWndProc = null;

        /// <summary>
        /// Index that makes SetWindowLong replace the window procedure.
        /// </summary>
        private const Int32 GWL_WNDPROC = (-4);
        private const Int32 WM_LBUTTONDOWN = 0x201;
        private const Int32 WM_RBUTTONDOWN = 0x204;
        private const Int32 WM_RBUTTONDBLCLK = 0x206;

        // Class Level variables for form and context menu references
        private System.Windows.Forms.ContextMenu ieContextMenu;
        private System.Windows.Forms.Form currForm;

        // Referenced API functions for this class
		[DllImport("user32", EntryPoint="GetClassName")]
		public static extern Int32 GetClassName (Int32 hwnd, StringBuilder lpClassName, Int32 nMaxCount);
		[DllImport("user32", EntryPoint="EnumChildWindows")]
		public static extern int EnumChildWindows (Int32 hwndParent, Delegate lpEnumFunc, Int32 lParam);
		[DllImport("user32", EntryPoint="SetWindowLong")]
		static extern IntPtr SetWindowLong (IntPtr hWnd, Int32 nIndex, Win32WndProc newProc);
		[DllImport("user32", EntryPoint="CallWindowProc")]
		static extern Int32 CallWindowProc (IntPtr lpPrevWndFunc, IntPtr hWnd, Int32 Msg, Int32 wParam, Int32 lParam);
		[DllImport("user32", EntryPoint="SetWindowLong")]
		static extern IntPtr SetWindowLong (IntPtr hWnd, Int32 nIndex, IntPtr newProc);
        [DllImport("user32", EntryPoint = "GetCursorPos")]
        public static extern Int32 GetCursorPos(ref System.Drawing.Point lpPoint);
        [DllImport("user32", EntryPoint = "ScreenToClient")]
        public static extern Int32 ScreenToClient(Int32 hwnd, ref System.Drawing.Point lpPoint);

		// Stuff to return hwnd global from
		private IntPtr GhWnd;

		private int EnumChild (IntPtr hWnd, IntPtr lParam)
		{
			if (IsIEServerWindow(hWnd) == true)
			{
				GhWnd = hWnd;
				// Returning 0 stops the enumeration at the first server window, and 1 continues
				// it. If nothing matches, GhWnd keeps its earlier value.
				return 0;
			}
			return 1;
		}

        // Inbound context menu set
        public System.Windows.Forms.ContextMenu IEContextMenu
        {
            set { ieContextMenu = value;}
        }

        // Inbound Form reference
        public System.Windows.Forms.Form CurrForm
        {
            set { currForm = value; }
        }

		public IntPtr IEFromhWnd (IntPtr hWnd)
		{
			// Forget this if its already the server window
			if ( (hWnd.Equals(0) == false) && (IsIEServerWindow(hWnd) == false) )
			{
				// Descend the window tree looking for the server window
				EnumChildProc callback = new EnumChildProc (EnumChild);
				EnumChildWindows(hWnd.ToInt32(), callback, hWnd.ToInt32());
			}

			// if we found it EnumChild will have changed GhWnd to the return value
			return GhWnd;
		}

		private bool IsIEServerWindow (IntPtr hWnd)
		{
			StringBuilder sBuilder = new StringBuilder(256);
			GetClassName(hWnd.ToInt32(), sBuilder, sBuilder.MaxCapacity);
			// Exact, case-sensitive match on the window class.
			if (sBuilder.ToString() == "Internet Explorer_Server")
			{
				return true;
			}
			return false;
		}

		public void StartSubclass (IntPtr hWnd)
		{
			// Stored in a field so the delegate stays reachable while Windows still calls it. A
			// delegate held only by a local could be collected after this method returns.
			newWndProc = new Win32WndProc (MyWndProc);
			// dont subclass twice
			if (oldWndProc.ToInt32() != 0)
			{
				SetWindowLong(hWnd, GWL_WNDPROC, newWndProc);
			}
			else
			{
				// Only the first call saves the previous procedure, so StopSubclass restores the
				// window's own procedure rather than MyWndProc.
				oldWndProc = SetWindowLong(hWnd, GWL_WNDPROC, newWndProc);				
			}
		}
		public void StopSubclass (IntPtr hWnd)
		{
			SetWindowLong(hWnd, GWL_WNDPROC, oldWndProc);
		}
        // This is where you intercept all windows messages
		private Int32 MyWndProc (IntPtr hWnd, Int32 Msg, Int32 wParam, Int32 lParam)
		{
            // If you intercept messages and dont need or want the old
            //  wndProc to handle them you return 0

		    switch (Msg) 
		    {
		        //left button - custom context menu requires both this and right click
		        case WM_LBUTTONDOWN:
		            // Falls through to the original procedure so normal left-click handling
		            // continues.
		            break;
                //right button down - show context menu
		        case WM_RBUTTONDOWN:
                    Point pt = new Point();
                    GetCursorPos(ref pt);
                    // GetCursorPos gives screen coordinates, but Show expects a point relative to
                    // currForm. Both currForm and ieContextMenu must be set before subclassing.
                    ScreenToClient(currForm.Handle.ToInt32(), ref pt);
		            ieContextMenu.Show(currForm, pt);
			        // Returning 0 keeps the message from the original procedure, so its own menu
			        // does not appear.
			        return 0;
                //no double click context
		        case WM_RBUTTONDBLCLK:
			        return 0;
		    }

			// Call the original WndProc for everything else
			return CallWindowProc(oldWndProc, hWnd, Msg, wParam, lParam);
		}
	}
}
