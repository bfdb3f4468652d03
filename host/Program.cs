using System;
using System.IO;
using UnityEngine;

namespace DrawDot.Host
{
    /// <summary>
    /// The start: plays the Unity player's part. Builds the scenes and prefabs, loads Home (or the Game scene in
    /// level-editor mode), then carries out typed commands, one a line, from standard input.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DrawDot");
            int? editLevel = null;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--data":
                        data = args[i + 1];
                        break;
                    case "--edit":
                        editLevel = int.Parse(args[i + 1]);
                        break;
                    default:
                        Console.Error.WriteLine("usage: DrawDot [--data DIR] [--edit LEVEL]");
                        return 2;
                }
            }

            var host = new GameHost(data, editLevel);
            host.Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var output = host.Execute(line);
                if (output.Length > 0) Console.WriteLine(output);
                if (host.HasQuit) return 0;
            }
            Application.Quit();
            return 0;
        }
    }
}
