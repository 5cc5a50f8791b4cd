/*
 * Launches a user's quick-launch entries, which are web pages and local programs, after checking
 * that the feature is switched on and the user is enrolled. StartQuickLaunch drives the whole
 * flow. It reads the flag through IsQuickLaunchEnabled, fetches the entries for the given user and
 * finger, and splits them by type. It then picks a browser from the registry and uses
 * IsIEVersionAbove6 and IsVistaAndIE7 to decide how Internet Explorer is driven. If Internet
 * Explorer cannot be automated, the pages go to Firefox located through Mozilla registry keys, and
 * local programs are started last. Every method checks the logger for null before each call and
 * turns exceptions into log entries instead of throwing.
 */
using System;
using System.Collections.Generic;
using TrueSuite.Icons;
using TrueSuite.TBAUtilities;
using TrueSuite.EDS;
using TrueSuite.OAE.Domain;
using System.Diagnostics;
using System.IO;
using NLog;

namespace TrueSuite.TouchControl
{
    /// <summary>
    /// Holds no per-instance state; all instances share one static logger, so creating an instance
    /// only reassigns that field.
    /// </summary>
    class QuickLaunch
    {
        #region Global Variables

        /// <summary>
        /// Shared by all instances and set by every constructor call; it stays null when NLog
        /// cannot supply the logger, which is why each call site checks it first.
        /// </summary>
        static private NLog.Logger m_Logger;

        #endregion

        #region Constructor
        public QuickLaunch()
        {
            //Create Logger object.
            try
            {
                // Every method logs under this single name, so the NLog configuration for that
                // name controls all trace and error output of the class.
                m_Logger = LogManager.GetLogger("TrueSuite.TouchControl.Log");
            }
            catch (System.Exception)
            {
                // A null logger turns logging off rather than stopping construction; the methods
                // still run, only silently.
                m_Logger = null; 
            }
        }

        #endregion

        #region Destructor
        ~QuickLaunch()
        {
            
        }

        #endregion

        #region Public Function

        /// <summary>
        /// check if the IE is a high version.
        /// </summary>
        public bool IsIEVersionAbove6()
        {
            // Starts true, so on Vista or later, where the registry check below is skipped, the
            // result is true without reading anything. If an exception is thrown before any
            // assignment, the catch leaves this value and true is returned as well.
            bool bRet = true;

            try
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Entering IsIEVersion6()");
                }

                // A major version below 6 means a Windows 2000 or XP era system; only those have
                // their Internet Explorer version read from the registry.
                if (System.Environment.OSVersion.Version.Major < 6)
                {
                    if (m_Logger != null)
                    {
                        m_Logger.Trace("OS Version is Windows XP");
                    }

                    //Create Registry service object
                    CRegistryServices cRegService = new CRegistryServices();
                    
                    //Check IE version.
                    string strIEVersion = cRegService.GetValue((int)eRegistryKey.RegistryLocalMachine, "Software\\Microsoft\\Internet Explorer", "Version");

                    // A missing registry value gives false, which makes the caller open each page
                    // in its own IEXPLORE.EXE process.
                    if (strIEVersion != null)
                    {
                        int iIndex = 0;
                        iIndex = strIEVersion.IndexOf('.');
                        // The major version is the text before the first dot; a dot at index 0
                        // leaves no digits, so that case gives false.
                        if ((iIndex != 0) && (iIndex <= strIEVersion.Length - 1))
                        {
                            string strIEMajorVersion = strIEVersion.Substring(0, iIndex);
                            // Example: 7.0.5730.11 has its first dot at index 1, yields 7, and 7 >
                            // 6 gives true; 6.0.2900.2180 yields 6 and gives false. Text that is
                            // not a number throws in Convert.ToInt32 and goes to the catch, which
                            // keeps the initial true.
                            if (Convert.ToInt32(strIEMajorVersion) > 6)
                            {
                                if (m_Logger != null)
                                {
                                    m_Logger.Trace("IE Version is above 6");
                                }
                                bRet = true;
                            }
                            else
                            {
                                bRet = false;
                            }
                        }
                        else
                        {
                            bRet = false;
                        }
                    }
                    else
                    {
                        bRet = false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (m_Logger != null)
                {
                    m_Logger.Error("Exception Occured in IsIEVersion6(): " + ex.Message);
                }
            }
            finally
            {
                if (m_Logger != null)
                {
                    // Written from finally, so the returned value is logged even after an
                    // exception.
                    m_Logger.Trace("Exiting IsIEVersion6() with bRet= " + bRet.ToString());
                }
            }
            return bRet;
        }

