/*
 * Code-behind for the patcher window, which takes one ISO from a file dialog or a drag and drop
 * and runs Fine on it. FineState gates the inputs, so only one patch runs at a time. After a
 * success the state stays SUCCEEDED and no new patch can start. After a failure the UI is reset so
 * another file can be tried. Closing the window kills a running patch.
 */
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace FineUI;

public partial class MainWindow : Window
{
    private Fine fine;

    public FineState State { get; private set; }

    public MainWindow()
    {
        InitializeComponent();
        // The constructor checks all three data files up front, before any patch can start.
        if (!File.Exists(FinePaths.FineTool) || !File.Exists(FinePaths.ExtraPatchFs) ||
            !File.Exists(FinePaths.ExtraPmfPatchFs))
        {
            MessageBox.Show(this, "Patch data is missing. Please check if the archive was extracted correctly.",
                "Error");
            Application.Current.Shutdown();
        }
    }

    private void MainWindow_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        SizeToContent = SizeToContent.WidthAndHeight;
    }
    
    private void Window_Drop(object sender, DragEventArgs e)
    {
        // Drops are ignored unless the window is idle.
        if (State != FineState.NOT_RAN)
        {
            return;
        }
        
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            var files = (string[])e.Data.GetData(DataFormats.FileDrop);

            if (files.Length > 0)
            {
                // Only the first dropped file is patched.
                StartPatching(files[0]);
            }
        }
    }

    private void SelectButton_Click(object sender, RoutedEventArgs e)
    {
        if (State != FineState.NOT_RAN)
        {
            return;
        }
        var openFileDialog = new OpenFileDialog();
        openFileDialog.Title = "Select Fate/Extra US ISO";
        openFileDialog.Filter = "ISO files (*.iso)|*.iso|All files (*.*)|*.*";

        if (openFileDialog.ShowDialog() == false)
            return;

        StartPatching(openFileDialog.FileName);
    }

    private void StartPatching(string inputFile)
    {
        SetUiState(true);
        // The output always goes to the same fixed path, and the second flag is always passed as
        // false.
        fine = new Fine(FinePaths.FineTool, FinePaths.ExtraPatchFs, inputFile, FinePaths.ExtraPatchOut,
            UseMaestroCheck.IsChecked.GetValueOrDefault(),
            false,
            UseLowResRubyCheck.IsChecked.GetValueOrDefault(),
            progress =>
            {
                // Fine invokes this on the UI thread, so the control can be set directly.
                ProgressBar.Value = progress;
            },
            exitCode =>
            {
                // SetUiState is not called here, so the select button stays hidden.
                if (exitCode == 0)
                {
                    State = FineState.SUCCEEDED;
                    ProgressBar.Visibility = Visibility.Hidden;
                    ProgressText.Text = "Done! ISO was saved as extra-patched.iso";

                    return;
                }

                // if patch was intentionally killed then don't show error
                if (State == FineState.KILLED)
                {
                    return;
                }

                // Resets the state to NOT_RAN, which enables input again.
                SetUiState(false);
                MessageBox.Show(this,
                    "Something went wrong while patching, you might be trying to patch wrong ISO.\n\nCheck data/patcher-logs.txt for more details.",
                    "Error");
            });
    }

    private void SetUiState(bool patchRunning)
    {
        if (patchRunning)
        {
            State = FineState.RUNNING;
            SelectButton.Visibility = Visibility.Hidden;
            ProgressBar.Visibility = Visibility.Visible;
            ProgressText.Visibility = Visibility.Visible;
        }
        else
        {
            State = FineState.NOT_RAN;
            SelectButton.Visibility = Visibility.Visible;
            ProgressBar.Visibility = Visibility.Hidden;
            ProgressText.Visibility = Visibility.Hidden;
        }
        
        UseLowResRubyCheck.IsEnabled = !patchRunning;
        UseMaestroCheck.IsEnabled = !patchRunning;
        OptionsExpander.IsEnabled = !patchRunning;
    }

    private void WindowClosing(object sender, CancelEventArgs e)
    {
        // KILLED is set only if Kill succeeds. The exit callback that follows then sees it and
        // skips the error dialog.
        if (fine != null)
        {
            if (fine.Kill())
            {
                State = FineState.KILLED;
                MessageBox.Show(this, "Patching was interrupted", "Error");
            }
        }
    }
}

/// <summary>
/// NOT_RAN and RUNNING are set by SetUiState. KILLED is set on window closing and SUCCEEDED on exit
/// code 0.
/// </summary>
public enum FineState
{
    NOT_RAN,
    RUNNING,
    KILLED,
    FAILED,
    SUCCEEDED
}
