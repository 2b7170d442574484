// Stand-in for the Windows toast notification platform: the window that shows one toast.
// A click on a button activates the toast with that button's arguments, a click anywhere else
// with empty arguments; either click dismisses it, as a Windows toast is.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Windows.UI.Notifications;

namespace Microsoft.Toolkit.Uwp.Notifications;

internal class ToastWindow : Form
{
    private const int LOGO_SIZE = 48;
    internal const int MARGIN = 10;

    public ToastWindow(ToastNotification toast, List<string> texts, List<Tuple<string, string>> buttons, Uri appLogo, ToastGenericAppLogoCrop appLogoCrop)
    {
        Toast = toast;
        Text = texts.Count > 0 ? texts[0] : string.Empty;
        FormBorderStyle = FormBorderStyle.None;
        StartPosition = FormStartPosition.Manual;
        ShowInTaskbar = false;
        TopMost = true;
        BackColor = Color.WhiteSmoke;
        Width = 360;
        Click += (sender, e) => OnToastClick(string.Empty);

        int left = MARGIN;
        if (appLogo != null)
        {
            var logo = new PictureBox
            {
                Image = Image.FromFile(appLogo.LocalPath),
                SizeMode = PictureBoxSizeMode.Zoom,
                Bounds = new Rectangle(MARGIN, MARGIN, LOGO_SIZE, LOGO_SIZE)
            };
            if (appLogoCrop == ToastGenericAppLogoCrop.Circle)
            {
                var circle = new GraphicsPath();
                circle.AddEllipse(0, 0, LOGO_SIZE, LOGO_SIZE);
                logo.Region = new Region(circle);
            }
            logo.Click += (sender, e) => OnToastClick(string.Empty);
            Controls.Add(logo);
            left += LOGO_SIZE + MARGIN;
        }

        int top = MARGIN;
        foreach (var text in texts)
        {
            var label = new Label
            {
                Text = text,
                Font = new Font(Font, top == MARGIN ? FontStyle.Bold : FontStyle.Regular),
                Bounds = new Rectangle(left, top, Width - left - MARGIN, 22)
            };
            label.Click += (sender, e) => OnToastClick(string.Empty);
            Controls.Add(label);
            top += label.Height;
        }
        top = Math.Max(top, appLogo != null ? LOGO_SIZE + MARGIN : 0) + MARGIN;

        int buttonWidth = buttons.Count > 0 ? (Width - MARGIN * (buttons.Count + 1)) / buttons.Count : 0;
        for (int i = 0; i < buttons.Count; i++)
        {
            string arguments = buttons[i].Item2;
            var button = new Button
            {
                Text = buttons[i].Item1,
                Bounds = new Rectangle(MARGIN + i * (buttonWidth + MARGIN), top, buttonWidth, 30)
            };
            button.Click += (sender, e) => OnToastClick(arguments);
            Controls.Add(button);
        }
        Height = top + (buttons.Count > 0 ? 30 + MARGIN : 0);
    }

    public ToastNotification Toast { get; }

    /// <summary>
    /// Only a click closes this window, while a Windows toast also leaves the screen by itself
    /// after a few seconds.
    /// </summary>
    private void OnToastClick(string arguments)
    {
        Close();
        Toast.RaiseActivated(arguments);
    }
}
