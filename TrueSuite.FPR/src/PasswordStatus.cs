namespace TrueSuite.ProfileManagement
{
    /// <summary>
    /// The password dialog's result: success, and the password (empty on failure or cancel).
    /// </summary>
    public delegate void PasswordStatus(bool bSuccess, string strPassword);
}
