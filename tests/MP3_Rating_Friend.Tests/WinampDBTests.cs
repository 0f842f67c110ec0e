/*
 * Each test works on its own copy of the sample library, changes it through WinampDB, writes it
 * and opens a new WinampDB on the folder to see what was stored. Other tests check the layout of
 * Main.IDX, check that a failed write leaves Main.DAT as it was, and check the messages given for
 * damaged files.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace MP3_Rating_Friend.Tests
{
    public class WinampDBTests
    {
        /// <summary>
        /// Builds the same line format as the program's listing, without the item number.
        /// </summary>
        private static string[] items(WinampDB winampDB)
        {
            string[] lines = new string[winampDB.Count];
            for (int i = 0; i < winampDB.Count; i++)
            {
                lines[i] = winampDB.getTitle(i) + " | " + winampDB.getFilename(i) + " | " + winampDB.getRating(i);
            }
            return lines;
        }

        [Fact]
        public void setRatingIsWrittenAndMainIdxListsTheItemsByFilename()
        {
            string folder = SampleLibrary.copy();
            WinampDB winampDB = new WinampDB(folder);
            winampDB.setRating(0, 1);
            Assert.True(winampDB.writeWinampDatabase());

            Assert.Equal(new[]
            {
                "Zebra Song | C:\\Music\\Zebra Song.mp3 | 1",
                "Apple Tree | C:\\Music\\apple tree.mp3 | 5",
                "Moonlight | C:\\Music\\Moonlight.mp3 | ",
                "Blue Sky | C:\\Music\\Blue Sky.mp3 | 1",
            }, items(new WinampDB(folder)));

            // Main.IDX: 16 header bytes, 6 entries by position, 4 bytes, 6 entries by filename.
            // Each list names the row's place in the other list; rows 0 and 1 are the dummies.
            byte[] index = File.ReadAllBytes(Path.Combine(folder, "main.idx"));
            // Reads the k-th 32-bit word after the 16-byte header.
            Func<int, uint> entry = k => BitConverter.ToUInt32(index, 16 + 4 * k);
            // Six entries: the four items after the two dummy rows.
            Assert.Equal(6, BitConverter.ToInt32(index, 8));
            Assert.Equal(16 + 6 * 8 + 4 + 6 * 8, index.Length);
            // Items 0 to 3 sit in rows 2 to 5. With case ignored, "apple tree" comes first, though
            // ordinal order would put it last.
            uint[] rowsByFilename = { 3, 5, 4, 2 }; // apple tree, Blue Sky, Moonlight, Zebra Song
            for (int rank = 0; rank < 4; rank++)
            {
                uint row = rowsByFilename[rank];
                // The second list starts at word 13, after the 12 words of the first list and one
                // spacer word. At rank 0, apple tree (row 3) has words 17 and 18, and word 18 must
                // hold 3.
                Assert.Equal(row, entry(13 + 2 * (rank + 2) + 1));
                // Both lists give the same Main.DAT position for a row; here word 17 is checked
                // against word 6.
                Assert.Equal(entry(2 * (int)row), entry(13 + 2 * (rank + 2)));
                // The first list points back: word 7 must hold 2, the place of apple tree in the
                // second list.
                Assert.Equal((uint)rank + 2, entry(2 * (int)row + 1));
            }
        }

        [Fact]
        public void setRatingStoresTheRatingOfARecordThatEndsBeforeTheRatingColumn()
        {
            string folder = SampleLibrary.copy();
            string dat = Path.Combine(folder, "main.dat");
            // Moonlight's artist field starts at 631; a next-field link of 0 ends its record there,
            // an item never rated or played
            byte[] data = File.ReadAllBytes(dat);
            Array.Clear(data, 631 + 6, 4);
            File.WriteAllBytes(dat, data);

            WinampDB winampDB = new WinampDB(folder);
            // A record with no rating field reads as empty, so setRating must add the field for
            // the reopened item to show 4.
            Assert.Equal("", winampDB.getRating(2));
            winampDB.setRating(2, 4);
            winampDB.writeWinampDatabase();
            Assert.Equal("Moonlight | C:\\Music\\Moonlight.mp3 | 4", items(new WinampDB(folder))[2]);
        }

        [Fact]
        public void aMainIdxThatCannotBeOpenedLeavesMainDatAsItWas()
        {
            string folder = SampleLibrary.copy();
            string dat = Path.Combine(folder, "main.dat");
            byte[] data = File.ReadAllBytes(dat);
            WinampDB winampDB = new WinampDB(folder);
            winampDB.setRating(0, 1);
            // Holding Main.IDX open without sharing makes writeWinampDatabase fail to open it.
            using (File.Open(Path.Combine(folder, "main.idx"), FileMode.Open, FileAccess.Read, FileShare.None))
            {
                Assert.StartsWith("File \"{0}\" could not be read in or also written for Winamp. - ", Assert.Throws<Exception>(() => winampDB.writeWinampDatabase()).Message);
            }
            // the data file was closed, so it opens without sharing
            File.Open(dat, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
            // Although a rating was set, Main.DAT keeps its earlier bytes.
            Assert.Equal(data, File.ReadAllBytes(dat));
        }

        [Fact]
        public void removeAtIsWrittenAndClearEmptiesTheLibrary()
        {
            string folder = SampleLibrary.copy();
            WinampDB winampDB = new WinampDB(folder);
            // Removing item 1 drops Apple Tree, and the later items each move down one number.
            winampDB.removeAt(1);
            Assert.Equal(3, winampDB.Count);
            winampDB.writeWinampDatabase();

            Assert.Equal(new[]
            {
                "Zebra Song | C:\\Music\\Zebra Song.mp3 | 3",
                "Moonlight | C:\\Music\\Moonlight.mp3 | ",
                "Blue Sky | C:\\Music\\Blue Sky.mp3 | 1",
            }, items(new WinampDB(folder)));

            // Clear runs on the object that was already written, and an empty library written to
            // disk reopens as zero items.
            winampDB.Clear();
            Assert.Equal(0, winampDB.Count);
            winampDB.writeWinampDatabase();
            Assert.Equal(0, new WinampDB(folder).Count);
        }

        [Fact]
        public void aDamagedLibraryGivesTheMessageOfItsResource()
        {
            string folder = SampleLibrary.copy();
            string dat = Path.Combine(folder, "main.dat");
            string idx = Path.Combine(folder, "main.idx");
            byte[] data = File.ReadAllBytes(dat);

            // the column record names "ratinx" instead of "rating"
            byte[] renamed = (byte[])data.Clone();
            // Changes the last letter of the first "rating" found in the file.
            renamed[Encoding.ASCII.GetString(data).IndexOf("rating") + 5] = (byte)'x';
            File.WriteAllBytes(dat, renamed);
            Assert.Equal("Winamp Database corrupt. No writing possible.", Assert.Throws<Exception>(() => new WinampDB(folder)).Message);

            // the first field of the column record, at offset 8, gets type 2
            byte[] type2 = (byte[])data.Clone();
            type2[9] = 2;
            File.WriteAllBytes(dat, type2);
            Assert.StartsWith("File \"iTunes Music Library.xml\" could not be read.", Assert.Throws<Exception>(() => new WinampDB(folder)).Message);

            // Main.IDX ends inside its third entry
            File.WriteAllBytes(dat, data);
            byte[] index = File.ReadAllBytes(idx);
            Array.Resize(ref index, 16 + 2 * 8 + 4);
            File.WriteAllBytes(idx, index);
            Assert.StartsWith("File \"iTunes Music Library.xml\" was not written.", Assert.Throws<Exception>(() => new WinampDB(folder)).Message);
        }
    }
}
