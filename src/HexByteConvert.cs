/*
 * Converts between signed byte arrays and uppercase hex strings, reinterpreting each byte's bits
 * between sbyte and byte, so -1 becomes FF and FF becomes -1.
 */
using System;
using System.Globalization;

public class HexByteConvert
{
    public static String ByteArrayToHexString(sbyte[] byteArray)
    {
        // BitConverter yields 'FF-0A', and removing the dashes gives 'FF0A'.
        return BitConverter.ToString(convert(byteArray)).Replace("-", string.Empty);
    }

    public static sbyte[] HexStringToByteArray(String hexString)
    {
        // Two characters make one byte and an odd trailing character is ignored, so 'ABC' yields
        // one byte.
        byte[] bytes = new byte[hexString.Length / 2];
        for (int i = 0; i < bytes.Length; i++)
        {
            string hexSubstr = hexString.Substring(i * 2, 2);
            bytes[i] = byte.Parse(hexSubstr, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }
        return convert(bytes);
    }
    private static sbyte[] convert(byte[] byteArray) {
        sbyte[] sbyteArray = new sbyte[byteArray.Length];
        for (int u=0;u<sbyteArray.Length;u++)
        {
            sbyteArray[u] = (sbyte)byteArray[u];
        }
        return sbyteArray;
    }

    public static byte[] convert(sbyte[] sbyteArray)
    {
        byte[] byteArray = new byte[sbyteArray.Length];
        for (int u = 0; u < byteArray.Length; u++)
        {
            byteArray[u] = (byte)sbyteArray[u];
        }
        return byteArray;
    }
}
