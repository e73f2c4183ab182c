/*
 * Builds a byte table once, in the static constructor, from an embedded resource whose name is
 * stored Base64-encoded, decoding the resource through ResourceDecoder. Strings are then read from
 * stringData by byte offset.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace ResourceStrings
{
    internal class StringTable
    {
        internal static readonly byte[] stringData;

        static StringTable()
        {
            if (stringData == null)
            {
                //   Name of the embedded resource holding the table
                string resourceName = "Z2xvYmFscmVwb3J0cyQ=";
                byte[] nameBytes = Convert.FromBase64String(resourceName);
                resourceName = Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);

                Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                stringData = ResourceDecoder.DecodeResource(97L, resource);
            }
        }

        /// <summary>
        /// Reads a length prefix at offset, then that many bytes as UTF-16; the length counts
        /// bytes, not characters.
        /// </summary>
        internal static string GetString(int offset)
        {
            int length = 0;
            byte lead = stringData[offset];

            //   Length prefix of one, two or four bytes
            if ((lead & 0x80) == 0)
            {
                length = lead;
                offset++;
            }
            else if ((lead & 0x40) == 0)
            {
                // A lead byte with its top bit set and next bit clear means two bytes: lead 0x81
                // followed by 0x02 gives (0x01 << 8) | 0x02 = 258 bytes, which is 129 characters.
                length = (lead & 0x7F) << 8;
                length |= stringData[offset + 1];
                offset += 2;
            }
            else
            {
                // A lead byte with both top bits set means four bytes, and its low six bits are
                // the most significant ones.
                length = (lead & 0x3F) << 24;
                length |= stringData[offset + 1] << 16;
                length |= stringData[offset + 2] << 8;
                length |= stringData[offset + 3];
                offset += 4;
            }

            if (length < 1)
            {
                return string.Empty;
            }

            string value = Encoding.Unicode.GetString(stringData, offset, length);
            // Interning makes repeated reads of the same offset return the same string instance.
            return string.Intern(value);
        }
    }
}
