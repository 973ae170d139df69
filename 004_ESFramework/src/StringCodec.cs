/*
 * Static string helpers: one decodes base64 into UTF-16 text, one flips each character by
 * subtracting its low byte from 255, and the rest return constants or do nothing.
 */
using System;
using System.Text;

internal class StringCodec
{
    internal static void SetFlag(bool b)
    {
    }

    internal static string InvertChars(string str)
    {
        string s = "";
        for (int i = 0; i < str.Length; i++)
            s += (char)((Byte)255 - (Byte)str[i]);
        return s;

    }

    internal static string FromBase64Unicode(string str)
    {
        byte[] byteArray = Convert.FromBase64String(str);
        return Encoding.Unicode.GetString(byteArray, 0, byteArray.Length);
    }

    internal static int ReturnZero()
    {
        return 0;
    }

    internal static object ReturnNull()
    {
        return null;
    }

    internal static void NoOp()
    {
    }
}
