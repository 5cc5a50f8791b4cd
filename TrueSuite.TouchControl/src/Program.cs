using System;

namespace TrueSuite.TouchControl
{
    static class Program
    {
        /// <summary>
        /// Arguments: user name, domain name, finger ID.
        /// </summary>
        static void Main(string[] args)
        {
            new QuickLaunch().StartQuickLaunch(args[0], args[1], Convert.ToInt32(args[2]));
        }
    }
}
