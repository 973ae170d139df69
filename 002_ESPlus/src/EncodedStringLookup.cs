using System;
using System.Windows.Forms;

/// <summary>
/// 字符串处理的辅助方法。
/// </summary>
internal class EncodedStringLookup
{
	/// <summary>
	/// Does nothing with its argument.
	/// </summary>
	internal static void ApplyFlag(bool a)
	{
		
	}
	/// <summary>
	/// 将每个字符替换为 255 减去其编码值后的字符。
	/// </summary>
	/// <param name="_input"></param>
	/// <returns></returns>
	internal static string InvertCharCodes(string _input)
	{
		string result = "";
		for (int i = 0; i < _input.Length; i++)
		{
			result += (char)((byte)255 - (byte)_input[i]);
		}

		return result;
	}
	/// <summary>
	/// 将 Base64 文本按 Unicode 编码解码为字符串。
	/// </summary>
	/// <param name="string"></param>
	/// <returns></returns>
	internal static string DecodeBase64Unicode(string @string)
	{
		byte[] a2 = System.Convert.FromBase64String(@string);
		return System.Text.Encoding.Unicode.GetString(a2, 0, a2.Length); 
	}
	internal static int GetZero()
	{
		return 0;
	}
	internal static object GetNullObject()
	{
	    return null;
	}
	internal static void DoNothing()
	{
	}
}
