/*
 * Drives the whole screenshot editor end to end on the real screen. Each test's constructor covers
 * the primary screen with a pattern window, waits until the screen shows it and opens MainForm,
 * and Dispose closes whatever is left. Tests open the editor through OpenEditor and act by
 * invoking Control's protected On* methods through reflection (Raise). They check results in the
 * editor's MyBackgroundImage or in screen pixels. Helper windows are found by Name through
 * SubForm, with 0 as the draw layer and 1 holding the text box.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using DorbeTro;
using DorbeTro.Screenshot;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests;

// The jobs of the screenshot editor, run from MainForm's 截圖 button as Program starts it. The screen
// shows a noise pattern under MainForm, so the capture and the pixelation can be told apart.
public class DorbeTroTests : IDisposable
{
    /// <summary>
    /// These flags reach Control's protected On* methods and EditorForm's private thread field.
    /// </summary>
    private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

    private readonly Bitmap _pattern;
    private readonly Form _patternForm;
    private readonly MainForm _mainForm;
    private EditorForm _editor;
    private Form _drawLayer;
    private EditToolbarForm _toolbar;

    public DorbeTroTests()
    {
        Rectangle screen = Screen.PrimaryScreen.Bounds;
        _pattern = new Bitmap(screen.Width, screen.Height, PixelFormat.Format32bppArgb);
        BitmapData data = _pattern.LockBits(new Rectangle(Point.Empty, _pattern.Size), ImageLockMode.WriteOnly, _pattern.PixelFormat);
        byte[] noise = new byte[data.Stride * data.Height];
        // A fixed seed gives the same noise on every run.
        new Random(7).NextBytes(noise);
        // In Format32bppArgb memory every fourth byte, starting at index 3, is alpha; setting it
        // to 255 keeps every pixel opaque, so the captured screen can match the bitmap exactly.
        for (int i = 3; i < noise.Length; i += 4)
        {
            noise[i] = 255;
        }
        Marshal.Copy(noise, 0, data.Scan0, noise.Length);
        _pattern.UnlockBits(data);
        // The pattern window covers the whole primary screen and is shown before MainForm, so
        // MainForm sits on top of it.
        _patternForm = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Bounds = screen, BackgroundImage = _pattern, ShowInTaskbar = false };
        _patternForm.Show();
        // The test waits until the screen shows the pattern at one sample point, which means the
        // pattern window has been painted.
        Assert.True(WaitFor(() => ScreenPixel(new Point(640, 512)).ToArgb() == _pattern.GetPixel(640, 512).ToArgb()));
        _mainForm = new MainForm();
        _mainForm.Show();
        Pump(100);
    }

    public void Dispose()
    {
        // If a test left the editor open, Escape closes it through MainForm's handler before the
        // windows are closed.
        if (_editor != null && !_editor.IsDisposed)
        {
            PressKey('\x1b');
        }
        _mainForm.Close();
        _patternForm.Close();
        Pump(100);
    }

    [Fact]
    public void ScreenshotButtonOpensEditorOverCapturedScreenWithToolbar()
    {
        OpenEditor();

        // The captured image equals the pattern at the sample points, so MainForm was hidden
        // before the capture.
        Assert.False(_mainForm.Visible);
        Assert.True(_editor.Visible);
        Assert.Equal(Screen.PrimaryScreen.Bounds.Size, _drawLayer.Size);
        // ToolbarRelayout pins the toolbar's bottom-right corner to the editor's.
        Assert.Equal(_editor.Bounds.Right, _toolbar.Bounds.Right);
        Assert.Equal(_editor.Bounds.Bottom, _toolbar.Bounds.Bottom);
        using (Bitmap image = _editor.MyBackgroundImage)
        {
            foreach (Point point in new[] { new Point(60, 50), new Point(200, 90), new Point(640, 512), new Point(1000, 900) })
            {
                Assert.Equal(_pattern.GetPixel(point.X, point.Y), image.GetPixel(point.X, point.Y));
            }
        }
    }

    [Fact]
    public void DrawSuitDrawsRectangleCircleAndLineInChosenColourAndSize()
    {
        OpenEditor();
        // DrawSuit is chosen first, so the thickness and colour clicks go into DrawSuitValue's
        // pen; a colour is picked by opening the colour row and then clicking a swatch.
        ClickToolbar(ScreenshotEditButtonType.DrawSuit);
        ClickToolbar(ScreenshotEditButtonTwoLvTwoType.Big);
        ClickToolbar(ScreenshotEditButtonTwoLvTwoType.ColorButton);
        ClickToolbar(ScreenshotEditColorWheelType.Color9);
        // No shape is clicked before the first drag, and the assertions expect the starting shape
        // to be a rectangle.
        Drag(_drawLayer, new Point(100, 100), new Point(300, 250));
        ClickToolbar(ScreenshotEditButtonTwoLvOneType.Circle);
        Drag(_drawLayer, new Point(400, 100), new Point(600, 250));
        ClickToolbar(ScreenshotEditButtonTwoLvOneType.Line);
        Drag(_drawLayer, new Point(700, 100), new Point(900, 250));

        using (Bitmap image = _editor.MyBackgroundImage)
        {
            // Big is a pen 11 pixels wide, so 4 pixels inside each edge is still blue.
            Assert.True(IsColour(image, 104, 175, Color.Blue));
            // Shapes are outlines, so the centre of the rectangle (200, 175) keeps the pattern.
            Assert.False(IsColour(image, 200, 175, Color.Blue));
            Assert.True(IsColour(image, 404, 175, Color.Blue));
            Assert.False(IsColour(image, 500, 175, Color.Blue));
            // (800, 175) is the midpoint of the line from (700, 100) to (900, 250), while (800,
            // 120) is off it.
            Assert.True(IsColour(image, 800, 175, Color.Blue));
            Assert.False(IsColour(image, 800, 120, Color.Blue));
        }
    }

    [Fact]
    public void DrawFreeDrawsStrokeOfMoreThanFivePointsOnly()
    {
        OpenEditor();
        ClickToolbar(ScreenshotEditButtonType.DrawFree);
        ClickToolbar(ScreenshotEditButtonTwoLvTwoType.Middle);
        ClickToolbar(ScreenshotEditButtonTwoLvTwoType.ColorButton);
        ClickToolbar(ScreenshotEditColorWheelType.Color8);
        // The first stroke has 21 points (mouse down plus 20 moves) along y = 400, so it crosses
        // (200, 400). The second has only 4, below the six that the test name requires.
        Drag(_drawLayer, new Point(100, 400), Enumerable.Range(1, 20).Select(i => new Point(100 + i * 10, 400)).ToArray());
        Drag(_drawLayer, new Point(100, 600), new Point(110, 600), new Point(120, 600), new Point(130, 600));

        using (Bitmap image = _editor.MyBackgroundImage)
        {
            // A Middle pen reaches y = 402 but not y = 420, and the short stroke at (115, 600)
            // left nothing.
            Assert.True(IsColour(image, 200, 402, Color.Green));
            Assert.False(IsColour(image, 200, 420, Color.Green));
            Assert.False(IsColour(image, 115, 600, Color.Green));
        }
        // A single Revert clears the history, so only the long stroke was recorded.
        Assert.True(_editor.CanRevert);
        ClickToolbar(ScreenshotEditButtonType.Revert);
        Assert.False(_editor.CanRevert);
    }

    [Fact]
    public void DrawTextAddsEditsAndRemovesLabelsAndEscapeDropsTheBox()
    {
        OpenEditor();
        ClickToolbar(ScreenshotEditButtonType.DrawText);
        ClickToolbar(ScreenshotEditButtonTwoLvTwoType.Big);
        ClickToolbar(ScreenshotEditButtonTwoLvTwoType.ColorButton);
        ClickToolbar(ScreenshotEditColorWheelType.Color10);
        // The text box lives on helper window 1, not on the draw layer.
        TextBox textBox = SubForm(1).Controls.OfType<TextBox>().Single();

        // A click opens the box at (300, 500). A second click at (300, 700) commits "Hi" and opens
        // a new box, and Escape drops "dropped", so only one label is left.
        Click(_drawLayer, new Point(300, 500));
        Assert.True(textBox.Visible);
        textBox.Text = "Hi";
        Click(_drawLayer, new Point(300, 700));
        textBox.Text = "dropped";
        Raise(textBox, "OnKeyDown", new KeyEventArgs(Keys.Escape));
        Assert.False(textBox.Visible);
        ClickToolbar(ScreenshotEditButtonType.DrawText);

        Label label = _drawLayer.Controls.OfType<Label>().Single();
        Assert.Equal("Hi", label.Text);
        Assert.Equal(new Point(300, 500), label.Location);
        // The text is also painted in purple into the edited image, inside the area that
        // CountColour scans.
        Assert.True(CountColour(Color.Purple) > 0);

        // Clicking a label reopens the box with that label's text, and choosing DrawText again
        // commits the edit to the same label.
        Raise(label, "OnClick", EventArgs.Empty);
        Assert.True(textBox.Visible);
        Assert.Equal("Hi", textBox.Text);
        textBox.Text = "Hey";
        ClickToolbar(ScreenshotEditButtonType.DrawText);
        Assert.Equal("Hey", label.Text);

        // Escape during an edit keeps the same label with its old text.
        Raise(label, "OnClick", EventArgs.Empty);
        Raise(textBox, "OnKeyDown", new KeyEventArgs(Keys.Escape));
        ClickToolbar(ScreenshotEditButtonType.DrawText);
        Assert.Same(label, _drawLayer.Controls.OfType<Label>().Single());
        Assert.Equal("Hey", label.Text);

        Raise(label, "OnClick", EventArgs.Empty);
        // Committing empty text removes the label and its pixels.
        textBox.Text = string.Empty;
        ClickToolbar(ScreenshotEditButtonType.DrawText);
        Assert.Empty(_drawLayer.Controls.OfType<Label>());
        Assert.Equal(0, CountColour(Color.Purple));
    }

    [Fact]
    public void PixelateShowsRegionInUniformCellsUnderTheShapes()
    {
        OpenEditor();
        ClickToolbar(ScreenshotEditButtonType.DrawSuit);
        Drag(_drawLayer, new Point(100, 100), new Point(300, 250));
        ClickToolbar(ScreenshotEditButtonType.Pixelate);
        Drag(_drawLayer, new Point(200, 120), new Point(400, 300));

        using (Bitmap image = _editor.MyBackgroundImage)
        {
            // The cells checked lie right of the rectangle's right edge at x = 300 and inside the
            // pixelated area (200, 120)–(400, 300). Each 10 × 10 cell must be a single colour.
            for (int cellX = 310; cellX < 390; cellX += 10)
            {
                for (int cellY = 130; cellY < 290; cellY += 10)
                {
                    Color cell = image.GetPixel(cellX, cellY);
                    Assert.Equal(cell, image.GetPixel(cellX + 9, cellY + 9));
                    Assert.Equal(cell, image.GetPixel(cellX + 4, cellY + 7));
                }
            }
            // The pixelated cell differs from the pattern, the rectangle edge at (300, 200) stays
            // red on top of the pixelation, and (450, 350), outside the area, is unchanged.
            Assert.NotEqual(_pattern.GetPixel(310, 130), image.GetPixel(310, 130));
            Assert.True(IsColour(image, 300, 200, Color.Red));
            Assert.Equal(_pattern.GetPixel(450, 350), image.GetPixel(450, 350));
        }
    }

    [Fact]
    public void TargetSelectsByRubberBandClickCtrlClickAndCtrlA_MovesAndDeletes()
    {
        OpenEditor();
        ClickToolbar(ScreenshotEditButtonType.DrawSuit);
        Drag(_drawLayer, new Point(100, 100), new Point(200, 200));
        Drag(_drawLayer, new Point(400, 100), new Point(500, 200));
        ClickToolbar(ScreenshotEditButtonType.Target);
        // In Target mode each drawn shape is a PictureBox on the draw layer, sorted here from left
        // to right.
        PictureBox[] shapes = _drawLayer.Controls.OfType<PictureBox>().OrderBy(c => c.Left).ToArray();

        // The rubber band is drawn by MultithreadCanvas on the top helper layer while the mouse drags.
        Raise(_drawLayer, "OnMouseDown", Mouse(MouseButtons.Left, new Point(50, 50)));
        Raise(_drawLayer, "OnMouseMove", Mouse(MouseButtons.Left, new Point(250, 250)));
        // The band from (50, 50) to (250, 250) has (150, 50) on its top edge and encloses only the
        // first shape; its colour has the same values as ChosenButtonBorderColor.
        Assert.True(WaitFor(() => ScreenPixel(new Point(150, 50)).ToArgb() == Color.FromArgb(255, 183, 147).ToArgb()));
        Raise(_drawLayer, "OnMouseUp", Mouse(MouseButtons.Left, new Point(250, 250)));
        Raise(_drawLayer, "OnKeyDown", new KeyEventArgs(Keys.Delete));
        Assert.False(IsShown(100, 150));
        Assert.True(IsShown(400, 150));
        ClickToolbar(ScreenshotEditButtonType.Revert);

        // A plain click selects the first shape, Control held down adds the second, and Delete
        // removes both.
        Raise(shapes[0], "OnMouseUp", Mouse(MouseButtons.Left, new Point(5, 5)));
        Raise(_drawLayer, "OnKeyDown", new KeyEventArgs(Keys.ControlKey));
        Raise(shapes[1], "OnMouseUp", Mouse(MouseButtons.Left, new Point(5, 5)));
        Raise(_drawLayer, "OnKeyUp", new KeyEventArgs(Keys.ControlKey));
        Raise(_drawLayer, "OnKeyDown", new KeyEventArgs(Keys.Delete));
        Assert.False(IsShown(100, 150));
        Assert.False(IsShown(400, 150));
        ClickToolbar(ScreenshotEditButtonType.Revert);

        // Control+A selects every shape.
        Raise(_drawLayer, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.A));
        Raise(_drawLayer, "OnKeyDown", new KeyEventArgs(Keys.Delete));
        Assert.False(IsShown(100, 150));
        Assert.False(IsShown(400, 150));
        ClickToolbar(ScreenshotEditButtonType.Revert);

        Raise(shapes[0], "OnMouseUp", Mouse(MouseButtons.Left, new Point(5, 5)));
        // The pointer moves by (30, 20), so the rectangle's left edge at (100, 150) ends at (130,
        // 170), and the other shape stays put.
        DragSelection(shapes[0], new Point(150, 150), new Point(180, 170));
        Assert.False(IsShown(100, 150));
        Assert.True(IsShown(130, 170));
        Assert.True(IsShown(400, 150));
    }

    [Fact]
    public void RevertAndCancelRevertUndoAndRedoEachKindOfEdit_ToolbarShowsWhen()
    {
        OpenEditor();
        // A fresh editor has nothing to undo or redo, so both labels are greyed.
        Assert.False(ToolbarButtonEnabled(ScreenshotEditButtonType.Revert));
        Assert.False(ToolbarButtonEnabled(ScreenshotEditButtonType.CancelRevert));

        ClickToolbar(ScreenshotEditButtonType.DrawSuit);
        Drag(_drawLayer, new Point(100, 100), new Point(200, 200));
        Assert.True(ToolbarButtonEnabled(ScreenshotEditButtonType.Revert));
        ClickToolbar(ScreenshotEditButtonType.Revert);
        Assert.False(IsShown(100, 150));
        Assert.False(ToolbarButtonEnabled(ScreenshotEditButtonType.Revert));
        Assert.True(ToolbarButtonEnabled(ScreenshotEditButtonType.CancelRevert));
        ClickToolbar(ScreenshotEditButtonType.CancelRevert);
        Assert.True(IsShown(100, 150));
        Assert.False(ToolbarButtonEnabled(ScreenshotEditButtonType.CancelRevert));

        ClickToolbar(ScreenshotEditButtonType.Target);
        PictureBox shape = _drawLayer.Controls.OfType<PictureBox>().Single();
        Raise(shape, "OnMouseUp", Mouse(MouseButtons.Left, new Point(5, 5)));
        // A move is one undo step: Revert puts the shape back at x = 100, and CancelRevert moves
        // it to x = 130 again.
        DragSelection(shape, new Point(150, 150), new Point(180, 170));
        ClickToolbar(ScreenshotEditButtonType.Revert);
        Assert.True(IsShown(100, 150));
        Assert.False(IsShown(130, 170));
        ClickToolbar(ScreenshotEditButtonType.CancelRevert);
        Assert.False(IsShown(100, 150));
        Assert.True(IsShown(130, 170));

        // Deleting everything is one undo step as well.
        Raise(_drawLayer, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.A));
        Raise(_drawLayer, "OnKeyDown", new KeyEventArgs(Keys.Delete));
        Assert.False(IsShown(130, 170));
        ClickToolbar(ScreenshotEditButtonType.Revert);
        Assert.True(IsShown(130, 170));
        ClickToolbar(ScreenshotEditButtonType.CancelRevert);
        Assert.False(IsShown(130, 170));

        ClickToolbar(ScreenshotEditButtonType.DrawText);
        TextBox textBox = SubForm(1).Controls.OfType<TextBox>().Single();
        Click(_drawLayer, new Point(300, 500));
        textBox.Text = "Hi";
        ClickToolbar(ScreenshotEditButtonType.DrawText);
        Label label = _drawLayer.Controls.OfType<Label>().Single();
        Raise(label, "OnClick", EventArgs.Empty);
        textBox.Text = "Hey";
        ClickToolbar(ScreenshotEditButtonType.DrawText);
        // Undoing a text edit restores the earlier text on the same label.
        ClickToolbar(ScreenshotEditButtonType.Revert);
        Assert.Equal("Hi", label.Text);
        ClickToolbar(ScreenshotEditButtonType.CancelRevert);
        Assert.Equal("Hey", label.Text);

        // A new edit drops what could have been redone.
        ClickToolbar(ScreenshotEditButtonType.Revert);
        ClickToolbar(ScreenshotEditButtonType.DrawSuit);
        Drag(_drawLayer, new Point(600, 100), new Point(700, 200));
        Assert.False(ToolbarButtonEnabled(ScreenshotEditButtonType.CancelRevert));
    }

    [Fact]
    public void EnterSavesEditedPngAndEscapeOrRightClickLeavesWithoutSaving()
    {
        string pictures = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures, Environment.SpecialFolderOption.DoNotVerify);
        // The PNG files that already exist are listed, so the new one can be found by set
        // difference even if the folder was missing.
        string[] before = Directory.Exists(pictures) ? Directory.GetFiles(pictures, "*.png") : new string[0];

        OpenEditor();
        ClickToolbar(ScreenshotEditButtonType.DrawSuit);
        Drag(_drawLayer, new Point(100, 100), new Point(200, 200));
        // '\r' is Enter, which saves and closes. The saved file shows the red rectangle edge at
        // (100, 150) and the untouched pattern inside it.
        PressKey('\r');
        Assert.Null(Application.OpenForms.OfType<EditorForm>().FirstOrDefault());
        Assert.True(_mainForm.Visible);
        string saved = Directory.GetFiles(pictures, "*.png").Except(before).Single();
        using (Bitmap image = new Bitmap(saved))
        {
            Assert.True(IsColour(image, 100, 150, Color.Red));
            Assert.Equal(_pattern.GetPixel(150, 150), image.GetPixel(150, 150));
        }
        File.Delete(saved);

        OpenEditor();
        // '\x1b' is Escape, which closes without saving.
        PressKey('\x1b');
        Assert.True(_editor.IsDisposed);
        Assert.True(_mainForm.Visible);

        OpenEditor();
        // A right-button MouseUp also closes without saving, and the file count afterwards proves
        // that nothing new was written.
        Raise(_drawLayer, "OnMouseUp", Mouse(MouseButtons.Right, new Point(10, 10)));
        Pump(50);
        Assert.True(_editor.IsDisposed);
        Assert.True(_mainForm.Visible);
        Assert.Equal(before.Length, Directory.GetFiles(pictures, "*.png").Length);

        // The pixelation thread ends without waiting for the UI thread, which joins it when the editor closes.
        _mainForm.Controls.OfType<Button>().Single().PerformClick();
        _editor = Application.OpenForms.OfType<EditorForm>().Single();
        _drawLayer = SubForm(0);
        Thread pixelation = (Thread)typeof(EditorForm).GetField("_pixelatedImageMakerThread", Hidden).GetValue(_editor);
        Assert.True(pixelation.IsAlive);
        bool endedAlone = pixelation.Join(5000);
        Assert.True(WaitFor(() => !pixelation.IsAlive));
        Assert.True(endedAlone);
        PressKey('\x1b');
        Assert.True(_editor.IsDisposed);
    }

    private void OpenEditor()
    {
        // PerformClick runs the whole capture synchronously, including MainForm's 200 ms wait, and
        // the pump lets the new windows load.
        _mainForm.Controls.OfType<Button>().Single().PerformClick();
        Pump(200);
        _editor = Application.OpenForms.OfType<EditorForm>().Single();
        _drawLayer = SubForm(0);
        _toolbar = Application.OpenForms.OfType<EditToolbarForm>().Single();
        // The pixelation thread is waited for, so that pixelated regions are cut from its whole pixelated copy.
        Thread pixelation = (Thread)typeof(EditorForm).GetField("_pixelatedImageMakerThread", Hidden).GetValue(_editor);
        Assert.True(WaitFor(() => !pixelation.IsAlive));
        Pump(50);
    }

    private Form SubForm(int type)
    {
        // Single throws unless exactly one open window has that Name.
        return Application.OpenForms.Cast<Form>().Single(form => form.Name == type.ToString());
    }

    private void PressKey(char key)
    {
        // Keys are sent to the draw layer, which passes them on as the editor's KeyPress.
        Raise(_drawLayer, "OnKeyPress", new KeyPressEventArgs(key));
        Pump(50);
    }

    private void ClickToolbar(Enum buttonType)
    {
        // The toolbar builds its buttons only when it loads, so the button is waited for first;
        // Controls[string] gives null until it exists.
        Assert.True(WaitFor(() => ToolbarButton(buttonType) != null));
        Raise(ToolbarButton(buttonType), "OnClick", EventArgs.Empty);
        Pump(30);
    }

    private Control ToolbarButton(Enum buttonType)
    {
        BaseToolbar toolbar = _toolbar.Controls.OfType<BaseToolbar>().Single(t => t.ButtonType.GetType() == buttonType.GetType());
        // Each row is chosen by its enum type, and each button is found by its integer value
        // written as text.
        return toolbar.Controls[0].Controls[Convert.ToInt32(buttonType).ToString()];
    }

    // A disabled Revert or CancelRevert is drawn with a light label, an enabled one with black; read off the screen, as the user sees it.
    private bool ToolbarButtonEnabled(ScreenshotEditButtonType buttonType)
    {
        Control button = ToolbarButton(buttonType);
        // The pump lets the last repaint reach the screen. A label pixel darker than 0.2 means
        // black text, since Silver's brightness is about 0.75.
        Pump(30);
        using (Bitmap bitmap = new Bitmap(button.Width, button.Height))
        {
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.CopyFromScreen(button.PointToScreen(Point.Empty), Point.Empty, button.Size);
            }
            for (int x = 0; x < bitmap.Width; x++)
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    if (bitmap.GetPixel(x, y).GetBrightness() < 0.2f)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    private void Drag(Control target, Point from, params Point[] path)
    {
        Raise(target, "OnMouseDown", Mouse(MouseButtons.Left, from));
        foreach (Point point in path)
        {
            Raise(target, "OnMouseMove", Mouse(MouseButtons.Left, point));
        }
        // The mouse is released at the last point of the path, so the path must have at least one
        // point, or Last throws InvalidOperationException.
        Raise(target, "OnMouseUp", Mouse(MouseButtons.Left, path.Last()));
        Pump(30);
    }

    private void Click(Control target, Point at)
    {
        Raise(target, "OnMouseDown", Mouse(MouseButtons.Left, at));
        Raise(target, "OnMouseUp", Mouse(MouseButtons.Left, at));
        Pump(30);
    }

    // Moving a selection reads the real pointer position (Control.MousePosition).
    private void DragSelection(Control grabbed, Point from, Point to)
    {
        // The real cursor carries the move, and the event coordinates stay fixed at (5, 5) inside
        // the grabbed shape.
        Cursor.Position = from;
        Raise(grabbed, "OnMouseDown", Mouse(MouseButtons.Left, new Point(5, 5)));
        Cursor.Position = to;
        Raise(grabbed, "OnMouseMove", Mouse(MouseButtons.Left, new Point(5, 5)));
        Raise(grabbed, "OnMouseUp", Mouse(MouseButtons.Left, new Point(5, 5)));
        Pump(30);
    }

    // Whether the left edge of a red shape stands at (x, y) in the edited image.
    private bool IsShown(int x, int y)
    {
        using (Bitmap image = _editor.MyBackgroundImage)
        {
            // Shapes drawn without a colour choice are expected to be red.
            return IsColour(image, x, y, Color.Red);
        }
    }

    private int CountColour(Color colour)
    {
        using (Bitmap image = _editor.MyBackgroundImage)
        {
            int count = 0;
            // The scan covers x 300–699 and y 500–599, around the text placed at (300, 500).
            for (int x = 300; x < 700; x++)
            {
                for (int y = 500; y < 600; y++)
                {
                    count += IsColour(image, x, y, colour) ? 1 : 0;
                }
            }
            return count;
        }
    }

    private static bool IsColour(Bitmap image, int x, int y, Color colour)
    {
        // ARGB values are compared because Color equality also compares names, and named colours
        // such as Color.Red never equal an unnamed pixel from GetPixel.
        return image.GetPixel(x, y).ToArgb() == colour.ToArgb();
    }

    private static Color ScreenPixel(Point point)
    {
        using (Bitmap bitmap = new Bitmap(1, 1))
        {
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                // A one-pixel copy of the screen shows what the user actually sees at that point.
                graphics.CopyFromScreen(point, Point.Empty, new Size(1, 1));
            }
            return bitmap.GetPixel(0, 0);
        }
    }

    private static MouseEventArgs Mouse(MouseButtons button, Point point)
    {
        // A single click with no wheel movement.
        return new MouseEventArgs(button, 1, point.X, point.Y, 0);
    }

    internal static void Raise(Control target, string method, EventArgs e)
    {
        // Invoking Control's method still runs any override, since reflection calls virtual
        // methods through virtual dispatch.
        typeof(Control).GetMethod(method, Hidden).Invoke(target, new object[] { e });
    }

    internal static void Pump(int milliseconds)
    {
        DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
        // The loop runs at least once, so Pump(0) still handles queued messages.
        do
        {
            Application.DoEvents();
            Thread.Sleep(5);
        }
        while (DateTime.Now < end);
    }

    internal static bool WaitFor(Func<bool> condition)
    {
        // The wait is capped at 30 seconds, and the condition is checked once more so the result
        // reflects the state at the deadline.
        DateTime end = DateTime.Now.AddSeconds(30);
        while (!condition() && DateTime.Now < end)
        {
            Pump(10);
        }
        return condition();
    }
}
