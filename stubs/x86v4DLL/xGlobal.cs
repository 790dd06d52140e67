// Stand-in for x86v4DLL, a helper library of the display player that is not in these sources. It
// has only the call that syrilioVideo makes: SetTwoWindowsOrder brings the window to the front.
using System;
using System.Windows.Forms;

namespace x86v4DLL
{
    public static class xGlobal
    {
        public static void SetTwoWindowsOrder(int hWnd, int order)
        {
            Control window = Control.FromHandle((IntPtr)hWnd);
            if (window != null) window.BringToFront();
        }
    }
}
