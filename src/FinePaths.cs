/*
 * Builds fixed tool, patch data, log and output paths under the application base directory, once,
 * when the class is first used.
 */
using System;

namespace FineUI;

public class FinePaths
{
    private static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;
    public static readonly string FineTool = $@"{BaseDir}\data\fine.exe";
    public static readonly string PatcherLogs = $@"{BaseDir}\data\patcher-logs.txt";
    public static readonly string ExtraPatchFs = $@"{BaseDir}\data\extra.patchfs";
    public static readonly string ExtraPmfPatchFs = $@"{BaseDir}\data\extra-pmf.patchfs";
    public static readonly string ExtraPatchOut = $@"{BaseDir}\extra-patched.iso";
}
