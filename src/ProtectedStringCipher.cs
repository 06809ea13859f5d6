/*
 * Encrypts strings with Windows DPAPI under the current user's scope and decrypts them again.
 * UTF-8 is used for the plain text, Base64 for the protected text, and the bytes of a fixed string
 * serve as extra entropy.
 */
using System;
using System.Security.Cryptography;
using System.Text;

internal class ProtectedStringCipher : CipherBase
{
    private readonly byte[] _optionalEntropy;
    private readonly string _importExportEncryptionPassword = @"Z72vwP3m7ecb81TykjydtPlSfOFh9Szez1Ba4QcI";

    public ProtectedStringCipher()
    {
        // Unicode here means UTF-16. Unprotect needs exactly these same entropy bytes to succeed.
        _optionalEntropy = Encoding.Unicode.GetBytes(_importExportEncryptionPassword);
    }

    public string Encrypt(string data)
    {
        return Convert.ToBase64String(
            ProtectedData.Protect(
                Encoding.UTF8.GetBytes(data),
                _optionalEntropy,
                DataProtectionScope.CurrentUser));
    }

    public string Decrypt(string data)
    {
        return Encoding.UTF8.GetString(
            ProtectedData.Unprotect(
                Convert.FromBase64String(data),
                _optionalEntropy,
                DataProtectionScope.CurrentUser));
    }

    /// <summary>
    /// Returns null instead of throwing when the text is not valid Base64 or cannot be unprotected,
    /// for example data protected under a different user.
    /// </summary>
    public string TryDecrypt(string text)
    {
        try
        {
            return Decrypt(text);
        }
        catch (CryptographicException)
        {
            return null;
        }
        catch (FormatException)
        {
            return null;
        }
    }
}
