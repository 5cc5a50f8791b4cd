/*
 * Helpers for the Windows account of the running session. GetSessionUser and GetMachineName read
 * the process environment. The two Verify methods check a password by attempting a network logon
 * through Logon, which maps the Win32 error to enmPasswordVerificationCode.
 * ChangeLocalWindowsUserPassword changes the session user's password on this computer.
 */
using System;
using System.Runtime.InteropServices;
using TrueSuite.EDS.Helper;

namespace TrueSuite.EDS.Helper
{
    /// <summary>
    /// Logon returns these; of all the failures, only a locked-out account is told apart.
    /// </summary>
    public enum enmPasswordVerificationCode
    {
        PasswordVerifySuccess = 0,
        AccountLockout = 1,
        GenericFailure = 2
    }
}

namespace TrueSuite.TBAUtilities
{
    /// <summary>
    /// The session user and the Windows password checks. The password calls use Windows sign-in
    /// (LogonUser, NetUserChangePassword) and run only on Windows.
    /// </summary>
    public class CLoginUserUtilities
    {
        /// <summary>
        /// The network logon type checks the credentials without an interactive session; the token
        /// it yields is closed at once.
        /// </summary>
        private const int LOGON32_LOGON_NETWORK = 3;
        private const int LOGON32_PROVIDER_DEFAULT = 0;
        private const int ERROR_ACCOUNT_RESTRICTION = 1327;
        private const int ERROR_ACCOUNT_LOCKED_OUT = 1909;

        /// <summary>
        /// SetLastError makes the marshaller keep LogonUser's error code for
        /// Marshal.GetLastWin32Error in Logon.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetUserChangePassword(string domainname, string username, string oldpassword, string newpassword);

        /// <summary>
        /// Both ref arguments are overwritten, and their incoming values are not read.
        /// </summary>
        public void GetSessionUser(ref string strUserName, ref string strDomainName)
        {
            strUserName = Environment.UserName;
            strDomainName = Environment.UserDomainName;
        }

        public string GetMachineName()
        {
            return Environment.MachineName;
        }

        public enmPasswordVerificationCode VerifyLocalWinUserPassword(string strUserName, string strPassword)
        {
            // The domain "." makes LogonUser check the local account database.
            return Logon(strUserName, ".", strPassword);
        }

        public enmPasswordVerificationCode VerifyDomainUserPassword(string strUserName, string strPassword, string strDomainName)
        {
            return Logon(strUserName, strDomainName, strPassword);
        }

        /// <summary>
        /// Changes the session user's local password. Returns the NET_API_STATUS, 0 on success.
        /// </summary>
        public int ChangeLocalWindowsUserPassword(string strOldPassword, string strNewPassword)
        {
            // Passing the machine name as the domain targets the account on this computer.
            return NetUserChangePassword(GetMachineName(), Environment.UserName, strOldPassword, strNewPassword);
        }

        private static enmPasswordVerificationCode Logon(string strUserName, string strDomainName, string strPassword)
        {
            IntPtr hToken;
            if (LogonUser(strUserName, strDomainName, strPassword, LOGON32_LOGON_NETWORK, LOGON32_PROVIDER_DEFAULT, out hToken))
            {
                // Only the success matters, so the token handle is closed right away.
                CloseHandle(hToken);
                return enmPasswordVerificationCode.PasswordVerifySuccess;
            }
            // Read right after the failed call, before any other call can replace the last error.
            int nError = Marshal.GetLastWin32Error();
            if (nError == ERROR_ACCOUNT_LOCKED_OUT)
                return enmPasswordVerificationCode.AccountLockout;
            // Windows refuses a logon with a blank password by policy with this error, which still
            // means that the blank password tried is the account's.
            if (nError == ERROR_ACCOUNT_RESTRICTION && string.IsNullOrEmpty(strPassword))
                return enmPasswordVerificationCode.PasswordVerifySuccess;
            // Any other error, such as a wrong password or an unknown user, ends here.
            return enmPasswordVerificationCode.GenericFailure;
        }
    }
}
