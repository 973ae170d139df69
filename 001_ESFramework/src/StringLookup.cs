/*
 * Static string helpers: DecodeBase64Unicode turns Base64 text into a UTF-16 little-endian string,
 * and InvertChars replaces each character with 255 minus its low byte.
 */
using System;

internal class StringLookup
{
	internal static void SetVerbose(bool ar)
	{
	}

	internal static string InvertChars(string ar)
	{
		string result = "";
		for (int i = 0; i < ar.Length; i++)
		{
			// The cast keeps only the low 8 bits, so 'A' (65) becomes char 190.
			result += (char)(255 - (byte)ar[i]);
		}
		return result;
	}

	internal static string DecodeBase64Unicode(string ar)
	{
		byte[] array = Convert.FromBase64String(ar);
		return System.Text.Encoding.Unicode.GetString(array, 0, array.Length);
	}

	internal static int GetDefaultCount()
	{
		return 0;
	}

	internal static object GetNullObject()
	{
		return null;
	}

	internal static void Reset()
	{
	}
}
