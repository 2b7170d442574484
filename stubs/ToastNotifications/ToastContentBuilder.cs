// Stand-in for the Windows toast notification platform (Microsoft.Toolkit.Uwp.Notifications),
// which needs Windows itself. Only the members that GallaVan calls are here; a toast is shown as
// a small top-most window (see ToastWindow).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Windows.UI.Notifications;

namespace Microsoft.Toolkit.Uwp.Notifications;

public enum ToastScenario
{
    Default,
    IncomingCall
}

public enum ToastActivationType
{
    Foreground,
    Background
}

public enum ToastGenericAppLogoCrop
{
    Default,
    Circle
}

public class ToastAudio
{
    public bool Silent { get; set; }
}

public class ToastContentBuilder
{
    private readonly List<string> _texts = new List<string>();
    private readonly List<Tuple<string, string>> _buttons = new List<Tuple<string, string>>();
    private Uri _appLogo;
    private ToastGenericAppLogoCrop _appLogoCrop;

    // Every toast of the stand-in stays until it is clicked or removed, so the scenario changes nothing.
    public ToastContentBuilder SetToastScenario(ToastScenario scenario)
    {
        return this;
    }

    public ToastContentBuilder AddText(string text)
    {
        _texts.Add(text);
        return this;
    }

    // The stand-in plays no sound.
    public ToastContentBuilder AddAudio(ToastAudio audio)
    {
        return this;
    }

    public ToastContentBuilder AddButton(string content, ToastActivationType activationType, string arguments)
    {
        _buttons.Add(Tuple.Create(content, arguments));
        return this;
    }

    public ToastContentBuilder AddAppLogoOverride(Uri uri, ToastGenericAppLogoCrop hintCrop)
    {
        _appLogo = uri;
        _appLogoCrop = hintCrop;
        return this;
    }

    public void Show(Action<ToastNotification> customize)
    {
        var toast = new ToastNotification();
        customize?.Invoke(toast);
        ToastNotificationManagerCompat.History.Show(new ToastWindow(toast, _texts, _buttons, _appLogo, _appLogoCrop));
    }
}

public static class ToastNotificationManagerCompat
{
    public static ToastNotificationHistoryCompat History { get; } = new ToastNotificationHistoryCompat();
}

public class ToastNotificationHistoryCompat
{
    private readonly List<ToastWindow> _shown = new List<ToastWindow>();
    private readonly List<ToastWindow> _waiting = new List<ToastWindow>();

    internal void Show(ToastWindow window)
    {
        var area = Screen.PrimaryScreen.WorkingArea;
        int bottom = _shown.Count > 0 ? _shown.Min(w => w.Top) : area.Bottom;
        window.Location = new System.Drawing.Point(area.Right - window.Width - ToastWindow.MARGIN, bottom - window.Height - ToastWindow.MARGIN);
        window.FormClosed += (sender, e) => _shown.Remove(window);
        _shown.Add(window);
        // Under Mono, Form.Show handles other messages until its window is mapped (GallaVan's first command
        // can come in while its hidden form is being shown), and a window shown from inside that loses its
        // paint and its clicks; so toasts are shown when the message loop is idle.
        _waiting.Add(window);
        if (_waiting.Count == 1)
        {
            Application.Idle += ShowWaiting;
        }
    }

    private void ShowWaiting(object sender, EventArgs e)
    {
        Application.Idle -= ShowWaiting;
        var waiting = _waiting.ToArray();
        _waiting.Clear();
        foreach (var window in waiting.Where(w => !w.IsDisposed))
        {
            window.Show();
        }
    }

    public void Remove(string tag)
    {
        foreach (var window in _shown.FindAll(w => w.Toast.Tag == tag))
        {
            window.Close();
        }
    }

    public void Clear()
    {
        foreach (var window in _shown.ToArray())
        {
            window.Close();
        }
    }
}
