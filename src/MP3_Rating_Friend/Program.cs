using System;

namespace MP3_Rating_Friend
{
    /// <summary>
    /// Starts the program on a Winamp media library.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Lists the media items of the library in the folder given first. Further arguments come in
        /// pairs of item number and rating: each is set, the library is written back and listed again.
        /// </summary>
        /// <param name="args">The folder of the library, then pairs of item number and rating</param>
        public static void Main(string[] args)
        {
            try
            {
                WinampDB winampDB = new WinampDB(args[0]);
                list(winampDB);
                if (args.Length > 1)
                {
                    for (int i = 1; i < args.Length; i += 2)
                    {
                        winampDB.setRating(int.Parse(args[i]), int.Parse(args[i + 1]));
                    }
                    winampDB.writeWinampDatabase();
                    list(winampDB);
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
                Environment.ExitCode = 1;
            }
        }

        // prints one line per media item: number, title, filename and rating
        private static void list(WinampDB winampDB)
        {
            for (int i = 0; i < winampDB.Count; i++)
            {
                Console.WriteLine(i + ": " + winampDB.getTitle(i) + " | " + winampDB.getFilename(i) + " | " + winampDB.getRating(i));
            }
        }
    }
}
