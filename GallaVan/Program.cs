/*
 * Runs the notifier's message loop until its input ends, then clears every toast this app left in
 * history.
 */
using Microsoft.Toolkit.Uwp.Notifications;
using System;
using System.Windows.Forms;

namespace GallaVan;

internal static class Program
{
    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        Application.Run(new NotifierApp());

        ToastNotificationManagerCompat.History.Clear();
    }
}
