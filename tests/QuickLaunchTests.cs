/*
 * Runs QuickLaunch.StartQuickLaunch for the current account, with the registry and data file
 * pointed at executable shell scripts in a temporary folder that record how they were started. The
 * constructor writes the scripts and sets the http open command, Launch writes the data file and
 * starts finger 2, and WaitFor polls for the scripts' output files. Dispose puts back the registry
 * values read when the fields were initialized and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using TrueSuite.TouchControl;
using Xunit;

namespace TrueSuite.Tests
{
    /// <summary>
    /// Quick launch as the program starts it, for the account running the tests, with a browser
    /// and a program of its own that write their arguments to files.
    /// </summary>
    public class QuickLaunchTests : IDisposable
    {
        const string UserChoice = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice";
        const string HttpCommand = @"HKEY_CLASSES_ROOT\http\shell\open\command";
        /// <summary>
        /// Field initializers run before the constructor body, so these reads capture the values in
        /// place before the test changes them.
        /// </summary>
        readonly object oldProgId = Registry.GetValue(UserChoice, "Progid", null);
        readonly object oldCommand = Registry.GetValue(HttpCommand, "", null);
        readonly DataFile data = new DataFile();

        public QuickLaunchTests()
        {
            // The fake browser writes all its arguments to firefox.args, overwriting it, so a
            // single line of output shows what one start was given.
            Script("firefox.exe", "echo \"$@\" > " + Output("firefox.args"));
            Script("program", "echo started > " + Output("program.ran"));
            Registry.SetValue(HttpCommand, "", "\"" + Output("firefox.exe") + "\" -url \"%1\"");
        }

        public void Dispose()
        {
            if (oldProgId != null) Registry.SetValue(UserChoice, "Progid", oldProgId);
            if (oldCommand != null) Registry.SetValue(HttpCommand, "", oldCommand);
            data.Dispose();
        }

        string Output(string name)
        {
            return Path.Combine(data.Folder, name);
        }

        void Script(string name, string body)
        {
            File.WriteAllText(Output(name), "#!/bin/sh\n" + body + "\n");
            Process.Start("chmod", "+x " + Output(name)).WaitForExit();
        }

        /// <summary>
        /// The running account, on finger 2: two websites, an item with no launch path, a local
        /// program that is missing and one that is there.
        /// </summary>
        void Launch(string progId, bool enrolled = true, bool quickLaunch = true)
        {
            Registry.SetValue(UserChoice, "Progid", progId);
            data.Write(string.Format(@"<TrueSuite>
  <User Name=""{0}"" Domain=""{1}"" Enrolled=""{2}"" QuickLaunch=""{3}"">
    <Launch Finger=""2"" Type=""QL_WEBSITE"" Path=""http://a.example""/>
    <Launch Finger=""2"" Type=""QL_WEBSITE"" Path=""""/>
    <Launch Finger=""2"" Type=""QL_WEBSITE"" Path=""http://b.example""/>
    <Launch Finger=""3"" Type=""QL_WEBSITE"" Path=""http://other.example""/>
    <Launch Finger=""2"" Type=""QL_LOCALAPP"" Path=""{4}""/>
    <Launch Finger=""2"" Type=""QL_LOCALAPP"" Path=""{5}""/>
  </User>
</TrueSuite>", Environment.UserName, Environment.UserDomainName, enrolled.ToString().ToLower(), quickLaunch.ToString().ToLower(), Output("missing"), Output("program")));
            // Only the two finger 2 websites with paths are expected to open; the finger 3 site,
            // the empty path and the missing program must not stop the existing program from
            // starting.
            new QuickLaunch().StartQuickLaunch(Environment.UserName, Environment.UserDomainName, 2);
        }

        string WaitFor(string name)
        {
            // Polls up to 100 times at 100 ms, about ten seconds, then waits 100 ms more so a file
            // that has just appeared is fully written; null means it never appeared.
            for (int i = 0; i < 100 && !File.Exists(Output(name)); i++)
                Thread.Sleep(100);
            Thread.Sleep(100);
            return File.Exists(Output(name)) ? File.ReadAllText(Output(name)).Trim() : null;
        }

        [Fact]
        public void FingerOpensItsSitesInOneFirefoxCommandAndStartsItsProgram()
        {
            Launch("FirefoxURL");
            Assert.Equal("http://a.example http://b.example", WaitFor("firefox.args"));
            Assert.Equal("started", WaitFor("program.ran"));
        }

        [Fact]
        public void IEOpensTheFirstSiteInItsWindowAndTheNextInANewTab()
        {
            StringWriter console = new StringWriter();
            TextWriter oldOut = Console.Out;
            // The console is captured because the test expects each Internet Explorer navigation
            // to be printed there; the finally block restores it even when the launch throws.
            Console.SetOut(console);
            try
            {
                Launch("IE.HTTP");
            }
            finally
            {
                Console.SetOut(oldOut);
            }
            Assert.Equal(new[]
            {
                "InternetExplorer (visible: True) navigates to http://a.example with flags 0",
                "InternetExplorer (visible: True) navigates to http://b.example with flags 2048"
            }, console.ToString().Trim().Split('\n'));
            Assert.Equal("started", WaitFor("program.ran"));
        }

        [Fact]
        public void NothingStartsWithQuickLaunchOffOrTheUserNotEnrolled()
        {
            // Each call rewrites the data file; after both, a fixed half second is allowed for
            // anything started to write its file before the checks.
            Launch("FirefoxURL", quickLaunch: false);
            Launch("FirefoxURL", enrolled: false);
            Thread.Sleep(500);
            Assert.False(File.Exists(Output("firefox.args")));
            Assert.False(File.Exists(Output("program.ran")));
        }
    }
}
