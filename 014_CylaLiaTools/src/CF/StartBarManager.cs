/*
 * Shows, hides or locks the Windows CE task bar by finding its window through coredll and changing
 * whether it is visible and whether it takes input. Each method does nothing unless the platform
 * is generic Windows CE or Pocket PC.
 */
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using Microsoft.WindowsCE.Forms;
using System.Windows.Forms;

namespace CylaLia.Tools.CF
{
    public class StartBarManager
    {
        /// <summary>
        /// Standard Win32 ShowWindow command values.
        /// </summary>
        const int SW_HIDE = 0;
        const int SW_SHOW = 1;

        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);

        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        static extern bool EnableWindow(IntPtr hwnd, bool enabled);

        public static void ShowTaskbar()
        {
            if (SystemSettings.Platform == WinCEPlatform.WinCEGeneric || SystemSettings.Platform == WinCEPlatform.PocketPC)
            {
                // Looks the bar up by its window class, with an empty title, on every call instead
                // of keeping a handle.
                IntPtr hwndStartBarWnd = FindWindow("HHTaskBar", "");
                ShowWindow(hwndStartBarWnd, SW_SHOW);
                EnableWindow(hwndStartBarWnd, true);
            }
        }
        public static void ShowAndDisableTaskbar()
        {
            if (SystemSettings.Platform == WinCEPlatform.WinCEGeneric || SystemSettings.Platform == WinCEPlatform.PocketPC)
            {
                IntPtr hwndStartBarWnd = FindWindow("HHTaskBar", "");
                ShowWindow(hwndStartBarWnd, SW_SHOW);
                EnableWindow(hwndStartBarWnd, false);
                // The bar stays visible but takes no input, and Desktop.Platform.SetTopMost raises
                // it above other windows.
                Desktop.Platform.SetTopMost(hwndStartBarWnd, true);
            }
        }

        public static void HideTaskbar()
        {
            if (SystemSettings.Platform == WinCEPlatform.WinCEGeneric || SystemSettings.Platform == WinCEPlatform.PocketPC)
            {
                IntPtr hwndStartBarWnd = FindWindow("HHTaskBar", "");
                // The hidden bar is also disabled, so it takes no input until ShowTaskbar enables
                // it again.
                ShowWindow(hwndStartBarWnd, SW_HIDE);
                EnableWindow(hwndStartBarWnd, false);
            }
        }
    }
}
