/*
 * Runs a hidden Windows Forms app that reads newline-delimited JSON commands from standard input
 * and turns them into Windows toast notifications. A background task reads each line and marshals
 * it to the UI thread, where it is parsed and dispatched by command name to a plain toast, an
 * incoming-call toast, or removal of the incoming-call toast. Clicking a toast or its buttons
 * shell-opens a target taken from the arguments, and end of input stops the message loop.
 */
using Microsoft.Toolkit.Uwp.Notifications;
using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace GallaVan;

public class NotifierApp : ApplicationContext
{
    /// <summary>
    /// Tag shared by every incoming-call toast, so CloseIncomingCall can remove it from history by
    /// tag alone.
    /// </summary>
    private const string INCOMMING_CALL_TAG = "IncomingCallNotification";
    private const string NORMAL_TAG = "NormalNotification";

    private readonly StreamReader _reader;
    /// <summary>
    /// Never visible; it gives the app a window handle so the reader task has a UI-thread target
    /// for Invoke.
    /// </summary>
    private readonly Form _invisibleForm;

    public NotifierApp()
    {
        _reader = new StreamReader(Console.OpenStandardInput());

        _invisibleForm = new Form()
        {
            ShowInTaskbar = false,
            Opacity = 0,
            FormBorderStyle = FormBorderStyle.None
        };

        _invisibleForm.Load += OnFormLoad;
        _invisibleForm.Show();
    }

    private void OnFormLoad(object sender, EventArgs e)
    {
        // Reading runs off the UI thread so waiting on standard input never stalls the message
        // loop.
        Task.Run(() => StartListeningForRequests());
    }

    private async Task StartListeningForRequests()
    {
        while (true)
        {
            try
            {
                var jsonPayload = await _reader.ReadLineAsync().ConfigureAwait(false);
                // A blank line ends reading just as end of stream (null) does.
                if (string.IsNullOrEmpty(jsonPayload))
                {
                    break; // Exit the loop if no data is received
                }

                // Invoke blocks until the handler finishes and rethrows its exceptions here, so a
                // malformed line (bad JSON, a null payload or missing args) lands in the general
                // catch below and is skipped.
                _invisibleForm.Invoke(new Action(() => HandlePipeMessage(jsonPayload)));
            }
            catch (IOException)
            {
                break;
            }
            catch (Exception)
            {
                // Skip a line that is not a command that can be handled, and read on
            }
        }

        _invisibleForm.Invoke(new Action(ExitThread)); // End Application.Run once the input has ended
    }

    private void HandlePipeMessage(string jsonPayload)
    {
        // Expects one JSON object per line, for example
        // {"cmd":"ShowNotification","args":["Title","Body"]}, with property names as declared by
        // JsonPropertyName.
        var queryArgs = JsonSerializer.Deserialize<CmdAndArgs>(jsonPayload);

        // Unknown or missing command names match no case and are ignored.
        switch (queryArgs.Cmd)
        {
            case "ShowNotification":
                ShowNotification(queryArgs);
                break;
            case "IncommingCall":
                ShowIncomingCallNotification(queryArgs);
                break;
            case "CloseIncomingCall":
                // Removes the incoming-call toast from the notification history by its shared tag.
                ToastNotificationManagerCompat.History.Remove(INCOMMING_CALL_TAG);
                break;
        }
    }

    /// <summary>
    /// Args are positional: 0 title, 1 message, 2 launch target, 3 image file path, 4 crop mode;
    /// missing trailing entries mean empty text, no launch, no image and default crop, but Args
    /// itself must not be null.
    /// </summary>
    private void ShowNotification(CmdAndArgs cmdAndArgs)
    {
        string title = cmdAndArgs.Args.Length > 0 ? cmdAndArgs.Args[0] : string.Empty;
        string message = cmdAndArgs.Args.Length > 1 ? cmdAndArgs.Args[1] : string.Empty;
        string launchArgs = cmdAndArgs.Args.Length > 2 ? cmdAndArgs.Args[2] : string.Empty;
        string imagePath = cmdAndArgs.Args.Length > 3 ? cmdAndArgs.Args[3] : null;
        // Only the exact lowercase string "circle" selects circular cropping; any other value
        // keeps the default.
        ToastGenericAppLogoCrop cropMode = cmdAndArgs.Args.Length > 4 && cmdAndArgs.Args[4] == "circle"
            ? ToastGenericAppLogoCrop.Circle
            : ToastGenericAppLogoCrop.Default;

        // Create the toast content
        var toastContent = new ToastContentBuilder()
            .SetToastScenario(ToastScenario.Default)
            .AddText(title) // Set the title
            .AddText(message);

        // Add an optional image if the image path is provided and exists
        if (!string.IsNullOrEmpty(imagePath) && File.Exists(imagePath))
        {
            try
            {
                // An absolute path becomes a file URI; a relative path that passed File.Exists
                // makes new Uri throw, and the image is dropped.
                toastContent.AddAppLogoOverride(new Uri(imagePath), cropMode);
            }
            catch (Exception)
            {
                // Skip adding the image if an error occurs
            }
        }

        // Show the toast notification
        toastContent.Show(toast =>
        {
            toast.Tag = NORMAL_TAG;
            toast.Activated += (sender, args) =>
            {
                LaunchProcess(launchArgs);
            };
        });
    }

