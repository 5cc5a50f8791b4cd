/*
 * Modal password prompt that checks the Windows password of the current session user and reports
 * the outcome through the m_status event as a success flag plus the entered password. On load it
 * picks one of two modes. On Windows 7, for a local account whose password verifies as empty, it
 * asks for a new password twice and sets it. Otherwise it hides the confirm fields and verifies
 * the typed password against the local machine or the user's domain. OK and Cancel set m_bOk
 * before closing, and the Closed handler reports failure only while m_bOk is still false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TrueSuite.EDS;
using TrueSuite.TBAUtilities;
using System.Net.NetworkInformation;
using TrueSuite.EDS.Helper;
using TrueSuite.Wpf.Controls;
using NLog;
using TrueSuite.ProfileManagement;

namespace TrueSuite.FPR
{
    public partial class Password : Window
    {
        /// <summary>
        /// Stays null if NLog cannot create the logger, which is why every log call below is
        /// guarded.
        /// </summary>
        private NLog.Logger m_objLogger;
        /// <summary>
        /// Subscribers must be attached before OK, Cancel or any close, because the handlers invoke
        /// it directly.
        /// </summary>
        public event PasswordStatus m_status;
        /// <summary>
        /// Set after a successful check or creation, or after Cancel has reported failure. The close
        /// handler reads it so it does not report a second time.
        /// </summary>
        bool m_bOk;
        /// <summary>
        /// True only in the create-password mode chosen in Window_Loaded; it makes btnOk_Click
        /// compare the two boxes and set a new password instead of verifying one.
        /// </summary>
        bool m_bNeedToCreateWindowsPassword;

        public Password()
        {
            InitializeComponent();
            try
            {
                m_objLogger = LogManager.GetLogger("TrueSuite.FPR.log");
            }
            catch (Exception)
            {
                m_objLogger = null;
            }

            txtPassword.Focus();
            // Loaded applies the user's theme and the key hook; Closed clears resources and
            // reports failure if nothing else has.
            this.Loaded += new RoutedEventHandler((sender, e) =>
            {
                PasswordLoaded();
            });
            this.Closed += new EventHandler((sender, e) =>
            {
                PasswordUnloaded();
            });
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ProjectGlobal.LoadStrings(LayoutRoot);

            Mui.SetString(btnOK, 301);
            Mui.SetString(btnCancel, 158);
            Mui.SetString(m_lblPassword, 309);
            Mui.SetString(lblConfirmPassword, 165);

            // Version 6.1 is Windows 7. IsEmptyPassword returns PasswordVerifySuccess only for a
            // local account that accepts an empty password, since for a domain account it returns
            // GenericFailure without trying.
            if ((Environment.OSVersion.Version.Major == 6) && (Environment.OSVersion.Version.Minor == 1) //Windows 7
                && (IsEmptyPassword() == (int)enmPasswordVerificationCode.PasswordVerifySuccess))
            {
                if (m_objLogger != null)
                    m_objLogger.Trace("Password is empty");
                Mui.SetString(m_PasswordDialog_Para1, 690);
                m_bNeedToCreateWindowsPassword = true;
            }
            else
            {
                if (m_objLogger != null)
                    m_objLogger.Trace("Password isn't empty");
                Mui.SetString(m_PasswordDialog_Para1, 643);
                // In verify mode only one password box is used, so the confirm label and box are
                // collapsed.
                lblConfirmPassword.Visibility = Visibility.Collapsed;
                txtConfirmpassword.Visibility = Visibility.Collapsed;
            }
        }

        private void PasswordLoaded()
        {
            try
            {
                this.KeyDown += new KeyEventHandler(window_KeyDown);

                String strUserName = "";
                String strDomainName = "";
                CLoginUserUtilities utils = new CLoginUserUtilities();
                utils.GetSessionUser(ref strUserName, ref strDomainName);

                // The theme is stored per user, so the session user and domain are looked up
                // first.
                String Theme = TrueSuite.EDS.CEnrollmentDatastore.GetInstance().GetTheme(strUserName, strDomainName);

                // An empty theme name falls back to RenviNia, so the dictionary path becomes
                // \Themes/RenviNia.xaml relative to the application.
                if (Theme == "")
                    Theme = "RenviNia";
                Uri resourceLocater = new Uri("\\Themes/" + Theme + ".xaml", System.UriKind.Relative);
                // Merged into this window's resources only; any failure in the lookup or loading
                // leaves the default look, because the exception is ignored.
                this.Resources.MergedDictionaries.Add(Application.LoadComponent(resourceLocater) as ResourceDictionary);
            }
            catch (Exception)
            {
            }
        }

        private void PasswordUnloaded()
        {
            try
            {
                // Removing a new delegate for the same method detaches the handler added in
                // PasswordLoaded, because delegates compare by target and method.
                this.KeyDown -= new KeyEventHandler(window_KeyDown);

                btnOK.Resources.Clear();
                btnCancel.Resources.Clear();
                m_PasswordDialog_Para1.Resources.Clear();
                m_lblPassword.Resources.Clear();
                lblConfirmPassword.Resources.Clear();
                LayoutRoot.Resources.Clear();
                this.Resources.Clear();

                // Closing any way other than a success or Cancel (title-bar X, Alt+F4) reports
                // failure here.
                if (!m_bOk)
                {
                    m_status(false, "");
                    this.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Alt+Space arrives as a system key whose SystemKey is Space; marking it handled keeps the
        /// window's system menu from opening.
        /// </summary>
        private void window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.SystemKey.ToString().Equals("Space"))
                e.Handled = true;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            if (m_objLogger != null)
                m_objLogger.Trace("Inside btnOk_Click");

            // An empty entry shows an error and returns before the clearing and focus reset at the
            // end of this method.
            if (string.IsNullOrEmpty(txtPassword.Password))
            {
                Mui.SetString(lblError, 129);
                return;
            }
            else if (m_bNeedToCreateWindowsPassword)
            {
                // In create mode both boxes must match exactly; a mismatch only shows an error,
                // and both boxes are then cleared below.
                if (!txtPassword.Password.Equals(txtConfirmpassword.Password))
                {
                    if (m_objLogger != null)
                        m_objLogger.Trace("mismatched password");
                    Mui.SetString(lblError, 306);
                }
                else
                {
                    CreateWindowsPassword();
                }
            }
            else
            {
                // Any code other than the two named values, including GenericFailure, falls to the
                // default branch and shows the generic failure message.
                int nRetVal = IsPasswordIncorrect();
                if(m_objLogger != null)
                    m_objLogger.Trace("After IsPasswordIncorrect: retVal = " + nRetVal);

                switch (nRetVal)
                {
                    case (int)enmPasswordVerificationCode.PasswordVerifySuccess:
                        if (m_objLogger != null)
                            m_objLogger.Trace("Authentication Success");
                        // m_bOk must be set before Close, because Close runs the Closed handler,
                        // which would otherwise report a failure after this success.
                        m_status(true, txtPassword.Password);
                        m_bOk = true;
                        this.Close();
                        break;
                    case (int)enmPasswordVerificationCode.AccountLockout:
                        Mui.SetString(lblError, 517);
                        if (m_objLogger != null)
                            m_objLogger.Trace("Account Locked out");
                        break;
                    default:
                        Mui.SetString(lblError, 313);
                        if (m_objLogger != null)
                            m_objLogger.Trace("Authentication Failure");
                        break;
                }
            }

            //Empty out password
            txtPassword.Password = "";
            // These lines also run after a failed check or creation, so each new attempt starts
            // with both boxes empty; after a success they run on the already closed window.
            txtConfirmpassword.Password = "";
            //Reset focus
            txtPassword.Focus();

            
        }

        /// <summary>
        /// Tests whether the session user's password is empty by verifying the empty string. Only a
        /// local account, one whose domain name equals the machine name after ToUpper (so "pc1"
        /// matches "PC1"), is tested. For any other domain the result stays GenericFailure, so
        /// create mode is never offered there.
        /// </summary>
        int IsEmptyPassword()
        {
            enmPasswordVerificationCode nRetVal;

            nRetVal = enmPasswordVerificationCode.GenericFailure;
            CLoginUserUtilities utils = new CLoginUserUtilities();

            String strUserName = "";
            String strDomainName = "";
            utils.GetSessionUser(ref strUserName, ref strDomainName);

            if (m_objLogger != null)
                m_objLogger.Trace("Entering IsEmptyPassword()");

            if (utils.GetMachineName().ToUpper().Equals(strDomainName.ToUpper()))
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Trace("CASE 1: LOCAL AUTHENTICATION; Domain Name is same as machine Name; Trying to Authenticate");
                    m_objLogger.Trace("Before VerifyLocalWinUserPassword");
                }

                nRetVal = utils.VerifyLocalWinUserPassword(strUserName, string.Empty);

                if (m_objLogger != null)
                    m_objLogger.Trace("After VerifyLocalWinUserPassword");
            }
            else
            {
                if (m_objLogger != null)
                    m_objLogger.Trace("CASE 2: CASE 2: DOMAIN AUTHENTICATION; Domain Name is Different from machine Name");
            }

            return ((int)nRetVal);
        }

        /// <summary>
        /// Returns the verification code as an int so btnOk_Click can switch on it. A domain name
        /// differing from the machine name goes to VerifyDomainUserPassword together with that
        /// domain.
        /// </summary>
        int IsPasswordIncorrect()
        {
            enmPasswordVerificationCode nRetVal;

            nRetVal = enmPasswordVerificationCode.GenericFailure;
            CLoginUserUtilities utils = new CLoginUserUtilities();

            String strUserName = "";
            String strDomainName = "";
            utils.GetSessionUser(ref strUserName, ref strDomainName);

            if (m_objLogger != null)
                m_objLogger.Trace("Entering IsPasswordIncorrect()");

            if (utils.GetMachineName().ToUpper().Equals(strDomainName.ToUpper()))
            {
                //If Login user has entered a machine name as a domain name, handle as local user
                if (m_objLogger != null)
                {
                    m_objLogger.Trace("CASE 1: LOCAL AUTHENTICATION; Domain Name is same as machine Name; Trying to Authenticate");
                    m_objLogger.Trace("Before VerifyLocalWinUserPassword");
                }

                nRetVal = utils.VerifyLocalWinUserPassword(strUserName, txtPassword.Password);
                if (m_objLogger != null)
                    m_objLogger.Trace("After VerifyLocalWinUserPassword");
            }
            else
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Trace("CASE 2: CASE 2: DOMAIN AUTHENTICATION; Domain Name is Different from machine Name; Trying to Authenticate");
                    m_objLogger.Trace("Before VerifyDomainUserPassword");
                }
                nRetVal = utils.VerifyDomainUserPassword(strUserName, txtPassword.Password, strDomainName);
                if (m_objLogger != null)
                    m_objLogger.Trace("After VerifyDomainUserPassword");
            }
            return ((int)nRetVal);
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            m_status(false, "");
            m_bOk = true;
            this.Close();
        }

        /// <summary>
        /// Sets the local account's password from empty to the typed one. Only a zero result counts
        /// as success and closes the window with the new password. Each listed nonzero code shows
        /// its own message and leaves the dialog open for another try, and any other code shows a
        /// general error.
        /// </summary>
        private void CreateWindowsPassword()
        {
            int retVal = 0;
            CLoginUserUtilities utils = new CLoginUserUtilities();

            // The old password passed is the empty string, matching the empty-password check that
            // chose this mode; no user name is passed here.
            retVal = utils.ChangeLocalWindowsUserPassword(string.Empty, txtPassword.Password);

            switch (retVal)
            {
                case 0:     // NERR_Success = 0
                    m_status(true, txtPassword.Password);
                    m_bOk = true;
                    this.Close();
                    break;
                case 5:     // ERROR_ACCESS_DENIED = 5
                    Mui.SetString(lblError, 433);
                    break;
                case 86:    // ERROR_INVALID_PASSWORD = 86
                    Mui.SetString(lblError, 434);
                    break;
                case 2351:  // NERR_PasswordTooLong = 2351
                    Mui.SetString(lblError, 423);
                    break;
                case 2226:  // NERR_PasswordTooRecent = 2226
                    Mui.SetString(lblError, 425);
                    break;
                case 2221:  // NERR_BadPassword = 2221
                    Mui.SetString(lblError, 435);
                    break;
                case 2245:  // NERR_PasswordTooShort = 2245
                    Mui.SetString(lblError, 426);
                    break;

                default:
                    Mui.SetString(lblError, 421);
                    break;
            };
        }
    }
}
