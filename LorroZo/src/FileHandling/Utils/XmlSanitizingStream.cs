/*
 * Wraps a StreamReader so that every read path drops characters outside the XML 1.0 character
 * ranges before the text reaches a parser. The single-character Read is the one place that
 * filters. The buffer, block, line and whole-stream reads are all built on it, so they skip the
 * same characters. Peek throws away illegal characters from the underlying reader until it finds a
 * legal one, which means the next Read returns exactly what Peek reported.
 */
using System;
using System.IO;
using System.Text;

namespace LorroZo.FileHandling.Utils
{
    public class XmlSanitizingStream : StreamReader
    {
        /// <summary>
        /// The true argument turns on encoding detection from a byte order mark at the start of the
        /// stream.
        /// </summary>
        public XmlSanitizingStream(Stream streamToSanitize) : base(streamToSanitize, true) { }

        /// <summary>
        /// Version 1.0 is checked against a list of allowed ranges. Version 1.1 is checked against
        /// a list of rejected control ranges plus an upper bound of 1114111. For example, 133 is
        /// accepted under 1.1 but rejected under 1.0, and 127 is rejected under 1.1 but accepted
        /// under 1.0. Any other version string throws.
        /// </summary>
        public static bool IsLegalXmlChar(string xmlVersion, int character)
        {
            switch (xmlVersion)
            {
                case "1.0":
                    return character == 9 || character == 10 || character == 13 || (character >= 32 && character <= 55295) || (character >= 57344 && character <= 65533) || (character >= 65536 && character <= 1114111);
                case "1.1":
                    return !(character <= 8 || character == 11 || character == 12 || (character >= 14 && character <= 31) || (character >= 127 && character <= 132) || (character >= 134 && character <= 159)) && character <= 1114111;
                default:
                    throw new ArgumentOutOfRangeException("xmlVersion", string.Format("Unknown XML version: {0}", xmlVersion));
            }
        }

        public static bool IsLegalXmlChar(int character)
        {
            return IsLegalXmlChar("1.0", character);
        }

        /// <summary>
        /// Keeps reading until it gets a legal character or the end marker -1, so a whole run of
        /// illegal characters is consumed in one call.
        /// </summary>
        public override int Read()
        {
            int c;
            do
            {
                c = base.Read();
            }
            while (c != -1 && !IsLegalXmlChar(c));
            return c;
        }

        /// <summary>
        /// Each illegal character at the front is consumed from the base reader. At end of stream
        /// the base Peek and Read both give -1, the loop stops, and -1 is returned.
        /// </summary>
        public override int Peek()
        {
            int c;
            do
            {
                c = base.Peek();
                if (IsLegalXmlChar(c))
                {
                    return c;
                }
            }
            while (base.Read() != -1);
            return c;
        }


        /// <summary>
        /// Fills the buffer one filtered character at a time and returns a short count only when
        /// the stream ends.
        /// </summary>
        public override int Read(char[] buffer, int index, int count)
        {
            if (buffer == null)
                throw new ArgumentNullException("buffer");
            if (index < 0)
                throw new ArgumentOutOfRangeException("index");
            if (count < 0)
                throw new ArgumentOutOfRangeException("count");
            if (buffer.Length - index < count)
                throw new ArgumentException();

            int i = 0;
            do
            {
                int c = Read();
                if (c == -1)
                    return i;
                buffer[index + i++] = (char)c;
            }
            while (i < count);
            return i;
        }

        /// <summary>
        /// Calls Read repeatedly until count characters are read or a call returns 0.
        /// </summary>
        public override int ReadBlock(char[] buffer, int index, int count)
        {
            int i;
            int num = 0;
            do
            {
                num += i = Read(buffer, index + num, count - num);
            }
            while (i > 0 && num < count);

            return num;
        }

        /// <summary>
        /// A line ends at "\n", "\r" or "\r\n"; the Peek call lets the "\n" of a pair be consumed
        /// together with its "\r". At end of stream, text read so far is returned, and null only
        /// when nothing was read.
        /// </summary>
        public override string ReadLine()
        {
            var sb = new StringBuilder();

            while (true)
            {
                var c = Read();

                switch (c)
                {
                    case -1:
                        return sb.Length > 0 ? sb.ToString() : null;
                    case 10:
                    case 13:
                        if (c == 13 && (char)Peek() == 10)
                            Read();
                        return sb.ToString();
                    default:
                        sb.Append((char)c);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads in 4096-character chunks until Read returns 0; an empty stream yields an empty
        /// string.
        /// </summary>
        public override string ReadToEnd()
        {
            const int bufferLen = 4096;
            int len = bufferLen;
            char[] buffer = new char[bufferLen];
            var sb = new StringBuilder(bufferLen);
            while ((len = Read(buffer, 0, buffer.Length)) != 0)
            {
                sb.Append(buffer, 0, len);
            }
            return sb.ToString();
        }
    }
}
