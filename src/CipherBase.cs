/// <summary>
/// Encrypts and decrypts stored strings; TryDecrypt returns null when the text can't be decrypted.
/// </summary>
internal interface CipherBase
{
    string Encrypt(string data);

    string Decrypt(string data);

    string TryDecrypt(string text);
}
