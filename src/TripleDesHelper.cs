/*
 * Encrypts and decrypts strings with Triple DES, using a key and IV taken from fixed strings,
 * UTF-8 for the plain text and Base64 for the cipher text. A round trip works only because both
 * methods derive the key and IV in the same way.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

internal static class TripleDesHelper
{
    internal static string TripleDesDecrypt(string text)
    {
        using var tDesAlg = new TripleDESCryptoServiceProvider();
        // Each character is cast to one byte. The first 24 bytes form the 192-bit key, and the
        // first 8 form the IV, matching the 64-bit block size.
        var key = "Z72kiG5q6rue65RflkhrrMxApHCm4Twfu3Ml1KcL".Select(x => (byte)x).Take(24).ToArray();
        var iv = "H5qsq4P5IlEZJC8559AK3j72nbUTI3r6nnCrZ9zp".Select(x => (byte)x).Take(8).ToArray();
        using var des = tDesAlg.CreateDecryptor(key, iv);

        var textBytes = Convert.FromBase64String(text);
        // TransformFinalBlock throws CryptographicException when the padding is invalid, such as
        // when the input is corrupted or was encrypted with a different key.
        var resultArray = des.TransformFinalBlock(textBytes, 0, textBytes.Length);
        return Encoding.UTF8.GetString(resultArray);
    }

    internal static string TripleDesEncrypt(string text)
    {
        using var tDesAlg = new TripleDESCryptoServiceProvider();
        var key = "Z72kiG5q6rue65RflkhrrMxApHCm4Twfu3Ml1KcL".Select(x => (byte)x).Take(24).ToArray();
        var iv = "H5qsq4P5IlEZJC8559AK3j72nbUTI3r6nnCrZ9zp".Select(x => (byte)x).Take(8).ToArray();
        using var des = tDesAlg.CreateEncryptor(key, iv);

        var toEncryptArray = Encoding.UTF8.GetBytes(text);
        var resultArray = des.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
        return Convert.ToBase64String(resultArray);
    }
}
