/*
 * Runs an external patch tool as a hidden child process and reports its progress and exit code
 * back to the WPF UI thread. The constructor builds the argument string, hooks the handlers and
 * starts the process at once, so building the object starts the patch. Standard output and error
 * share one handler that looks for progress lines. Both callbacks are marshalled through the
 * application dispatcher.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace FineUI;

public class Fine
{
    public delegate void Finished(int exitCode);

    public delegate void Progress(int progress);

    private readonly Finished finishedListener;

    private readonly Progress progressListener;

    private Process process;

    public Fine(string fineTool, string patchFs, string input, string output, bool useMaestro, bool useMeltryllis,
        bool useLowResRuby, Progress progressListener,
        Finished finishedListener)
    {
        this.progressListener = progressListener;
        this.finishedListener = finishedListener;
        process = new Process();
        process.StartInfo.FileName = fineTool;
        // Each path is wrapped in double quotes so that paths with spaces stay single arguments.
        var arguments = $"\"{patchFs}\" \"{input}\" \"{output}\"";
        if (useMaestro) arguments += " --useMaestro";
        if (useMeltryllis) arguments += " --useMeltryllis";
        if (useLowResRuby) arguments += " --useLowResRuby";

        process.StartInfo.Arguments = arguments;
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.RedirectStandardOutput = true;
        process.StartInfo.RedirectStandardError = true;
        process.StartInfo.CreateNoWindow = true;

        // The Exited event is raised only while this is true.
        process.EnableRaisingEvents = true;
        process.OutputDataReceived += OutputHandler;
        process.ErrorDataReceived += OutputHandler;
        process.Exited += (sender, args) =>
        {
            // Invoke blocks this event thread until the listener has run, so the exit code is read
            // before Dispose.
            Application.Current.Dispatcher.Invoke(() => { finishedListener(process.ExitCode); });
            process.Dispose();
        };
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    /// <summary>
    /// Returns false when the process cannot be killed, for example because it has already exited.
    /// </summary>
    public bool Kill()
    {
        try
        {
            process.Kill();
            return true;
        }
        catch (InvalidOperationException)
        {
            return false;
        }
    }

    private void OutputHandler(object sendingProcess, DataReceivedEventArgs outLine)
    {
        if (outLine.Data != null)
        {
            var progressHeader = "Total progress:";
            if (outLine.Data.Contains(progressHeader))
            {
                // For "Total progress: 42%", splitting on the header gives " 42%" and the '%'
                // split gives " 42". If parsing fails, 0 is still reported.
                int.TryParse(outLine.Data.Split(new[] { progressHeader }, StringSplitOptions.None)[1]
                    .Split('%')[0], out var percentInt);

                Application.Current.Dispatcher.Invoke(() => { progressListener(percentInt); });
            }
        }
    }
}
