/*
 * Runs Program.Main on a fresh copy of the sample library and compares what it prints to the
 * console. It checks that a rating given on the command line is written and shown by a later run,
 * and that a bad argument prints the message and sets exit code 1.
 */
using System;
using System.IO;
using Xunit;

namespace MP3_Rating_Friend.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Console.SetOut is process-wide, so the old writer is put back even if Main throws; line
        /// endings become "\n" for the comparison.
        /// </summary>
        private static string run(params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Program.Main(args);
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString().Replace("\r\n", "\n");
        }

        [Fact]
        public void listsTheLibraryThenWritesARatingThatTheNextRunShows()
        {
            string folder = SampleLibrary.copy();
            string before = "0: Zebra Song | C:\\Music\\Zebra Song.mp3 | 3\n"
                          + "1: Apple Tree | C:\\Music\\apple tree.mp3 | 5\n"
                          + "2: Moonlight | C:\\Music\\Moonlight.mp3 | \n"
                          + "3: Blue Sky | C:\\Music\\Blue Sky.mp3 | 1\n";
            string after = before.Replace("Moonlight.mp3 | ", "Moonlight.mp3 | 4");

            Assert.Equal(before + after, run(folder, "2", "4"));
            Assert.Equal(after, run(folder));
        }

        [Fact]
        public void printsTheErrorAndSetsExitCode1()
        {
            string folder = SampleLibrary.copy();
            try
            {
                // "two" fails int.Parse after the first listing, so the output ends with the last
                // item's line and then the parse message.
                Assert.EndsWith("| 1\nInput string was not in a correct format.\n", run(folder, "two", "4"));
                Assert.Equal(1, Environment.ExitCode);
            }
            finally
            {
                Environment.ExitCode = 0;
            }
        }
    }
}
