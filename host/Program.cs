// The host's start: builds the scene, then reads commands (one a line) from the file named by the first
// argument or from standard input, runs the frames they ask for, and quits at the end of input.
using System;
using System.IO;

namespace DrainPlan.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            using var input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
            var session = new Session(Console.Out);
            string line;
            while (!session.Ended && (line = input.ReadLine()) != null)
                session.Run(line);
            session.Quit();
            return 0;
        }
    }
}
