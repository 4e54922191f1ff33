/*
 * Looks for a top-level window whose caption is exactly the passphrase dialog's title. It tells
 * the three states apart: no such window, a window already visible (left untouched), or a hidden
 * window that is shown and brought to the foreground.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Weldato.Dentrix.Core.Dentrix
{
    /// The real dialog, found by its caption through user32.
    [ExcludeFromCodeCoverage(Justification = "Only calls user32, which needs a real Dentrix PC.")]
    internal sealed class Win32PassphraseDialog : IPassphraseDialog
    {
        private const string Caption = "Dentrix API Passphrase";

        /// <summary>
        /// Win32's SW_SHOWNORMAL.
        /// </summary>
        private const int ShowNormal = 1;

        public PassphraseDialogState RevealIfHidden()
        {
            // A null class name lets any window class match, so the caption alone decides. The W
            // entry point matches CharSet.Unicode.
            IntPtr window = NativeMethods.FindWindowW(null, Caption);
            if (window == IntPtr.Zero)
            {
                return PassphraseDialogState.NotPresent;
            }

            if (NativeMethods.IsWindowVisible(window))
            {
                return PassphraseDialogState.Visible;
            }

            // The results of ShowWindow and SetForegroundWindow are not checked; Revealed is
            // returned after both calls whatever they report.
            NativeMethods.ShowWindow(window, ShowNormal);
            NativeMethods.SetForegroundWindow(window);
            return PassphraseDialogState.Revealed;
        }

        private static class NativeMethods
        {
            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            internal static extern IntPtr FindWindowW(string className, string windowName);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool IsWindowVisible(IntPtr window);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool ShowWindow(IntPtr window, int command);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool SetForegroundWindow(IntPtr window);
        }
    }
}
