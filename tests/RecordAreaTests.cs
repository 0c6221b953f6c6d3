/*
 * Tests the record area window and the window list of the record setup. The area starts where the
 * settings say, mouse handlers called by reflection move and resize it, and the setup writes it
 * back to the settings even when cancelled. Choosing a window from the list moves it into the
 * area, brings it to the front and remembers its program; a window that keeps its own size makes
 * the area take that size instead. The static Drag and HitTest methods are checked against tables
 * of cases.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static ScreencastRecorder.Persistence;

namespace ScreencastRecorder.Tests
{
    public class RecordAreaTests
    {
        /// <summary>
        /// Calls the form's protected OnMouseDown, OnMouseMove or OnMouseUp with a left button
        /// event at that point of its client area.
        /// </summary>
        static void Mouse(RecordArea ra, string what, Point at)
        {
            Ui.Call(ra, "OnMouse" + what, new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0));
        }

        /// <summary>Drags from a point of the area's window by dx, dy.</summary>
        static void Drag(RecordArea ra, Point from, int dx, int dy)
        {
            Mouse(ra, "Down", from);
            Mouse(ra, "Move", new Point(from.X + dx, from.Y + dy));
            Mouse(ra, "Up", new Point(from.X + dx, from.Y + dy));
        }

        /// <summary>
        /// Single fails when no window, or more than one, has that title.
        /// </summary>
        static Window Listed(RecordSetup rs, string title)
        {
            return Ui.Get<ListBox>(rs, "lbWindows").Items.Cast<Window>().Single(w => w.Title == title);
        }

        [Fact]
        public void RecordShowsTheAreaWhereItWasLeftAndDraggingMovesAndResizesIt()
        {
            Ui.Run(() =>
            {
                Persistor.Left = 200; Persistor.Top = 150; Persistor.Width = 320; Persistor.Height = 240;
                MainForm main = Ui.Main();
                Ui.Expect<RecordSetup>(rs =>
                {
                    RecordArea ra = Ui.Get<RecordArea>(rs, "ra");
                    Assert.False(main.Visible);
                    Assert.True(ra.Visible);
                    Assert.Equal(new Rectangle(200, 150, 320, 240), ra.SelectionLocation);
                    // The window is the selection grown by FrameWidth on every side, so the frame
                    // lies outside what is recorded.
                    Assert.Equal(Rectangle.Inflate(ra.SelectionLocation, RecordArea.FrameWidth, RecordArea.FrameWidth), ra.Bounds);

                    // From inside, the drag moves the area by 30, 20 to 230, 170.
                    Drag(ra, new Point(100, 100), 30, 20);
                    Assert.Equal(new Rectangle(230, 170, 320, 240), ra.SelectionLocation);
                    // From the bottom-right corner of the frame, the drag resizes by 40, 10 to 360
                    // by 250.
                    Drag(ra, new Point(ra.Width - 2, ra.Height - 2), 40, 10);
                    Assert.Equal(new Rectangle(230, 170, 360, 250), ra.SelectionLocation);
                    // A huge move stops where the right and bottom edges meet the screen's.
                    Drag(ra, new Point(100, 100), 5000, 5000);
                    Assert.Equal(Screen.PrimaryScreen.Bounds.Size, new Size(ra.SelectionLocation.Right, ra.SelectionLocation.Bottom));
                    // Back by 100 each way: the left edge becomes screen width - 360 - 100 and the
                    // top screen height - 250 - 100, the values checked below.
                    Drag(ra, new Point(100, 100), -100, -100);
                    Ui.Press(rs, "Cancel");
                });
                Ui.Call(main, "button1_Click", null, null);

                Assert.True(main.Visible);
                Size screen = Screen.PrimaryScreen.Bounds.Size;
                Rectangle left = new Rectangle(screen.Width - 460, screen.Height - 350, 360, 250);
                // Cancel still stores the area in the settings.
                Assert.Equal(left, new Rectangle(Persistor.Left, Persistor.Top, Persistor.Width, Persistor.Height));

                Ui.Expect<RecordSetup>(rs =>
                {
                    Assert.Equal(left, Ui.Get<RecordArea>(rs, "ra").SelectionLocation);
                    Ui.Press(rs, "Cancel");
                });
                Ui.Call(main, "button1_Click", null, null);
            });
        }

        [Fact]
        public void ChoosingAWindowFitsItIntoTheAreaBringsItToTheFrontAndIsRemembered()
        {
            // Both programs open at the same place, so which one is on top depends on the order
            // they are raised.
            Process xclock = Ui.XProgram("xclock", "-geometry 120x100+900+700"), xeyes = Ui.XProgram("xeyes", "-geometry 120x100+900+700");
            try
            {
                Ui.Run(() =>
                {
                    Rectangle area = new Rectangle(300, 200, 400, 300);
                    Persistor.Left = area.X; Persistor.Top = area.Y; Persistor.Width = area.Width; Persistor.Height = area.Height;
                    MainForm main = Ui.Main();
                    Ui.Expect<RecordSetup>(rs =>
                    {
                        Assert.Null(Ui.Get<ListBox>(rs, "lbWindows").SelectedItem);
                        // xeyes goes to the front first, so xclock is behind it when it is chosen.
                        Listed(rs, "xeyes").PullToFront();
                        Window clock = Listed(rs, "xclock");
                        Ui.Get<ListBox>(rs, "lbWindows").SelectedItem = clock;

                        // Choosing xclock moves and sizes it to the area and leaves the area
                        // unchanged; being last in GetWindows is what the test takes as the front.
                        Assert.Equal(area, clock.Location);
                        Assert.Equal(area, Ui.Get<RecordArea>(rs, "ra").SelectionLocation);
                        Assert.Equal("xclock", Win32.GetWindows().Last().Title);
                        Ui.Press(rs, "Cancel");
                    });
                    Ui.Call(main, "button1_Click", null, null);
                    // The chosen program is remembered and selected again when the setup reopens.
                    Assert.Equal("xclock", Persistor.SelectedProgram);

                    Ui.Expect<RecordSetup>(rs =>
                    {
                        Assert.Equal("xclock", ((Window)Ui.Get<ListBox>(rs, "lbWindows").SelectedItem).Title);
                        Ui.Press(rs, "Cancel");
                    });
                    Ui.Call(main, "button1_Click", null, null);
                });
            }
            finally
            {
                xclock.Kill();
                xeyes.Kill();
            }
        }

        [Fact]
        public void AWindowThatKeepsItsSizeGivesTheAreaItsPlace()
        {
            // A window of another thread that sizes itself back, as a program that refuses a size.
            Form refuser = null;
            ManualResetEvent shown = new ManualResetEvent(false);
            // The form runs its own message loop on another thread, so calls from the UI thread
            // act on it as on another program's window.
            Thread other = new Thread(() =>
            {
                refuser = new Form { Text = "fixed size", FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(50, 60, 200, 150) };
                refuser.Resize += (s, e) => refuser.Size = new Size(200, 150);
                refuser.Shown += (s, e) => shown.Set();
                Application.Run(refuser);
            });
            other.Start();
            // Waits until the window shows, so GetWindows can list it.
            shown.WaitOne();

            Ui.Run(() =>
            {
                Window w = Win32.GetWindows().Single(o => o.Title == "fixed size");
                // At the same size the window is moved and sized as asked; at a new size it sizes
                // itself back, so only the move counts; a handle of no window fails.
                Assert.Equal(SetLocResults.Sucess, w.SetWindowLocation(new Rectangle(70, 80, 200, 150)));
                Assert.Equal(SetLocResults.MovedOnly, w.SetWindowLocation(new Rectangle(300, 200, 400, 300)));
                Assert.Equal(SetLocResults.Failed, new Window("gone", (IntPtr)0x7ffffff).SetWindowLocation(new Rectangle(10, 10, 50, 50)));

                RecordArea ra = new RecordArea(new Rectangle(500, 400, 320, 240), Screen.PrimaryScreen.Bounds.Size);
                RecordSetup setup = new RecordSetup(ra, Screen.PrimaryScreen.Bounds.Size);
                setup.Show();
                Ui.Get<ListBox>(setup, "lbWindows").SelectedItem = Listed(setup, "fixed size");
                // The window keeps 200 by 150 at the area's corner, so the area takes that size at
                // 500, 400.
                Assert.Equal(new Rectangle(500, 400, 200, 150), ra.SelectionLocation);
            });
            // Closed on its own thread, which ends its message loop so Join returns.
            refuser.Invoke((MethodInvoker)refuser.Close);
            other.Join();
        }

        [Theory]
        [InlineData(MoveStates.ResizeU, 0, -10, 100, 90, 200, 160)]
        [InlineData(MoveStates.ResizeB, 0, 10, 100, 100, 200, 160)]
        [InlineData(MoveStates.ResizeL, -10, 0, 90, 100, 210, 150)]
        [InlineData(MoveStates.ResizeR, 10, 0, 100, 100, 210, 150)]
        [InlineData(MoveStates.ResizeUL, -10, -10, 90, 90, 210, 160)]
        [InlineData(MoveStates.ResizeUR, 10, -10, 100, 90, 210, 160)]
        [InlineData(MoveStates.ResizeBL, -10, 10, 90, 100, 210, 160)]
        [InlineData(MoveStates.ResizeBR, 10, 10, 100, 100, 210, 160)]
        [InlineData(MoveStates.MoveAll, 10, 10, 110, 110, 200, 150)]
        [InlineData(MoveStates.MoveAll, -500, 900, 0, 450, 200, 150)]
        [InlineData(MoveStates.ResizeUL, -500, -500, 0, 0, 300, 250)]
        [InlineData(MoveStates.ResizeBR, 900, 900, 100, 100, 700, 500)]
        [InlineData(MoveStates.ResizeR, -500, 0, 100, 100, 16, 150)]
        public void DraggingMovesOrResizesWithinTheScreen(MoveStates state, int dx, int dy, int x, int y, int width, int height)
        {
            // Area 100, 100, 200 by 150 on an 800 by 600 screen: ResizeUL by -500 clamps the top
            // left to 0, 0 and keeps the bottom right at 300, 250, giving 300 by 250; MoveAll by
            // -500, 900 clamps to x 0 and y 600 - 150 = 450; ResizeR by -500 stops at a width of
            // 16.
            Assert.Equal(new Rectangle(x, y, width, height),
                RecordArea.Drag(new Rectangle(100, 100, 200, 150), state, dx, dy, new Size(800, 600)));
        }

        [Theory]
        [InlineData(5, 5, MoveStates.ResizeUL)]
        [InlineData(100, 5, MoveStates.ResizeU)]
        [InlineData(215, 5, MoveStates.ResizeUR)]
        [InlineData(215, 80, MoveStates.ResizeR)]
        [InlineData(215, 160, MoveStates.ResizeBR)]
        [InlineData(100, 160, MoveStates.ResizeB)]
        [InlineData(5, 160, MoveStates.ResizeBL)]
        [InlineData(5, 80, MoveStates.ResizeL)]
        [InlineData(100, 80, MoveStates.MoveAll)]
        public void EdgesAndCornersResizeAndInsideMoves(int x, int y, MoveStates expected)
        {
            // On a 220 by 166 window, points near a corner pick the diagonal resize, points near
            // an edge the side resize, and points inside MoveAll.
            Assert.Equal(expected, RecordArea.HitTest(new Point(x, y), new Size(220, 166)));
        }
    }
}
