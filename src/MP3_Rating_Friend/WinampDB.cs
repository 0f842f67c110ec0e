using System;
using System.Text;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MP3_Rating_Friend
{
    /// <summary>
    /// Reads the Winamp media library database, gives access to title, filename and rating
    /// of each media item and writes the database back to disk.
    /// </summary>
    public class WinampDB
    {
        /// <summary>
        /// The number of titles available.
        /// </summary>
        public int Count;

        // stores the path to the database folder
        private string folderPathWinampDB;

        // All the indices that were in Main.IDX
        private ArrayList indices = new ArrayList();

        // stores data from Main.DAT in a two-dimensional structure
        // each row presents a media item, each column (=row entry) presents a metadata field
        // row entry [n][0] stores the datatype, [n][1] the actual data
        private List<List<List<byte[]>>> matrix = new List<List<List<byte[]>>>();

        // defines which field (column) stands for which metadata field
        private int indexRating = -1;
        private int indexTitle = -1;
        private int indexFilename = -1;

        // the column in which the rating field was found while reading
        private int columnIDofRating = -1;

        /// <summary>
        /// The constructor reads Main.IDX and Main.DAT. 
        /// Main.IDX stores pointers to each row of Main.DAT.
        /// A row of Main.DAT is parsed and stored in a List.
        /// </summary>
        /// <param name="folderPathWinampDB"></param>
        public WinampDB(string folderPathWinampDB)
        {
            Count = 0;
            // Main.IDX is read first because readData walks the Main.DAT offsets that readIndices
            // collects.
            this.readIndices(folderPathWinampDB + "\\Main.idx");
            this.readData(folderPathWinampDB + "\\main.DAT");
            
            // check if these metadata fields exist in the database
            if (matrix.Count > 0)
            {
                // Row 0 is the first dummy record, and each of its fields holds a name as text.
                // The column where "rating", "filename" or "title" appears becomes that field's
                // column for every row.
                for (int i = 0; i < matrix[0].Count; i++)
                {
                    if (interpRecord(matrix[0][i]) == "rating")
                    {
                        indexRating = i;
                    }
                    if (interpRecord(matrix[0][i]) == "filename")
                    {
                        indexFilename = i;
                    }
                    if (interpRecord(matrix[0][i]) == "title")
                    {
                        indexTitle = i;
                    }
                }
            }
            // Only a non-empty database that lacks one of the three columns is rejected. An empty
            // one keeps the -1 indices.
            if (indexRating == -1 || indexTitle == -1 || indexFilename == -1)
            {
                if (matrix.Count > 0)
                {
                    throw new Exception(Properties.Resources.winampdbcorrupt);
                }
            }
            // store the foldername
            this.folderPathWinampDB = folderPathWinampDB;
            
            // matrix.count is reduced by 2, because in the database there are two media items which serve as empty dummies
            Count = matrix.Count - 2;
        }

        /// <summary>
        /// This private method reads the indexfile Main.IDX in the Winamp database folder and retrieves the file positions.
        /// </summary>
        /// <param name="fileName">Path to Main.IDX</param>
        private void readIndices(String fileName)
        {
            indices.Clear();
            // File.Open runs before the try, so a missing file surfaces as the plain IO exception
            // without the errormainidx text.
            BinaryReader reader = new BinaryReader(File.Open(fileName, FileMode.Open));
            try
            {
                // Header layout: 8 ident bytes, a 32-bit entry count, 4 unused bytes, then count
                // pairs of 32-bit values (offset into Main.DAT, second value).
                reader.ReadBytes(8); // skip ID (NDEINDEX)
                
                int indices_count = reader.ReadInt32();
                
                reader.ReadUInt32(); // skip empty space;

                // Only the first list of count entries is read. The by-filename list that follows
                // it in the file is ignored, since writeWinampDatabase rebuilds it.
                for (int i = 0; i < indices_count; i++)
                {
                    uint[] buffer = new uint[2];
                    buffer[0] = reader.ReadUInt32();  // read first entry of an index - position of database element
                    buffer[1] = reader.ReadUInt32();  // read second entry of an index
                    indices.Add(buffer);
                }
            }
            catch (Exception exception)
            {
                // Cleared so that no partial offset list survives a short or damaged file.
                indices.Clear();
                throw new Exception(Properties.Resources.errormainidx + " - " + exception.Message);
            }
            finally
            {
                reader.Close();
            }
        }

        /// <summary>
        /// Writes the changes to the Winamp database back to disk by replacing the files Main.IDX and Main.DAT.
        /// </summary>
        /// <returns>true if no exception was met</returns>
        public bool writeWinampDatabase()
        {
            byte[] winampIndexIdent = new byte[] { 78, 68, 69, 73, 78, 68, 69, 88 }; // "NDEINDEX"
            byte[] winampTableIdent = new byte[] { 78, 68, 69, 84, 65, 66, 76, 69 }; // "NDETABLE"

            string filenameWinampDB = folderPathWinampDB + "\\main.dat";
            string filenameWinampIndex = folderPathWinampDB + "\\main.idx";
            
            bool success = false;

            uint posRecord;

            // Main.DAT is emptied only once Main.IDX is open, so a Main.IDX that cannot be opened
            // leaves both files as they were.
            BinaryWriter writerData = new BinaryWriter(File.Open(filenameWinampDB, FileMode.OpenOrCreate));
            BinaryWriter writerIndicies = null;

            List<IndexDBElement> indiciesByPosition = new List<IndexDBElement>();
            List<IndexDBElement> indiciesByFilename = new List<IndexDBElement>();

            uint indiciesByPositionOffset = 0;    // offset within Main.DAT of the first dummy record
            uint indiciesByFilenameOffset = 0;    // offset within Main.DAT of the second dummy record
            
            int indiciesByPosition_reserved = 0;  // index of the first dummy record
            int indiciesByFilename_reserved = 0;  // index of the second dummy record
            
            try
            {
                writerIndicies = new BinaryWriter(File.Open(filenameWinampIndex, FileMode.Create));
                writerData.BaseStream.SetLength(0);

                // Main.IDX as written: ident, count, 4 bytes, then two lists of count entries of 8
                // bytes each, separated by 4 zero bytes.
                writerIndicies.Write(winampIndexIdent); // NDEINDEX (Ident), 1
                // The count includes the two dummy rows, matching the entries per list: two dummy
                // entries plus one per remaining row. With 10 rows the count is 10 and each list
                // takes 80 bytes.
                writerIndicies.Write(matrix.Count); // Index count, 2

                // 3
                byte[] pointerSection = new byte[] {0xFF, 0, 0, 0 };
                writerIndicies.Write(pointerSection);
                // 4 header of Main.DAT
                writerData.Write(winampTableIdent); 
                
                // analayze all records within a database
                for (int i = 0; i < matrix.Count; i++)
                {
                    // Start offset of this record's first field, which is what the index entries
                    // point to.
                    posRecord = Convert.ToUInt32(writerData.BaseStream.Position);
                    
                    if (i == 0) // first dummy record
                    {
                        indiciesByPositionOffset = posRecord;
                        indiciesByPosition_reserved = i;
                    }
                    else if (i == 1) // second dummy record
                    {
                        indiciesByFilenameOffset = posRecord;
                        indiciesByFilename_reserved = i;
                    }
                    else if (i > 1) // normal database record
                    {
                        // store in list indiciesByPosition
                        indiciesByPosition.Add(new IndexDBElement(posRecord, (uint)i, interpRecord(matrix[i][this.indexFilename])));
                    }

                    uint posLastField = 0;
                    
                    // Row 1 is always written from this fixed block, never from matrix[1].
                    // readData stores that row as null, because its index entry carries 1 as the
                    // second value.
                    if (i == 1) // write static / empty record data for the second dummy record
                    {
                        byte[] staticRecord = new byte[] {0xff,1,0x0d,0,0,0,0x84,  // empty dummy record
                                                        3,0,0,0,0,
                                                        0,0,
                                                        0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
                                                        4,
                                                        0x4e,0x6f,0x6e,0x65,0,
                                                        
                                                        1,
                                                        0x11,0,0,0,
                                                        0,0,0,0,
                                                        0x69 ,0x03 ,0,0,0,0,0,0,
                    
                                                        0xC  ,0,0,0,
                                                        8
                                                        ,0x66,0x69,0x6c,0x65,0x6e,0x61,0x6d,0x65   // "filename"
                        };
                        writerData.Write(staticRecord);

                    }
                    else
                    {
                        for (int j = 0; j < matrix[i].Count; j++)
                        {
                            if (matrix[i][j] != null)
                            {
                                // 5.1  fieldindex : 0,1,2,3,...
                                byte fieldindex = Convert.ToByte(j);
                                // Each field gets a 14-byte header: column byte, type byte, 32-bit
                                // data length, 32-bit next-field offset, 32-bit previous-field
                                // offset.
                                writerData.Write(fieldindex);

                                // 5.2 fieldType : types 0,3,4,12 seem to cover all necessary cases
                                byte fieldType = matrix[i][j][0][0];
                                writerData.Write(fieldType);

                                // 5.3 length of field data
                                UInt32 dataLength = Convert.ToUInt32(matrix[i][j][1].Length);
                                // After this write the stream is 6 bytes past the field start, so
                                // the next pointer becomes start + 14 + data length. A field at
                                // 100 with 20 data bytes gives 134.
                                writerData.Write(dataLength);

                                /*
                                 * * our field begins with 
                                 * 
                                 * typeindex, e.g. title = 0
                                 * type, e.g 0x03 - two ints and a Unicode string are following
                                 * the length of the total data area following
                                 * 
                                 * * our field continues with
                                 * 
                                 * - position of the next field
                                 * - position of the previous field
                                 */

                                // next field = current position minus 6 plus header size 14 plus size of data
                                uint posNextField = (UInt32)writerData.BaseStream.Position - 6 + 14 + dataLength;

                                // 5.4 position to next record field
                                writerData.Write(posNextField);
                                
                                // 5.5 position of the previous field
                                writerData.Write(posLastField);

                                // remember the position of this field for the next one
                                posLastField = Convert.ToUInt32(writerData.BaseStream.Position) - 14;

                                
                                // 5.6 write databytes of actual field
                                writerData.Write(matrix[i][j][1]);
                            }

                            // Runs on the last column even when that column is null, so the patch
                            // always targets the last field actually written.
                            if (j == matrix[i].Count - 1)
                            {
                                // set field of pointer to next field of the last field
                                long bkup_curpos = writerData.BaseStream.Position;

                                // navigate to the next-field pointer of the last field
                                writerData.BaseStream.Position = posLastField + 6;
                                // write NULL to terminate navigation
                                writerData.Write(0); 

                                // switch back to current position within stream
                                writerData.BaseStream.Position = bkup_curpos; 
                            }
                        }
                    }
                }
                // Generate Main.IDX
                // 6.1 in Main.IDX: Create a second list ordered by filename
                foreach (IndexDBElement db in indiciesByPosition)
                {
                    indiciesByFilename.Add(new IndexDBElement(db));
                }
                // 6.2 Sort the list
                indiciesByFilename.Sort(new IndexDBElement.FilenameComparer());

                // check with the metadata of every row where the row in list ordered by filename should be
                uint row_byfile = 0, row_bypos = 0;
                bool positionfound = false;
                foreach (IndexDBElement row_outer_bypos in indiciesByPosition)
                {
                    row_byfile = 0;
                    positionfound = false;
                    foreach (IndexDBElement rows_byfile in indiciesByFilename)
                    {
                        // Records are matched by their Main.DAT offset. The stored index is the
                        // filename rank plus 2, because slots 0 and 1 belong to the dummies, so
                        // the first name in order gets 2.
                        if (row_outer_bypos.getpos() == rows_byfile.getpos())
                        {
                            // note in list by position where the row should be in the list by filename
                            row_outer_bypos.setindex(row_byfile + 2);
                            // note the same for the current row of the list by position
                            indiciesByPosition[(int)row_bypos].setindex(row_byfile + 2);
                            positionfound = true;
                            break;
                        }
                        row_byfile++;
                    }
                    row_bypos++;
                    // A missing match is only detected for the last element of indiciesByPosition.
                    if (row_bypos == indiciesByPosition.Count && positionfound == false)
                    {
                        throw new Exception(Properties.Resources.error);
                    }
                }

                // 7.1 separator between the two lists within Main.IDX
                byte[] space = new byte[] { 00, 00, 00, 00 };

                // 7.2 write the dummy records at the beginning of the list
                writerIndicies.Write(indiciesByPositionOffset);
                // Written as 32-bit ints, the same width as the second value of every other entry.
                writerIndicies.Write(indiciesByPosition_reserved); // indiciesByPosition_reserved = 0	
                writerIndicies.Write(indiciesByFilenameOffset);
                writerIndicies.Write(indiciesByFilename_reserved); // indiciesByFilename_reserved = 1	

                // 7.3 write the list of indicies by position
                foreach (IndexDBElement db in indiciesByPosition)
                {
                    writerIndicies.Write(db.getpos());
                    writerIndicies.Write(db.getindex());
                }
                // 7.4 write additional space
                writerIndicies.Write(space);
                
                // 7.5 write the list of indicies by filename
                writerIndicies.Write(indiciesByPositionOffset);                 
                // The by-filename list starts with the same two dummy entries as the by-position
                // list.
                writerIndicies.Write(indiciesByPosition_reserved); 
                writerIndicies.Write(indiciesByFilenameOffset);         
                writerIndicies.Write(indiciesByFilename_reserved); 

                foreach (IndexDBElement db in indiciesByFilename)
                {
                    writerIndicies.Write(db.getpos());
                    writerIndicies.Write(db.getindex());
                }

                // writing 0 at the end of the data file
                writerData.Write(0);
                success = true;
            }
            catch (Exception exception)
            {
                success = false;
                throw new Exception(Properties.Resources.errorwritewinampdb + " - " + exception.Message);
            }
            finally
            {
                writerData.Close();
                if (writerIndicies != null)
                {
                    writerIndicies.Close();
                }
            }

            // Reached only with success set to true, since every failure leaves by an exception.
            return success;
        }

        /// <summary>
        /// This private method reads the datafile Main.DAT in the Winamp database folder and copies its data
        /// stored at the file locations in member variable 'indices'.
        /// The fields/metadata of one media file are stored within one row of the matrix.
        /// </summary>
        /// <param name="fileName">Path to Main.DAT</param>
        private void readData(String fileName)
        {
            List<List<byte[]>> media_library_row = new List<List<byte[]>>();
            List<byte[]> fields_matrix = new List<byte[]>();

            this.matrix.Clear();

            // As in readIndices, a failure to open the file is not wrapped in the errormaindat
            // message.
            BinaryReader reader = new BinaryReader(File.Open(fileName, FileMode.Open));
            try
            {
                // run through all index entries read from Main.IDX to parse large Main.DAT by respective positions
                foreach (uint[] pos in indices)
                {
                    // The first value of an index entry is the offset of the record's first field.
                    uint source = pos[0];
                    while (true)
                    {
                        // An entry whose second value is 1 gets a null row, which keeps row
                        // numbers aligned with index entries.
                        if (pos[1] == 1)
                        {
                            this.matrix.Add(null);
                            break; // no record found
                        }

                        // Fields of one record are chained by offsets rather than assumed to be
                        // contiguous, so each one is reached by seeking.
                        reader.BaseStream.Seek(source, SeekOrigin.Begin);

                        // Reads the same 14-byte field header that writeWinampDatabase produces.
                        int element = reader.ReadByte();
                        byte[] type = reader.ReadBytes(1);
                        // Read out length of data field
                        int size = reader.ReadInt32();
                        // position of the next field of this record, 0 for the last field
                        UInt32 next_rec_link = reader.ReadUInt32();
                        
                        // skip position of the previous field
                        reader.ReadInt32();

                        // Read out the actual metadata in byte array representation
                        byte[] data = reader.ReadBytes(size);

                        // The exception carries no message, so the wrapped text below ends with an
                        // empty message part.
                        if (type[0] == 2) // field type 2 is not supported -> exit
                        {
                            throw new Exception();
                        }

                        // This while loop adds null references to the matrix row, up to a column count defined within the field / element counter. 
                        // This is necessary since not all database records have all fields and due to that entries in row can skipped. 
                        while (media_library_row.Count <= element)
                        {
                            // The field's column byte is its column number, so the row is padded
                            // with nulls up to that column. Row lengths therefore differ: a row
                            // ends at its highest column present.
                            media_library_row.Add(null);
                        }
                        // Generate a field metadata list, containing the field's data type in the first entry
                        // and the actual metadata in the second entry.
                        fields_matrix = new List<byte[]>();
                        fields_matrix.Add(type);
                        fields_matrix.Add(data);
                        
                        // insert field matrix into row field metadata column list
                        media_library_row[element] = fields_matrix;

                        // check where the rating of the media item is stored
                        string metaValue = interpRecord(fields_matrix);

                        if (metaValue == "rating")
                        {
                            columnIDofRating = element;
                        }

                        // A next link of 0 ends the record. writeWinampDatabase patches this value
                        // into each record's last field.
                        if (next_rec_link == 0)
                        {
                            // store entire row filled with metadata fields 
                            this.matrix.Add(media_library_row);
                            media_library_row = new List<List<byte[]>>();
                            break;
                        }
                        source = next_rec_link;
                    }
                }
            }
            catch (Exception exception)
            {
                throw new Exception(Properties.Resources.errormaindat + " - " + exception.Message);
            }
            finally
            {
                reader.Close();
            }
        }

        /// <summary>
        /// Interprets a record stored in the Winamp database regarding the metadata's data format.
        /// There are four data formats that are handled in this application.
        /// <table>
        /// <tr><td>0</td> <td>a 3-byte header, followed by text in the default encoding.</td></tr>
        /// <tr><td>3</td> <td>a 4-byte header, followed by unicode text data.</td></tr>
        /// <tr><td>4</td> <td>a 32-bit integer.</td></tr>
        /// <tr><td>12</td><td>a 4-byte header, followed by unicode text data.</td></tr>
        /// </table>
        /// </summary>
        /// <param name="field">The field of a media item containing entry[0] describing the format type and entry[1] containing the actual meta data.</param>
        /// <returns></returns>
        private string interpRecord(List<byte[]> field)
        {
            byte[] temp;
            string output = "";

            // Null columns come from padding or from records that lack the field. getTitle,
            // getFilename and getRating return "" for them.
            if (field == null)
            {
                return "";
            }

            switch (field[0][0])
            {
                // Data shorter than the 3-byte header makes the array size negative, and new
                // byte[] then throws OverflowException.
                case 0: {

                    // temporarily stores the metadata without the header
                    temp = new byte[field[1].Length - 3];

                    // copy from position 3 until the end
                    Array.Copy(field[1], 3, temp, 0, field[1].Length - 3);

                    output = Encoding.Default.GetString(temp); 
                    break; 
                }
                case 3: // String Tag Data format
                // Both types are decoded as UTF-16 little-endian after a 4-byte header.
                case 12: {
                    temp = new byte[field[1].Length - 4];
                    Array.Copy(field[1], 4, temp, 0, field[1].Length - 4);
                    output = System.Text.Encoding.Unicode.GetString(temp);
                    break;
                }
                // Only the first 4 bytes are used, in machine byte order.
                case 4: {
                    output = BitConverter.ToInt32(field[1],0).ToString();
                    break;
                }
            }

            // Any other type yields "".
            return output;
        }

        /// <summary>
        /// Retruns the title of a specific media item (i.e. record within the Winamp database)
        /// </summary>
        /// <param name="index">Record index of a media item</param>
        /// <returns>Title of media item</returns>
        public string getTitle(int index)
        {
            // Public index n maps to matrix row n + 2 because rows 0 and 1 are the dummies. Valid
            // range is 0 to Count - 1.
            return interpRecord(matrix[index + 2][indexTitle]);
        }

        /// <summary>
        /// Retruns the filename of a specific media item (i.e. record within the Winamp database)
        /// </summary>
        /// <param name="index">Record index of a media item</param>
        /// <returns>Filename of media item</returns>
        public string getFilename(int index)
        {
            return interpRecord(matrix[index + 2][indexFilename]);
        }

        /// <summary>
        /// Retruns the rating of a specific media item (i.e. record within the Winamp database)
        /// </summary>
        /// <param name="index">Record index of a media item</param>
        /// <returns>Rating of media item</returns>
        public string getRating(int index)
        {
            // A row ends at its highest column present, so an unrated item's row may stop before
            // the rating column.
            return this.interpRecord(matrix[index + 2].Count > indexRating ? matrix[index + 2][indexRating] : null);
        }

        /// <summary>
        /// Sets rating of a specific media item (i.e. record within the Winamp database)
        /// </summary>
        /// <param name="index">Record index of a media item</param>
        /// <param name="rating">Rating of media item</param>
        public void setRating(int index, int rating)
        {
            List<byte[]> fieldInfo = new List<byte[]>();
            byte[] type = new byte[] { 4 };
            // Convert.ToByte throws OverflowException outside 0–255. Rating 3 gives bytes 3,0,0,0,
            // which interpRecord reads back as "3".
            byte[] data = new byte[] { Convert.ToByte(rating), 0, 0, 0 };
            fieldInfo.Add(type);
            fieldInfo.Add(data);
            // A row that ends before the rating column is padded with nulls up to it, as readData
            // pads rows.
            while (matrix[index + 2].Count <= indexRating)
            {
                matrix[index + 2].Add(null);
            }
            matrix[index + 2][indexRating] = fieldInfo;
        }

        /// <summary>
        /// Removes an elment from the media library (database).
        /// </summary>
        /// <param name="index">Index of media item to be removed</param>
        public void removeAt(int index)
        {
            // Later items shift down by one, so indices held from before the call point at the
            // next item.
            matrix.RemoveAt(index + 2);
            Count--;
        }

        /// <summary>
        /// Wipes out all media items within the database.
        /// </summary>
        public void Clear()
        {
            // The column record and the second dummy record (rows 0 and 1) stay.
            if (matrix.Count > 2)
            {
                matrix.RemoveRange(2, matrix.Count - 2);
            }
            Count = 0;
        }
    }
}
