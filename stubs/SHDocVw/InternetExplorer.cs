// STAND-IN for the browser's automation object (the SHDocVw COM interop assembly, which no
// registry serves). It opens no browser: it prints each navigation and its flags, where 0 loads
// into the window and 2048 (navOpenInNewTab) opens a new tab.
using System;

namespace SHDocVw
{
    public interface InternetExplorer
    {
        bool Visible { get; set; }
        void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers);
    }

    public class InternetExplorerClass : InternetExplorer
    {
        public bool Visible { get; set; }

        public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
        {
            Console.WriteLine("InternetExplorer (visible: {0}) navigates to {1} with flags {2}", Visible, URL, Flags);
        }
    }
}
