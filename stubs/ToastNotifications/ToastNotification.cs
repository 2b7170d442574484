// Stand-in for the Windows toast notification platform (Windows.UI.Notifications): the toast
// that GallaVan tags and listens to, and the arguments of its activation.
using System;

namespace Windows.UI.Notifications;

public class ToastNotification
{
    public string Tag { get; set; }

    public event EventHandler<object> Activated;

    internal void RaiseActivated(string arguments)
    {
        Activated?.Invoke(this, new ToastActivatedEventArgs { Arguments = arguments });
    }
}

public class ToastActivatedEventArgs
{
    public string Arguments { get; internal set; }
}