        /// <summary>
        /// check if the OS is vista and IE is 7.0.
        /// </summary>
        public bool IsVistaAndIE7()
        {
            // Starts false, so any system other than Vista, a missing registry value, or an
            // exception all give false.
            bool bRet = false;

            try
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Entering IsVistaAndIE7()");
                }

                // Major 6 with minor 0 is Vista or Server 2008; Windows 7 reports 6.1 and is
                // excluded.
                if ((System.Environment.OSVersion.Version.Major == 6)
                    && (System.Environment.OSVersion.Version.Minor == 0))
                {
                    if (m_Logger != null)
                    {
                        m_Logger.Trace("OS version is Vista.");
                    }

                    //Create Registry service object
                    CRegistryServices cRegService = new CRegistryServices();

                    //Check IE version.
                    string strIEVersion = cRegService.GetValue((int)eRegistryKey.RegistryLocalMachine, "Software\\Microsoft\\Internet Explorer", "Version");

                    if (strIEVersion != null)
                    {
                        int iIndex = 0;
                        iIndex = strIEVersion.IndexOf('.');
                        if ((iIndex != 0) && (iIndex <= strIEVersion.Length - 1))
                        {
                            string strIEMajorVersion = strIEVersion.Substring(0, iIndex);
                            // Only an exact major version of 7 counts; for example 7.0.6000.16386
                            // gives true, while 8.0 gives false.
                            if (Convert.ToInt32(strIEMajorVersion) == 7)
                            {
                                if (m_Logger != null)
                                {
                                    m_Logger.Trace("IE Version is 7");
                                }
                                bRet = true;
                            }
                            else
                            {
                                bRet = false;
                            }
                        }
                        else
                        {
                            bRet = false;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (m_Logger != null)
                {
                    m_Logger.Error("Exception Occured in IsVistaAndIE7(): " + ex.Message);
                }
            }
            finally
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Exiting IsVistaAndIE7() with bRet= " + bRet.ToString());
                }
            }
            return bRet;
        }

