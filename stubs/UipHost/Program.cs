// Stand-in for the maker's UIP host program uFdi.UipHost.MSIL.exe, which can't be had: see README.md.
using System;
using Fdi.Ui.Common.Utilities;

namespace uFdi.UipHost
{
    /// <summary>
    /// The UIP host program the engine starts for a UIP (RunningUip.StartUipHostProcess), with the arguments
    /// "&lt;UIP service URI&gt; &lt;application user model id&gt;": it connects to the engine's UIP service at the URI
    /// and answers its callbacks with one plain top-level window. It does not load the UIP assembly.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            if (args.Length > 1)
            {
                Win32.SetCurrentProcessExplicitAppUserModelID(args[1]);
            }

            new UipHostWindow().Run(new Uri(args[0]));
        }
    }
}
