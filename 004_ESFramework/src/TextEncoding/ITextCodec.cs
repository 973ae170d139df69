/*
 * Converts between text and bytes; Decode reads count bytes starting at offset.
 */
using ESFramework.SL.Core;
using ESFramework.SL.Rapid;
using ESFramework.SL.Application.Basic;


namespace TextEncoding
{
    internal interface ITextCodec
    {
        string Decode(byte[] data, int offset, int count);
        byte[] Encode(string text);
    }
}
