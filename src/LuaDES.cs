/*
 * Encrypts text to Base64 and decrypts it back with DES, using the library's default CBC mode, the
 * shared static key and IV. Both methods must use the same m_Key and m_RGBIV, and DecryptDES
 * accepts only text in the format EncryptDES produces.
 */
using UnityEngine;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public class LuaDES
{
    public static string m_Key = "CHANGEME";
    public static byte[] m_RGBIV = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

    /// <summary>
    /// DES加密
    /// </summary>
    public static string EncryptDES(string sEncryptString)
    {
        // The key is the UTF-8 bytes of m_Key; DES needs exactly 8 bytes, so any other length
        // makes CreateEncryptor throw.
        byte[] rgbKey = Encoding.UTF8.GetBytes(m_Key);

        byte[] rgbIV = m_RGBIV;
        byte[] inputByteArray = Encoding.UTF8.GetBytes(sEncryptString);

        DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();

        MemoryStream mStream = new MemoryStream();
        CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
        cStream.Write(inputByteArray, 0, inputByteArray.Length);
        // Writes the final padded block; without it the last partial block would never reach the
        // memory stream.
        cStream.FlushFinalBlock();

        byte[] ret = mStream.ToArray();

        return System.Convert.ToBase64String(ret);
    }
    /// <summary>
    /// DES解密
    /// </summary>
    public static string DecryptDES(string sDecryptString)
    {
        byte[] rgbKey = Encoding.UTF8.GetBytes(m_Key);

        byte[] rgbIV = m_RGBIV;
        byte[] inputByteArray = System.Convert.FromBase64String(sDecryptString);

        DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();

        MemoryStream mStream = new MemoryStream();
        CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
        cStream.Write(inputByteArray, 0, inputByteArray.Length);
        // Checks and strips the padding; a wrong key or damaged input normally throws here.
        cStream.FlushFinalBlock();

        return Encoding.UTF8.GetString(mStream.ToArray());
    }
}
