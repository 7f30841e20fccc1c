// Stand-in replacing the jabber-net library, which is not served. Written from the calls this
// repository makes: only the members it uses.
using System;
using System.IO;
using System.Text;

namespace bedrock.util
{
    /// <summary>
    /// Reads through to the inner stream and hands every chunk read, decoded as UTF-8, to a
    /// callback (JabberClient's OnReadText).
    /// </summary>
    internal sealed class TextTapStream : Stream
    {
        private readonly Stream _inner;
        private readonly Action<string> _onText;
        private readonly Decoder _decoder = new UTF8Encoding(false).GetDecoder();

        internal TextTapStream(Stream inner, Action<string> onText)
        {
            _inner = inner;
            _onText = onText;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int n = _inner.Read(buffer, offset, count);
            if (n > 0 && _onText != null)
            {
                var chars = new char[_decoder.GetCharCount(buffer, offset, n)];
                int c = _decoder.GetChars(buffer, offset, n, chars, 0);
                if (c > 0)
                    _onText(new string(chars, 0, c));
            }
            return n;
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return false; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
        public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
    }
}
