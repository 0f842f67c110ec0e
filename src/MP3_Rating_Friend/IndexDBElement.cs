using System;
using System.Collections.Generic;

namespace MP3_Rating_Friend
{
    /// <summary>
    /// An entry of Main.IDX: the position of a record within Main.DAT, the index written beside it
    /// and the filename of the record, by which the second list of Main.IDX is ordered.
    /// </summary>
    public class IndexDBElement
    {
        // position of the record within Main.DAT
        private uint pos;

        // the value written beside the position in Main.IDX
        private uint index;

        // filename of the media item stored in the record
        private string filename;

        /// <summary>
        /// Creates an entry for a record of Main.DAT.
        /// </summary>
        /// <param name="pos">Position of the record within Main.DAT</param>
        /// <param name="index">Value written beside the position in Main.IDX</param>
        /// <param name="filename">Filename of the media item</param>
        public IndexDBElement(uint pos, uint index, string filename)
        {
            this.pos = pos;
            this.index = index;
            this.filename = filename;
        }

        /// <summary>
        /// Creates a separate copy of an entry.
        /// </summary>
        /// <param name="element">The entry to be copied</param>
        public IndexDBElement(IndexDBElement element) : this(element.pos, element.index, element.filename)
        {
        }

        /// <summary>
        /// Returns the position of the record within Main.DAT.
        /// </summary>
        public uint getpos()
        {
            return pos;
        }

        /// <summary>
        /// Returns the value written beside the position in Main.IDX.
        /// </summary>
        public uint getindex()
        {
            return index;
        }

        /// <summary>
        /// Sets the value written beside the position in Main.IDX.
        /// </summary>
        /// <param name="index">The new value</param>
        public void setindex(uint index)
        {
            this.index = index;
        }

        /// <summary>
        /// Orders entries by filename, ignoring case as Windows file names do.
        /// </summary>
        public class FilenameComparer : IComparer<IndexDBElement>
        {
            /// <summary>
            /// Compares the filenames of two entries.
            /// </summary>
            public int Compare(IndexDBElement x, IndexDBElement y)
            {
                return String.Compare(x.filename, y.filename, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
