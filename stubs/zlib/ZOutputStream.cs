// Stand-in for the zlib.net library (no registry serves it): the members BrireRen calls, with the
// compression handed on to SharpZipLib's Deflater and Inflater, which write and read the zlib format.
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace zlib
{
    public sealed class zlibConst
    {
        public const int Z_DEFAULT_COMPRESSION = -1;
        public const int Z_BEST_COMPRESSION = 9;
    }

    /// <summary>
    /// Writes what it is given to the stream under it: deflated into a zlib stream when built with a
    /// level, inflated from a zlib stream when built without one.
    /// </summary>
    public class ZOutputStream : Stream
    {
        private readonly Stream m_Out;
        private readonly Deflater m_Deflater;
        private readonly Inflater m_Inflater;
        private readonly byte[] m_Buffer = new byte[16384];
        private bool m_bFinished;

        public ZOutputStream(Stream output)
        {
            m_Out = output;
            m_Inflater = new Inflater();
        }

        public ZOutputStream(Stream output, int level)
        {
            m_Out = output;
            m_Deflater = new Deflater(level);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (m_Deflater != null)
            {
                m_Deflater.SetInput(buffer, offset, count);
                while (!m_Deflater.IsNeedingInput)
                    m_Out.Write(m_Buffer, 0, m_Deflater.Deflate(m_Buffer));
                return;
            }
            m_Inflater.SetInput(buffer, offset, count);
            int read;
            while ((read = m_Inflater.Inflate(m_Buffer)) > 0)
                m_Out.Write(m_Buffer, 0, read);
        }

        /// <summary>
        /// Writes the rest of the deflated stream; the stream under it stays open.
        /// </summary>
        public void finish()
        {
            if (m_Deflater == null || m_bFinished)
                return;
            m_bFinished = true;
            m_Deflater.Finish();
            while (!m_Deflater.IsFinished)
                m_Out.Write(m_Buffer, 0, m_Deflater.Deflate(m_Buffer));
            m_Out.Flush();
        }

        public override void Close()
        {
            finish();
            m_Out.Close();
            base.Close();
        }

        public override void Flush() { m_Out.Flush(); }
        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
