/*
 * Tests that AppleAdditionalInfoBox, taken from TagLib.Mpeg4 with no alias, reads the Latin-1 text
 * that follows the four version and flags bytes of a full box in a small MP4 file. It also checks
 * that text set in memory is kept in step with the box data. The file, header and byte types come
 * through the TagLibSharp alias.
 */
extern alias TagLibSharp;

using System.IO;
using System.Text;
using TagLib.Mpeg4;
using Xunit;
using BoxHeader = TagLibSharp::TagLib.Mpeg4.BoxHeader;
using ByteVector = TagLibSharp::TagLib.ByteVector;

namespace MP3_Rating_Friend.Tests
{
    public class AppleAdditionalInfoBoxTests
    {
        /// <summary>
        /// Latin-1 gives one byte per character, so "é" is a single byte and the test can tell this
        /// text apart from UTF-8.
        /// </summary>
        private static readonly Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");

        // a box: 32-bit size, 4-byte type, then the content
        private static byte[] box(string type, byte[] content)
        {
            // The size counts the 8 header bytes as well; reversing the bytes makes it big-endian,
            // as MP4 requires, on a little-endian machine.
            byte[] size = System.BitConverter.GetBytes(8 + content.Length);
            System.Array.Reverse(size);
            return concat(size, latin1.GetBytes(type), content);
        }

        private static byte[] concat(params byte[][] parts)
        {
            MemoryStream stream = new MemoryStream();
            foreach (byte[] part in parts)
            {
                stream.Write(part, 0, part.Length);
            }
            return stream.ToArray();
        }

        [Fact]
        public void readsTheLatin1TextOfAFullBoxInAnMp4File()
        {
            byte[] mvhd = new byte[100];
            mvhd[15] = 1; // time scale 1
            byte[] head = concat(box("ftyp", latin1.GetBytes("M4A \0\0\0\0M4A ")), box("moov", box("mvhd", mvhd)));
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".m4a");
            File.WriteAllBytes(path, concat(head, box("tsse", concat(new byte[4], latin1.GetBytes("Encodé 1.0")))));

            TagLibSharp::TagLib.Mpeg4.File file = (TagLibSharp::TagLib.Mpeg4.File)TagLibSharp::TagLib.File.Create(path);
            file.Mode = TagLibSharp::TagLib.File.AccessMode.Read;
            // The header is read at head.Length, where the tsse box begins. The file is disposed
            // before the assertion, so the text must already be held by the box.
            AppleAdditionalInfoBox infoBox = new AppleAdditionalInfoBox(new BoxHeader(file, head.Length), file, null);
            file.Dispose();

            Assert.Equal("Encodé 1.0", infoBox.Text);
        }

        [Fact]
        public void textSetIsReadBackAndNullDataBecomesEmpty()
        {
            AppleAdditionalInfoBox infoBox = new AppleAdditionalInfoBox("tsse", 0, 0);
            infoBox.Text = "Encodé 1.0";
            Assert.Equal("Encodé 1.0", infoBox.Text);
            Assert.Equal(latin1.GetBytes("Encodé 1.0"), infoBox.Data.Data);

            infoBox.Data = null;
            Assert.Equal(new ByteVector(), infoBox.Data);
        }
    }
}
