/*
 * Exercises Renvaren controls outside the program. A MessageBoxEx menu is answered from a timer
 * while it runs modally. NumericUpDown is clamped through its plus and minus buttons and its Value
 * setter. ImageButton decides on a click from where the mouse is released. The message box test
 * relies on ShowAndAnswer polling Application.OpenForms from timer ticks that the modal loop keeps
 * delivering on the test thread.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Renvaren.Controls.MessageBox;
using Renvaren.Controls.OutlookControls;
using Xunit;
using MenuItem = Renvaren.Controls.MessageBox.MenuItem;

namespace CylaLia.Tests
{
    public class RenvarenControlsTests
    {
        /// <summary>
        /// Runs a modal MessageBoxEx call and answers the box from a timer in its own message loop;
        /// a box still open after five seconds is closed so the test cannot hang.
        /// </summary>
        static T ShowAndAnswer<T>(Func<T> show, Action<MessageBoxForm> answer)
        {
            DateTime deadline = DateTime.Now.AddSeconds(5);
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    MessageBoxForm form = Application.OpenForms.OfType<MessageBoxForm>().FirstOrDefault(f => f.Visible);
                    if (form != null)
                    {
                        // Stopped before answering, so a later tick cannot answer the same box a
                        // second time.
                        timer.Stop();
                        answer(form);
                        return;
                    }
                    if (DateTime.Now > deadline)
                    {
                        timer.Stop();
                    }
                };
                timer.Start();
                // show blocks in the box's modal loop, where the timer keeps ticking; the using
                // disposes the timer once show returns.
                return show();
            }
        }

        static Func<int> QuitMenu()
        {
            // The application's quit menu (ActionsService): quit 0, log out 1, cancel 2; -1 when closed.
            return () => MessageBoxEx.Show<int>(MessageBoxIcon.None, false, "", -1,
                new MenuItem("Quit", 0) { Height = 50 }, new MenuItem("Log out", 1) { Height = 50 }, new MenuItem("Cancel", 2) { Height = 50 });
        }

        [Fact]
        public void MessageBoxMenuReturnsTheChosenTagOrTheCancelValue()
        {
            // Pressing the button whose text is Log out returns its tag, 1.
            int chosen = ShowAndAnswer(QuitMenu(), form => form.Controls.OfType<Button>().Single(b => b.Text == "Log out").PerformClick());
            Assert.Equal(1, chosen);

            // Closing without a choice returns the -1 passed to Show.
            int closed = ShowAndAnswer(QuitMenu(), form => form.Close());
            Assert.Equal(-1, closed);
        }

        [Fact]
        public void NumericUpDownStepsStayWithinMinimumAndMaximum()
        {
            using (var num = new Renvaren.Controls.NumericUpDown.NumericUpDown())
            {
                num.DecimalPlaces = 1;
                num.Minimum = 0;
                num.Maximum = 2.5m;
                num.Value = 1;

                for (int i = 0; i < 3; i++)
                {
                    num.PlusButton.PerformClick();
                }
                // Pressed beyond the top, Value stays at the Maximum 2.5, and Text shows it with
                // DecimalPlaces 1.
                Assert.Equal(2.5m, num.Value);
                Assert.Equal((2.5m).ToString("F1"), num.Text);

                for (int i = 0; i < 4; i++)
                {
                    num.MinusButton.PerformClick();
                }
                // Four presses down from 2.5 stop at the Minimum 0.
                Assert.Equal(0m, num.Value);

                num.Value = 7;
                // A value set directly above Maximum is clamped to it as well.
                Assert.Equal(2.5m, num.Value);
            }
        }

        /// <summary>
        /// Makes the protected mouse handlers reachable, so a press, a move and a release can be
        /// fed at chosen x positions, all at y 5.
        /// </summary>
        class TappableButton : ImageButton
        {
            public void Tap(int downX, int upX)
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, downX, 5, 0));
                OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, upX, 5, 0));
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, upX, 5, 0));
            }
        }

        [Fact]
        public void ImageButtonRaisesClickOnlyWhenReleasedOverIt()
        {
            using (var button = new TappableButton { Size = new System.Drawing.Size(40, 20) })
            {
                int clicks = 0;
                button.Click += (s, e) => clicks++;

                button.Tap(10, 30);
                // Released at x 30, inside the 40-pixel width: one click.
                Assert.Equal(1, clicks);

                // Dragged off the button before lifting: no click.
                button.Tap(10, 80);
                // x 80 lies past the 40-pixel width, so the count stays at 1.
                Assert.Equal(1, clicks);
            }
        }
    }
}
