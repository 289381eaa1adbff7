/*
 * Returns the Base64 text of a password's UTF-8 bytes.
 */
using System;
using System.Text;

namespace DbConfigurationTool
{
    class PasswordSecurity
    {

        internal static string EncodePasswordToBase64(string password)
        {
            try
            {
                byte[] passwordBytes = Encoding.UTF8.GetBytes(password);
                return Convert.ToBase64String(passwordBytes);
            }
            catch (Exception ex)
            {
                // The new exception keeps only the inner message text, for example for a null
                // password.
                throw new Exception("Error in base64Encode" + ex.Message);
            }
        }
    }
}
