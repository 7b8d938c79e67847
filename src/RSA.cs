using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Decrypts base64 text encrypted (PKCS#1 v1.5) for the private key of the settings' [rsa]
/// section; text that does not decrypt gives an empty string.
/// </summary>
public static class RSA
{
    public static string RSADecrypt(string text)
    {
        using (System.Security.Cryptography.RSA rsa = System.Security.Cryptography.RSA.Create())
        {
            try
            {
                rsa.ImportRSAPrivateKey(Convert.FromBase64String(Singleton<GameCfgManager>.Instance().GetSetting("rsa", "private_key")), out _);
                return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(text.Trim()), RSAEncryptionPadding.Pkcs1));
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
