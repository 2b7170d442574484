/*
 * Runs MultithreadCanvas and BaseToolbar directly, without the editor windows. One test checks
 * that a drag in any direction reaches OtherModeDrawCanvas as top-left and bottom-right corners
 * plus a reverse flag. The other checks which sample controls a customised toolbar turns into
 * buttons.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DorbeTro.Screenshot;
using Xunit;

namespace Program.Tests;

// The rules under the editor's jobs that the job tests do not reach.
public class DorbeTroRuleTests
{
    [Fact]
    public void EnDrawCanvasQueue_NormalisesEachDragDirectionToTopLeftAndBottomRight()
    {
        var canvas = new MultithreadCanvas { OtherMode = true };
        var drawn = new BlockingCollection<DrawCanvasEventLog>();
        // The event is raised on the canvas's draw thread, so a BlockingCollection hands each log
        // to the test thread, and TryTake's 5000 ms limit fails the test instead of hanging it.
        canvas.OtherModeDrawCanvas += (sender, e) => drawn.Add((DrawCanvasEventLog)sender);
        canvas.DrawThreadStart();
        try
        {
            // Each drag's corners become (10, 20) and (40, 50). IsReverse is set when only one
            // axis runs backwards: (10, 50) to (40, 20) flips y alone, while (40, 50) to (10, 20)
            // flips both and runs along the same diagonal.
            var drags = new[]
            {
                (From: new Point(10, 20), To: new Point(40, 50), IsReverse: false),
                (From: new Point(10, 50), To: new Point(40, 20), IsReverse: true),
                (From: new Point(40, 50), To: new Point(10, 20), IsReverse: false),
                (From: new Point(40, 20), To: new Point(10, 50), IsReverse: true)
            };
            foreach (var drag in drags)
            {
                canvas.EnDrawCanvasQueue(drag.From, drag.To, true);
                Assert.True(drawn.TryTake(out DrawCanvasEventLog log, 5000));
                Assert.Equal(new Point(10, 20), log.Start);
                Assert.Equal(new Point(40, 50), log.End);
                Assert.Equal(drag.IsReverse, log.IsReverse);
                Assert.True(log.IsFinish);
            }
        }
        finally
        {
            // The draw thread is stopped in finally, so a failed assertion does not leave it
            // running.
            canvas.DrawThreadClose();
        }
    }

    [Fact]
    public void BaseToolbarCustomizeMode_BuildsButtonsFromMatchingSamplesThatPassTheFilter()
    {
        var samples = new List<Tuple<List<Enum>, Control>>
        {
            Tuple.Create(new List<Enum> { ScreenshotEditButtonTwoLvTwoType.Small }, (Control)new Button { Size = new Size(30, 30) }),
            Tuple.Create(new List<Enum> { ScreenshotEditButtonTwoLvTwoType.Middle, ScreenshotEditButtonTwoLvTwoType.Big }, (Control)new PictureBox { Size = new Size(20, 20) })
        };
        var toolbar = new BaseToolbar(new Size(200, 50), samples, ScreenshotEditButtonTwoLvTwoType.Small);
        toolbar.ConstructionFilter += (enumTheOne, ans) => ans.Add(!ScreenshotEditButtonTwoLvTwoType.Big.Equals(enumTheOne));
        // Only the first answer counts.
        toolbar.ConstructionFilter += (enumTheOne, ans) => ans.Add(false);
        var form = new Form();
        // The buttons are built only once the toolbar is on a shown form, hence the Show and the
        // pump before reading them.
        form.Controls.Add(toolbar);
        form.Show();
        DorbeTroTests.Pump(100);
        try
        {
            Control[] buttons = toolbar.Controls[0].Controls.Cast<Control>().ToArray();
            // Big is filtered out and ColorButton has no sample, so only Small and Middle remain,
            // named by their integer values; Middle and Big share one PictureBox sample, whose
            // size the button keeps.
            Assert.Equal(new[] { "2", "6" }, buttons.Select(b => b.Name));
            Assert.IsType<Button>(buttons[0]);
            Assert.IsType<PictureBox>(buttons[1]);
            Assert.Equal(new Size(20, 20), buttons[1].Size);
        }
        finally
        {
            form.Close();
        }
    }
}
