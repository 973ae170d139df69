using System.Net.Sockets;
using ESFramework.Core;

namespace StreamTokenReading
{
    /// <summary>
    /// What a text reader needs to cut a stream into messages: the stream, the buffer size, the
    /// start and end tokens, and the encoder that turns the bytes into text.
    /// </summary>
    internal class StreamTokenReader
    {
        private NetworkStream stream;
        private int bufferSize;
        private string tokenStart;
        private string tokenEnd;
        private IStringEncoder encoder;

        public StreamTokenReader(NetworkStream stream, int bufferSize, string startToken, string endToken, IStringEncoder encoder)
        {
            this.stream = stream;
            this.bufferSize = bufferSize;
            this.tokenStart = startToken;
            this.tokenEnd = endToken;
            this.encoder = encoder;
        }

        public NetworkStream GetStream()
        {
            return this.stream;
        }

        public int GetBufferSize()
        {
            return this.bufferSize;
        }

        public IStringEncoder GetEncoder()
        {
            return this.encoder;
        }

        public string GetTokenStart()
        {
            return this.tokenStart;
        }

        public string GetTokenEnd()
        {
            return this.tokenEnd;
        }
    }
}
