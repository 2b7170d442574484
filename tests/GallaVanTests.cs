/*
 * Drives GallaVan end to end: each test instance starts the built GallaVan.exe under mono in its
 * own temp folder, writes JSON command lines to its input through Send, and then checks the X
 * screen. Windows are found by parsing xwininfo's tree, checked by sampling screen pixels, and
 * clicked with xdotool. Actions are shell scripts made by Script that append their names to
 * launched.txt, so Launched shows which actions ran and in what order.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace Program.Tests;

// GallaVan run as its callers run it: the built GallaVan.exe under mono, fed JSON lines on its
// standard input; its toasts (the stand-in's windows) are found with xwininfo and clicked with xdotool.
public class GallaVanTests : IDisposable
{
    private readonly string _folder;
    private readonly string _launched;
    private readonly Process _gallaVan;

    public GallaVanTests()
    {
        _folder = Path.Combine(Path.GetTempPath(), "gallavan-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(_folder);
        _launched = Path.Combine(_folder, "launched.txt");
        // BaseDirectory is e.g. .../tests/bin/Debug/net48/; after trimming, GetDirectoryName gives
        // .../tests/bin/Debug and GetFileName gives Debug, so the exe is looked up under the same
        // configuration.
        string testFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        string configuration = Path.GetFileName(Path.GetDirectoryName(testFolder));
        // Four levels up from .../tests/bin/Debug/net48 is the folder holding tests, giving
        // .../GallaVan/bin/Debug/net48/GallaVan.exe.
        string exe = Path.GetFullPath(Path.Combine(testFolder, "..", "..", "..", "..", "GallaVan", "bin", configuration, "net48", "GallaVan.exe"));
        _gallaVan = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"")
        {
            UseShellExecute = false,
            RedirectStandardInput = true
        });
        // Without AutoFlush a written line could stay in the buffer and GallaVan would never see
        // the command.
        _gallaVan.StandardInput.AutoFlush = true;
    }

    public void Dispose()
    {
        // The input-ends test lets the process exit on its own, and Kill on an exited process
        // would throw.
        if (!_gallaVan.HasExited)
        {
            _gallaVan.Kill();
        }
        Directory.Delete(_folder, true);
    }

    [Fact]
    public void ShowNotificationShowsTitleMessageAndImage_ClickRunsLaunchArgs()
    {
        string logo = Path.Combine(_folder, "logo.png");
        using (var bitmap = new Bitmap(48, 48))
        {
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.Red);
            }
            bitmap.Save(logo);
        }
        Send("ShowNotification", "G1 logo", "G1 message", Script("body"), logo);
        Send("ShowNotification", "G1 no logo", "G1 message", Script("other"), Path.Combine(_folder, "missing.png"));
        Send("ShowNotification", "G1 title only");

        Rectangle withoutLogo = WaitForWindow("G1 no logo");
        Rectangle withLogo = WaitForWindow("G1 logo");
        Assert.NotNull(FindWindow("G1 message"));
        // Offset 34,34 lies inside the 48x48 red logo only when the logo is drawn, so the
        // missing-logo toast must show another colour there.
        Assert.True(DorbeTroTests.WaitFor(() => ScreenPixel(withLogo.X + 34, withLogo.Y + 34).ToArgb() == Color.Red.ToArgb()));
        Assert.NotEqual(Color.Red.ToArgb(), ScreenPixel(withoutLogo.X + 34, withoutLogo.Y + 34).ToArgb());

        // A point 20 pixels from the right edge and 5 down hits the toast body rather than any
        // button.
        ClickAt(withLogo.Right - 20, withLogo.Y + 5);
        Assert.True(DorbeTroTests.WaitFor(() => Launched() == "body\n"));
        Assert.True(DorbeTroTests.WaitFor(() => FindWindow("G1 logo") == null));

        Rectangle titleOnly = WaitForWindow("G1 title only");
        // This toast was sent with no launch script: clicking it must close it without running
        // anything or ending GallaVan.
        ClickAt(titleOnly.Right - 20, titleOnly.Y + 5);
        Assert.True(DorbeTroTests.WaitFor(() => FindWindow("G1 title only") == null));
        Assert.False(_gallaVan.HasExited);
        Assert.Equal("body\n", Launched());
    }

    [Fact]
    public void IncommingCallButtonsRunAnswerAndHangupArgs_BodyRunsLaunchArgs()
    {
        // Order of args: title, message, body script, two empty strings, then label and script
        // pairs for the answer and hangup buttons.
        string[] call = { "G2 call", "calling", Script("body"), "", "", "Yes", Script("answer"), "No", Script("hangup") };
        Send("IncommingCall", call);
        Rectangle answer = WaitForWindow("Yes");
        ClickAt(answer.X + 10, answer.Y + 10);
        Assert.True(DorbeTroTests.WaitFor(() => Launched() == "answer\n"));

        Send("IncommingCall", call);
        Rectangle hangup = WaitForWindow("No");
        ClickAt(hangup.X + 10, hangup.Y + 10);
        Assert.True(DorbeTroTests.WaitFor(() => Launched() == "answer\nhangup\n"));

        Send("IncommingCall", call);
        // The body is clicked only once this third toast's buttons are up.
        Assert.True(DorbeTroTests.WaitFor(() => FindWindow("Yes") != null));
        Rectangle body = WaitForWindow("G2 call");
        ClickAt(body.Right - 20, body.Y + 5);
        Assert.True(DorbeTroTests.WaitFor(() => Launched() == "answer\nhangup\nbody\n"));

        // With only a title, the buttons must appear with the default labels checked below.
        Send("IncommingCall", "G2 defaults");
        WaitForWindow("G2 defaults");
        Assert.NotNull(FindWindow("接聽"));
        Assert.NotNull(FindWindow("拒絕"));
    }

    [Fact]
    public void CloseIncomingCallRemovesOnlyTheCallToast()
    {
        Send("IncommingCall", "G3 call");
        Send("ShowNotification", "G3 plain");
        WaitForWindow("G3 call");
        WaitForWindow("G3 plain");

        Send("CloseIncomingCall");
        Assert.True(DorbeTroTests.WaitFor(() => FindWindow("G3 call") == null));
        Assert.NotNull(FindWindow("G3 plain"));
    }

    [Fact]
    public void ProcessEndsWhenInputEnds_UnknownCmdAndBadLinesIgnored()
    {
        Send("ShowNotification", "G4 before");
        // An unknown cmd, a line that is not JSON and a line without args must all be skipped,
        // shown by G4 after appearing and G4 before staying.
        _gallaVan.StandardInput.WriteLine("{\"cmd\":\"Unknown\",\"args\":[]}");
        _gallaVan.StandardInput.WriteLine("not json");
        _gallaVan.StandardInput.WriteLine("{\"cmd\":\"ShowNotification\"}");
        Send("ShowNotification", "G4 after");
        WaitForWindow("G4 after");
        Assert.NotNull(FindWindow("G4 before"));

        // Closing standard input must end GallaVan within 20 seconds with exit code 0.
        _gallaVan.StandardInput.Close();
        Assert.True(_gallaVan.WaitForExit(20000));
        Assert.Equal(0, _gallaVan.ExitCode);
    }

    private void Send(string cmd, params string[] args)
    {
        // Each arg is written raw between quotes, e.g. Send("IncommingCall", "G3 call") writes
        // {"cmd":"IncommingCall","args":["G3 call"]}; with no args the array is [].
        var line = new StringBuilder("{\"cmd\":\"" + cmd + "\",\"args\":[");
        for (int i = 0; i < args.Length; i++)
        {
            line.Append(i == 0 ? "\"" : ",\"").Append(args[i]).Append('"');
        }
        _gallaVan.StandardInput.WriteLine(line.Append("]}").ToString());
    }

    // An executable script that appends its name to launched.txt.
    private string Script(string name)
    {
        string path = Path.Combine(_folder, name + ".sh");
        File.WriteAllText(path, "#!/bin/sh\necho " + name + " >> '" + _launched + "'\n");
        // The mode is set so the path can be run directly as a program.
        Run("chmod", "+x \"" + path + "\"");
        return path;
    }

    private string Launched()
    {
        // Before any script has run the file does not exist, which reads as empty.
        return File.Exists(_launched) ? File.ReadAllText(_launched) : string.Empty;
    }

    // Waits until the window is there and painted over the black screen, which is when a caller sees it.
    private static Rectangle WaitForWindow(string name)
    {
        Rectangle? window = null;
        // The lambda stores each found rectangle in window, so the returned value is the one whose
        // pixel at +5,+5 was no longer black.
        Assert.True(DorbeTroTests.WaitFor(() => (window = FindWindow(name)) != null && ScreenPixel(window.Value.X + 5, window.Value.Y + 5).ToArgb() != Color.Black.ToArgb()), "no window " + name);
        return window.Value;
    }

    // The first window of that name in xwininfo's tree, with its place on the screen.
    private static Rectangle? FindWindow(string name)
    {
        // Matches a tree line such as 0x1e00003 "G3 call": ("a" "b")  300x80+0+0  +10+20; \S*
        // skips the relative offset, so groups 3 and 4 are the absolute position and groups 1 and
        // 2 the size, giving Rectangle(10, 20, 300, 80).
        var window = new Regex("^\\s*0x[0-9a-f]+ \"" + Regex.Escape(name) + "\": \\(.*\\)\\s+(\\d+)x(\\d+)\\S*\\s+\\+(-?\\d+)\\+(-?\\d+)$", RegexOptions.Multiline);
        Match match = window.Match(Run("xwininfo", "-root -tree"));
        if (!match.Success)
        {
            return null;
        }
        return new Rectangle(int.Parse(match.Groups[3].Value), int.Parse(match.Groups[4].Value), int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value));
    }

    // Mono takes two clicks at the same client point within the double-click time for a double click, even
    // on two windows, and raises no Click for the second: each click waits that time out first.
    private static void ClickAt(int x, int y)
    {
        System.Threading.Thread.Sleep(SystemInformation.DoubleClickTime + 100);
        // Moves the pointer and presses button 1 there in one xdotool run.
        Run("xdotool", "mousemove " + x + " " + y + " click 1");
    }

    private static Color ScreenPixel(int x, int y)
    {
        using (var bitmap = new Bitmap(1, 1))
        {
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                // Copies the single screen pixel at x,y into the bitmap's origin.
                graphics.CopyFromScreen(x, y, 0, 0, new Size(1, 1));
            }
            return bitmap.GetPixel(0, 0);
        }
    }

    private static string Run(string file, string arguments)
    {
        using (Process process = Process.Start(new ProcessStartInfo(file, arguments)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            StandardOutputEncoding = Encoding.UTF8
        }))
        {
            // Output is read to the end before waiting, so a full pipe cannot stall the child
            // before it exits.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }
}
