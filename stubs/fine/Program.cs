// Stand-in for the outside patcher data/fine.exe, which can't be had here. It checks its arguments
// and the input's ISO 9660 header, then copies the input to the output, reporting progress the way
// the window reads it. It applies no patch.
using System;
using System.IO;
using System.Linq;

namespace FineStub;

/// <summary>
/// Called as fine "patchfs" "input" "output" [--useMaestro] [--useMeltryllis] [--useLowResRuby];
/// exits 0 when the output is written and 1 on any error, logging to patcher-logs.txt beside itself.
/// </summary>
public static class Program
{
    private static StreamWriter log;

    public static int Main(string[] args)
    {
        // Written anew on each run, since the window's error message sends the user there.
        using (log = new StreamWriter(Path.Combine(AppContext.BaseDirectory, "patcher-logs.txt"), false))
        {
            var options = args.Skip(3).ToArray();
            log.WriteLine("Options: " + (options.Length > 0 ? string.Join(" ", options) : "none"));
            if (args.Length < 3)
            {
                return Fail("Usage: fine <patchfs> <input> <output> [--useMaestro] [--useMeltryllis] [--useLowResRuby]");
            }
            if (!File.Exists(args[0]))
            {
                return Fail($"Patch file not found: {args[0]}");
            }
            if (!File.Exists(args[1]))
            {
                return Fail($"Input not found: {args[1]}");
            }

            using (var input = File.OpenRead(args[1]))
            {
                if (!IsIso9660(input))
                {
                    return Fail($"Input is not an ISO 9660 image: {args[1]}");
                }
                input.Position = 0;
                using (var output = File.Create(args[2]))
                {
                    var buffer = new byte[1 << 20];
                    long copied = 0;
                    var lastPercent = -1;
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        copied += read;
                        var percent = (int)(copied * 100 / input.Length);
                        if (percent != lastPercent)
                        {
                            lastPercent = percent;
                            Print($"Total progress: {percent}% done");
                        }
                    }
                }
            }
        }
        return 0;
    }

    // The primary volume descriptor starts at sector 16 (byte 32768); its identifier follows its type byte.
    private static bool IsIso9660(FileStream input)
    {
        if (input.Length < 32774)
        {
            return false;
        }
        var identifier = new byte[5];
        input.Position = 32769;
        input.ReadExactly(identifier);
        return identifier.SequenceEqual("CD001"u8.ToArray());
    }

    private static void Print(string line)
    {
        Console.WriteLine(line);
        log.WriteLine(line);
    }

    private static int Fail(string message)
    {
        Console.Error.WriteLine(message);
        log.WriteLine(message);
        return 1;
    }
}
