/*
 * Hashes text or bytes with MD5; text is first turned into its UTF-8 bytes, so both overloads give
 * the same digest for the same input.
 */
using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// MD5 as 32 lowercase hex digits.
/// </summary>
public static class Md5Sum
{
    public static string Calc(string text)
    {
        return Calc(Encoding.UTF8.GetBytes(text));
    }

    public static string Calc(byte[] data)
    {
        // The 16-byte digest becomes 32 lowercase hex characters, two for each byte.
        return Convert.ToHexStringLower(MD5.HashData(data));
    }
}