        /// <summary>
        /// start Quick Launch.
        /// </summary>
        /// <param name="strUserName"></param>
        /// <param name="strDomainName"></param>
        /// <param name="intFingerID"></param>
        public void StartQuickLaunch(string strUserName, string strDomainName, int intFingerID)
        {
            try
            {
                // Set only when creating or navigating the Internet Explorer automation object
                // throws; it triggers the Firefox fallback further down.
                bool bIeDisabled = false;

                if (m_Logger != null)
                {
                    m_Logger.Trace("Entering StartQuickLaunch()");
                    m_Logger.Trace("UserName = {0}; DomainName = {1}; FingerID = {2}", strUserName, strDomainName, intFingerID.ToString());
                }
        
                //first we check if quick launch is enabled.
                if (IsQuickLaunchEnabled())
                { 
                    //if quicklunch flag is true, we check if the user is enrolled or not.
                    CEnrollmentDatastore cEnrolledDatastore = CEnrollmentDatastore.GetInstance();                
                    // The quick-launch flag was read for the account running this process, while
                    // enrollment and entries are looked up for the user passed in. Any non-zero
                    // result from IsUserEnrolled counts as enrolled.
                    if (cEnrolledDatastore.IsUserEnrolled(strUserName, strDomainName) != 0)
                    {
                        if (m_Logger != null)
                        {
                            m_Logger.Trace("Prepare to launch Application");
                        }

                        List<QLData> qlItem = null;
                        // The finger ID is cast to eFingerType without a range check, and the
                        // entries are selected by user, domain and finger together.
                        QuickLaunchModule.GetInstance().GetQLDataForUser(strUserName, strDomainName, (eFingerType)intFingerID, out qlItem);

                        if (qlItem.Count > 0)
                        {
                            if (m_Logger != null)
                            {
                                m_Logger.Trace("Item is not Zero, Launch Item");
                            }

                            List<QLData> websiteList = new List<QLData>();
                            // Websites and local programs are collected separately because they
                            // are launched in two separate steps below.
                            List<QLData> localAppsList = new List<QLData>();

                            //split items into websites and local applications
                            foreach (QLData data in qlItem)
                            {
                                // Entries with an empty or null path are skipped, and entries of
                                // any type other than local app or website are logged but never
                                // launched.
                                if (data.QLIconLaunchPath != "" && data.QLIconLaunchPath != null)
                                {
                                    if (m_Logger != null)
                                    {
                                        m_Logger.Trace("Launch: " + data.QLIconLaunchPath);
                                    }
                                    if (data.QLDataBaseType == eQLIconDataBaseType.QL_LOCALAPP)
                                        localAppsList.Add(data);
                                    else if (data.QLDataBaseType == eQLIconDataBaseType.QL_WEBSITE)
                                        websiteList.Add(data);
                                }
                            }
                            // Websites are handled first, so every page is sent to a browser
                            // before any local program is started.
                            if (websiteList.Count > 0)
                            {
                                if (m_Logger != null)
                                {
                                    m_Logger.Trace("Website Count: " + websiteList.Count.ToString());
                                }
                                // These two values carry the browser choice into the launch step;
                                // strFirefoxPath stays empty unless the default browser is
                                // detected as Firefox.
                                bool bIsFirefox = false;
                                string strFirefoxPath= "";
                                
                                //Create Registry service object
                                CRegistryServices cRegService = new CRegistryServices();
                                
                                if (Environment.OSVersion.Version.Major > 5) // Vista or above
                                {
                                    if (m_Logger != null)
                                    {
                                        m_Logger.Trace("OS is Above Windows XP");
                                    }
                                    
                                    //Get value from registry
                                    string strBrowserName = cRegService.GetValue((int)eRegistryKey.RegistryCurrentUser, "Software\\Microsoft\\Windows\\Shell\\Associations\\UrlAssociations\\http\\UserChoice", "Progid"); 
                                    
                                    if (m_Logger != null)
                                    {
                                        m_Logger.Trace("Default Internet Browser is: " + strBrowserName);
                                    }
                                    
                                    // The Progid is matched case-insensitively by substring. For
                                    // example, IE.HTTP selects Internet Explorer, FirefoxURL
                                    // selects Firefox, and any other value also uses Internet
                                    // Explorer. A null Progid throws here and ends the launch in
                                    // the outer catch, so no local programs start either.
                                    if (strBrowserName.ToLower().Contains("ie"))       //IE
                                    {
                                        bIsFirefox = false;
                                    }
                                    else if (strBrowserName.ToLower().Contains("firefox"))  //firefox
                                    {
                                        bIsFirefox = true;
                                        // The Progid names only the browser, so the executable
                                        // path is taken from the HKEY_CLASSES_ROOT open command
                                        // for http.
                                        string strCommand = cRegService.GetValue((int)eRegistryKey.RegistryClassesRoot, "http\\shell\\open\\command", "");
                                        // Splitting on double quotes puts the quoted executable in
                                        // part 1; for a command such as "C:\Apps\firefox.exe" -url
                                        // "%1" that part is C:\Apps\firefox.exe.
                                        string[] strCommandParts = strCommand.Split('"');
                                        strFirefoxPath = strCommandParts[1];
                                    }
                                    else
                                    {
                                        bIsFirefox = false;
                                    }
                                }
                                else  // for windows xp
                                {
                                    if (m_Logger != null)
                                    {
                                        m_Logger.Trace("OS is Windows XP");
                                    }
                                        
                                    // On XP the default browser is identified from the
                                    // machine-wide http open command rather than a per-user
                                    // choice. An unquoted command has no part at index 1, and the
                                    // resulting exception ends the launch in the outer catch.
                                    string strCommand = cRegService.GetValue((int)eRegistryKey.RegistryClassesRoot, "http\\shell\\open\\command", "");

                                    string[] strCommandParts = strCommand.Split('"');  
                                    if (m_Logger != null)
                                    {
                                        m_Logger.Trace("Default Internet Browser is: " + strCommandParts[1]);
                                    }
                                    // The match is on the executable file name; iexplore.exe and
                                    // any unrecognised browser both take the Internet Explorer
                                    // path below.
                                    if (strCommandParts[1].ToLower().Contains("iexplore.exe"))       //IE
                                    {
                                        bIsFirefox = false;
                                    }
                                    else if (strCommandParts[1].ToLower().Contains("firefox.exe"))  //firefox
                                    {
                                        bIsFirefox = true;
                                        strFirefoxPath = strCommandParts[1];
                                    }
                                    else
                                    {
                                        bIsFirefox = false;
                                    }
                                }
                                if (bIsFirefox == false)
                                {
                                    if (m_Logger != null)
                                    {
                                        m_Logger.Trace("Default Internet Browser is IE");
                                    }
                                    // IsIEVersionAbove6 returns true on Vista and later, so this
                                    // branch runs only on older systems with Internet Explorer 6
                                    // or below or an unreadable version; each page then opens in
                                    // its own IEXPLORE.EXE process.
                                    if (IsIEVersionAbove6() == false)
                                    {
                                        if (m_Logger != null)
                                        {
                                            m_Logger.Trace("IE Version is equal to 6");
                                        }
                                        foreach (QLData data in websiteList)
                                        {
                                            Process.Start("IEXPLORE.EXE", data.QLIconLaunchPath);
                                        }
                                    }
                                    else
                                    {
                                        if (m_Logger != null)
                                        {
                                            m_Logger.Trace("IE Version is above 6");
                                        }

                                        try
                                        {
                                            // Creating the COM automation object starts a new
                                            // Internet Explorer instance. If this or a navigation
                                            // fails, the catch switches to the Firefox fallback,
                                            // and any pages already opened stay open.
                                            SHDocVw.InternetExplorer ie = new SHDocVw.InternetExplorerClass();

                                            // On Vista with Internet Explorer 7 the window is kept
                                            // hidden; in every other case it is shown right away.
                                            if (this.IsVistaAndIE7() == true)
                                            {
                                                ie.Visible = false;
                                            }
                                            else
                                            {
                                                ie.Visible = true;
                                            }
                                            object flags = 0;
                                            // 2048 is the navOpenInNewTab navigation flag and 0 is
                                            // a plain navigation in the current window; the same
                                            // boxed zero is also passed for target frame, post
                                            // data and headers.
                                            object flagsNewTab = 2048;
                                            bool bInit = false; // If enabled the control will create an initial tab instead of loading all the pages in new windows

                                            foreach (QLData data in websiteList)
                                            {
                                                if (m_Logger != null)
                                                {
                                                    m_Logger.Trace("bef Launch: " + data.QLIconLaunchPath);
                                                }
                                                // The first page loads into the instance's own
                                                // window and sets bInit, so with three sites the
                                                // first is navigated with flag 0 and the other two
                                                // with 2048 as new tabs.
                                                if (bInit == true)
                                                    ie.Navigate(data.QLIconLaunchPath, ref flagsNewTab, ref flags, ref flags, ref flags);
                                                else
                                                {
                                                    ie.Navigate(data.QLIconLaunchPath, ref flags, ref flags, ref flags, ref flags);
                                                    bInit = true;
                                                }
                                                if (m_Logger != null)
                                                {
                                                    m_Logger.Trace("aft Launch: " + data.QLIconLaunchPath);
                                                }
                                            }
                                        }
                                        catch (System.Exception ex)
                                        {
                                            // Only the flag and a log entry are recorded here; the
                                            // fallback runs once the browser branches have
                                            // finished.
                                            bIeDisabled = true;
                                            if (m_Logger != null)
                                            {
                                                m_Logger.Error("IE was disabled, detail info is: " + ex.Message);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (m_Logger != null)
                                    {
                                        m_Logger.Trace("Default Internet Browser is FireFox");
                                    }
                                    // Several pages are joined into one argument string so Firefox
                                    // gets them in a single start, while a lone page is passed
                                    // with the -new-window switch.
                                    if (websiteList.Count > 1)
                                    {
                                        string strFireFoxParameter = "";
                                        string strInstanceParameter = null;
                                        foreach (QLData data in websiteList)
                                        {
                                            // A path containing the text http: followed by a
                                            // backslash has its first seven characters removed
                                            // before being passed on; other paths go through
                                            // unchanged.
                                            if (data.QLIconLaunchPath.ToLower().Contains("http:\\"))
                                            {
                                                strInstanceParameter = data.QLIconLaunchPath.Remove(0, 7);
                                            }
                                            else
                                            {
                                                strInstanceParameter = data.QLIconLaunchPath;
                                            }
                                            // Each page is followed by a space, so two sites a and
                                            // b give the argument string "a b " with a trailing
                                            // space.
                                            strFireFoxParameter = strFireFoxParameter + strInstanceParameter + " ";
                                        }
                                        // strFirefoxPath was filled from the registry open command
                                        // when Firefox was detected as the default browser.
                                        Process.Start(strFirefoxPath, strFireFoxParameter);
                                    }
                                    else
                                    {
                                        string strParameter = "";
                                        // websiteList is non-empty here, so index 0 is its only
                                        // page.
                                        if (websiteList[0].QLIconLaunchPath.ToLower().Contains("http:\\"))
                                        {
                                            strParameter = websiteList[0].QLIconLaunchPath.Remove(0, 7);
                                        }
                                        else
                                        {
                                            strParameter = websiteList[0].QLIconLaunchPath;
                                        }
                                        Process.Start(strFirefoxPath, "-new-window " + strParameter);
                                    }
                                }
                                // Reached only when Internet Explorer automation failed; the same
                                // website list is then sent to Firefox.
                                if (bIeDisabled)
                                {
                                    if (m_Logger != null)
                                    {
                                        m_Logger.Error("handle IE was disabled scenario");
                                    }
                                    // Any failure in this fallback is logged, and the local
                                    // programs are still started afterwards.
                                    try
                                    {
                                        string strKey = null;
                                        string strFirefoxKey = null;
                                        // IntPtr.Size is the pointer size of this process, not of
                                        // the OS. A value of 8 means a 64-bit process, which reads
                                        // the Mozilla keys under Wow6432Node, and 4 means a 32-bit
                                        // process, which reads them directly.
                                        if (IntPtr.Size == 8)
                                        {
                                            if (m_Logger != null)
                                            {
                                                m_Logger.Error("64 bit OS");
                                            }
                                            strKey = cRegService.GetValue((int)eRegistryKey.RegistryLocalMachine, @"SOFTWARE\Wow6432Node\Mozilla\Mozilla FireFox\", "CurrentVersion");
                                            // The CurrentVersion value names the version subkey,
                                            // and its main subkey holds the PathToExe value read
                                            // next.
                                            strFirefoxKey = @"SOFTWARE\Wow6432Node\Mozilla\Mozilla FireFox\" + strKey + @"\main\";
                                        }
                                        else if (IntPtr.Size == 4)
                                        {
                                            if (m_Logger != null)
                                            {
                                                m_Logger.Error("32 bit OS");
                                            }
                                            strKey = cRegService.GetValue((int)eRegistryKey.RegistryLocalMachine, @"SOFTWARE\Mozilla\Mozilla FireFox\", "CurrentVersion");
                                            strFirefoxKey = @"SOFTWARE\Mozilla\Mozilla FireFox\" + strKey + @"\main\";
                                        }

                                        // get FireFox pathname from the system Registry 
                                        strFirefoxPath = cRegService.GetValue((int)eRegistryKey.RegistryLocalMachine, strFirefoxKey, "PathToExe");
                                        // This path comes from the Mozilla keys and replaces any
                                        // path found earlier from the http open command.
                                        if (m_Logger != null)
                                        {
                                            m_Logger.Error("strFireFoxPath is " + strFirefoxPath);
                                        }
                                        // The arguments are built the same way as in the Firefox
                                        // branch above: several pages joined with spaces, or one
                                        // page with -new-window.
                                        if (websiteList.Count > 1)
                                        {
                                            string strFireFoxParameter = "";
                                            string strInstanceParameter = null;
                                            foreach (QLData data in websiteList)
                                            {
                                                if (data.QLIconLaunchPath.ToLower().Contains("http:\\"))
                                                {
                                                    strInstanceParameter = data.QLIconLaunchPath.Remove(0, 7);
                                                }
                                                else
                                                {
                                                    strInstanceParameter = data.QLIconLaunchPath;
                                                }
                                                strFireFoxParameter = strFireFoxParameter + strInstanceParameter + " ";
                                            }
                                            System.Diagnostics.Process.Start(strFirefoxPath, strFireFoxParameter);
                                        }
                                        else
                                        {
                                            string strParameter = "";
                                            if (websiteList[0].QLIconLaunchPath.ToLower().Contains("http:\\"))
                                            {
                                                strParameter = websiteList[0].QLIconLaunchPath.Remove(0, 7);
                                            }
                                            else
                                            {
                                                strParameter = websiteList[0].QLIconLaunchPath;
                                            }
                                            System.Diagnostics.Process.Start(strFirefoxPath, "-new-window " + strParameter);
                                        }
                                    }
                                    catch (System.Exception ex)
                                    {
                                        if (m_Logger != null)
                                        {
                                            m_Logger.Error("Exception Occured in Firefox fallback: " + ex.Message);
                                        }
                                    }
                                }
                            }

                            // Local programs start after the website handling. An exception that
                            // escapes it, such as one from the primary Firefox start, reaches the
                            // outer catch and skips them.
                            if (localAppsList.Count > 0)
                            {
                                if (m_Logger != null)
                                {
                                    m_Logger.Trace("Local Item Count: " + localAppsList.Count.ToString());
                                }
                                Process psRet = null;
                                foreach (QLData data in localAppsList)
                                {
                                    // Only paths naming an existing file are started, so a missing
                                    // program or a folder path is skipped without any log entry.
                                    if (File.Exists(data.QLIconLaunchPath))
                                    {
                                        psRet = new Process();
                                        psRet.StartInfo = new ProcessStartInfo(data.QLIconLaunchPath);
                                        psRet.Start();
                                        // Dispose frees this object's handle to the started
                                        // process without stopping it; the program keeps running
                                        // on its own.
                                        psRet.Dispose();
                                    }
                                }
                            }
                        }
                    }
                }
                // Forces a full garbage collection after every run that completes without an
                // exception, including runs where quick launch is disabled or the user is not
                // enrolled; a thrown exception skips it.
                GC.Collect();
            }
            catch (System.Exception ex)
            {
                if (m_Logger != null)
                {
                    m_Logger.Error("Exception Occured in StartQuickLaunch(): " + ex.Message);
                }
            }
            finally
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Exiting StartQuickLaunch()");
                }
            }
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// check if quick launch is enabled for the current user.
        /// </summary>
        ///<returns>
        ///true: enabled
        ///false: disabled
        ///</returns>
        private bool IsQuickLaunchEnabled()
        {
            if (m_Logger != null)
            {
                m_Logger.Trace("Entering IsQuickLaunchEnabled()");
            }

            // Starts false, so the result is false unless GetQLFlag reports the flag as set.
            bool bIsQLEnable = false;

            try
            {
                CEnrollmentDatastore cEnrolledDatastore = CEnrollmentDatastore.GetInstance();

                // Uses the user and domain of the account this process runs under. If GetQLFlag
                // throws, bIsQLEnable keeps its initial false, so errors read as disabled.
                cEnrolledDatastore.GetQLFlag(System.Environment.UserName, System.Environment.UserDomainName, out bIsQLEnable);

                if (bIsQLEnable == true)
                {
                    if (m_Logger != null)
                    {
                        m_Logger.Trace("QuickLaunch is enabled");
                    }
                }
                else
                {
                    if (m_Logger != null)
                    {
                        m_Logger.Trace("QuickLaunch is disabled");
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (m_Logger != null)
                {
                    m_Logger.Error("Exception Occured in IsQuickLaunchEnabled(): " + ex.Message);
                }
            }
            finally
            {
                if (m_Logger != null)
                {
                    m_Logger.Trace("Exiting IsQuickLaunchEnabled()");
                }
            }

            return bIsQLEnable;
        }

        #endregion
    }
}
