using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TrueSuite.EDS
{
    /// <summary>
    /// The enrollment datastore. Users, with their enrollment, quick-launch flag, theme and
    /// quick-launch items, are kept in one XML data file that is read at each call. Its path is
    /// the TRUESUITE_DATA_FILE environment variable, else TrueSuite.xml beside the program.
    /// </summary>
    public class CEnrollmentDatastore
    {
        private static readonly CEnrollmentDatastore s_Instance = new CEnrollmentDatastore();

        public static CEnrollmentDatastore GetInstance()
        {
            return s_Instance;
        }

        /// <summary>
        /// Nonzero when the user is enrolled.
        /// </summary>
        public int IsUserEnrolled(string strUserName, string strDomainName)
        {
            XElement user = FindUser(strUserName, strDomainName);
            return (user != null && (bool?)user.Attribute("Enrolled") == true) ? 1 : 0;
        }

        public void GetQLFlag(string strUserName, string strDomainName, out bool bIsQLEnable)
        {
            XElement user = FindUser(strUserName, strDomainName);
            bIsQLEnable = (user != null && (bool?)user.Attribute("QuickLaunch") == true);
        }

        /// <summary>
        /// The user's theme, or "" when there is none.
        /// </summary>
        public string GetTheme(string strUserName, string strDomainName)
        {
            XElement user = FindUser(strUserName, strDomainName);
            return (user == null) ? "" : ((string)user.Attribute("Theme") ?? "");
        }

        internal static XElement LoadDataFile()
        {
            string strPath = Environment.GetEnvironmentVariable("TRUESUITE_DATA_FILE");
            if (string.IsNullOrEmpty(strPath))
                strPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TrueSuite.xml");
            return XElement.Load(strPath);
        }

        /// <summary>
        /// The user's element, or null. Names and domains are compared ignoring case, as Windows
        /// account names are.
        /// </summary>
        internal static XElement FindUser(string strUserName, string strDomainName)
        {
            return LoadDataFile().Elements("User").FirstOrDefault(u =>
                string.Equals((string)u.Attribute("Name"), strUserName, StringComparison.OrdinalIgnoreCase)
                && string.Equals((string)u.Attribute("Domain"), strDomainName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
