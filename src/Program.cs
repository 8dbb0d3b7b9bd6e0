/*
 * Takes one file path, opens the file read-only and hands the stream to a TrackmaniaTrack to
 * deserialize, then prints its info dump. Parse failures print the exception details and skip the
 * dump.
 */
using System;
using System.IO;
using au.id.solnoza.libs.libtrackmania;

namespace au.id.solnoza.apps.libtrackmaniaconsoletest
{
    class Program
    {
        static void Main(string[] args)
        {

            Console.WriteLine("libtrackmaniaConsoleTest");
            Console.WriteLine("Copyright 2006, 2008 solnoza <http://solnoza.example>");

            // Any argument count other than exactly one prints the usage line and never touches
            // the file system.
            if (args.Length == 1)
            {
                if (File.Exists(args[0]))
                {
                    // This catch also wraps ParseFile, so an exception from DumpInfo, which
                    // ParseFile does not guard, is reported as a read problem. The stream closes
                    // when the try block ends.
                    try
                    {
                        using FileStream stream = new FileStream(args[0], FileMode.Open, FileAccess.Read);
                        ParseFile(stream);
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("There was a problem trying to read the file: " + args[0]);
                    }
                }
                else
                {
                    Console.WriteLine("The file specified does not exist.");
                    return;
                }
            }
            else
            {
                Console.WriteLine("You must specify one argument, the file to dump information about.");
            }
        }

        private static void ParseFile(FileStream stream)
        {
            TrackmaniaTrack track = new TrackmaniaTrack();

            try
            {
                // A failure returns before DumpInfo, so a partly read track is never printed.
                track.Deserialize(stream);
            }
            catch (Exception ex)
            {
                Console.WriteLine("There was an error parsing the file.");
                Console.WriteLine();
                Console.WriteLine(ex.GetType().ToString() + ": " + ex.Message);
                Console.WriteLine("Trackback:");
                Console.WriteLine(ex.StackTrace);
                return;
            }

            Console.WriteLine(track.DumpInfo());
        }
    }
}