    /// <summary>
    /// Opens the target through the shell, so a URL, document or executable path all work; an empty
    /// target does nothing.
    /// </summary>
    private static void LaunchProcess(string launchArgs)
    {
        if (string.IsNullOrEmpty(launchArgs))
        {
            return;
        }

        var processStartInfo = new ProcessStartInfo(launchArgs)
        {
            UseShellExecute = true // Let the shell open the target with its default handler
        };
        Process.Start(processStartInfo);
    }

    /// <summary>
    /// Extends the ShowNotification layout with 5 answer label, 6 answer target, 7 hang-up label, 8
    /// hang-up target. For example ["Caller","Ringing"] shows both buttons with their built-in
    /// labels, and clicking them opens nothing because every target is empty.
    /// </summary>
    private void ShowIncomingCallNotification(CmdAndArgs cmdAndArgs)
    {
        string title = cmdAndArgs.Args.Length > 0 ? cmdAndArgs.Args[0] : string.Empty;
        string message = cmdAndArgs.Args.Length > 1 ? cmdAndArgs.Args[1] : string.Empty;
        string launchArgs = cmdAndArgs.Args.Length > 2 ? cmdAndArgs.Args[2] : string.Empty;
        string imagePath = cmdAndArgs.Args.Length > 3 ? cmdAndArgs.Args[3] : null;
        ToastGenericAppLogoCrop cropMode = cmdAndArgs.Args.Length > 4 && cmdAndArgs.Args[4] == "circle"
            ? ToastGenericAppLogoCrop.Circle
            : ToastGenericAppLogoCrop.Default;
        string answerButtonText = cmdAndArgs.Args.Length > 5 ? cmdAndArgs.Args[5] : "接聽";
        string answerLaunchArgs = cmdAndArgs.Args.Length > 6 ? cmdAndArgs.Args[6] : string.Empty;
        string hangupButtonText = cmdAndArgs.Args.Length > 7 ? cmdAndArgs.Args[7] : "拒絕";
        string hangupLaunchArgs = cmdAndArgs.Args.Length > 8 ? cmdAndArgs.Args[8] : string.Empty;

        // Create the toast content
        var toastContent = new ToastContentBuilder()
            .SetToastScenario(ToastScenario.IncomingCall) // To make the notification stay until interacted
            .AddAudio(new ToastAudio() { Silent = true }) // Silent to avoid playing the default notification sound
            .AddText(title) // Set the title
            .AddText(message)
            .AddButton(hangupButtonText, ToastActivationType.Background, "HANG_UP") // Set the button label based on the received text
            .AddButton(answerButtonText, ToastActivationType.Foreground, "ANSWER"); // Set the button for incoming call

        // Add an optional image if the image path is provided and exists
        if (!string.IsNullOrEmpty(imagePath) && File.Exists(imagePath))
        {
            try
            {
                toastContent.AddAppLogoOverride(new Uri(imagePath), cropMode);
            }
            catch (Exception)
            {
                // Skip adding the image if an error occurs
            }
        }

        // Show the toast notification
        toastContent.Show(toast =>
        {
            toast.Tag = INCOMMING_CALL_TAG;
            toast.Activated += (sender, args) =>
            {
                // A button click carries the argument string given to AddButton, so "ANSWER" and
                // "HANG_UP" pick their own targets, while any other activation, such as a click on
                // the body, uses Args[2].
                if (args is Windows.UI.Notifications.ToastActivatedEventArgs e)
                {
                    switch (e.Arguments)
                    {
                        case "ANSWER":
                            LaunchProcess(answerLaunchArgs);
                            break;
                        case "HANG_UP":
                            LaunchProcess(hangupLaunchArgs);
                            break;
                        default:
                            LaunchProcess(launchArgs);
                            break;
                    }
                }
            };
        });
    }

    /// <summary>
    /// Releases the standard-input reader and the hidden form when the context is disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _reader?.Dispose();
            _invisibleForm?.Dispose();
        }

        base.Dispose(disposing);
    }
}
