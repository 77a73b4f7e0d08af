/*
 * Static helpers: the current version number, a timestamp-based number, an MD5 hex digest of a
 * string, and the device identifier.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class Core : MonoBehaviour
{
    /// <summary>
    ///     Последняя версия игры
    /// </summary>
    public static int VersionCode = 16;

    public static ulong CreateUniqueHash()
    {
        var dateTime = DateTime.Now;
        // DateTime.Now has Local kind, value 2, so the top two bits become 10. Tick counts fit in
        // the lower 62 bits, so the OR keeps them intact.
        ulong prefix = (ulong)(int)dateTime.Kind << 62;
        return prefix | (ulong)dateTime.Ticks;
    }


    public static string CreateMD5Hash(string input)
    {
        // Use input string to calculate MD5 hash
        var md5 = new MD5CryptoServiceProvider();

        var utf8Data = new UTF8Encoding();
        var inputBytes = utf8Data.GetBytes(input);
        var hashBytes = md5.ComputeHash(inputBytes);

        // Convert the byte array to hexadecimal string
        var hex = string.Empty;
        for (var i = 0; i < hashBytes.Length; i++)
        {
            // Each byte becomes two lowercase hex digits, so the 16 MD5 bytes give 32 characters
            // and the final padding never adds any.
            hex += Convert.ToString(hashBytes[i], toBase: 16).PadLeft(2, '0');
        }
        return hex.PadLeft(32, '0');
    }

    public static string GetIMEI()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }
}
