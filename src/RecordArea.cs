using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ScreencastRecorder
{
    /// <summary>
    /// A borderless window that draws a frame, FrameWidth wide, around the area to record. It keeps
    /// behind the program windows, so that the window fitted into the area shows inside the frame
    /// and is what gets recorded; once the state leaves Choosing the window is only its frame.
    /// While Choosing, dragging inside moves the area and dragging an edge or a corner resizes it;
    /// the area stays inside boundSize. The frame's colour shows the DrawAreaStates.
    /// </summary>
    public class RecordArea : Form
    {
        public const int FrameWidth = 8;
        private const int Grip = 2 * FrameWidth;
        private const int MinSize = 16;

        private Size boundSize;
        private Rectangle selection;
        private DrawAreaStates drawState = DrawAreaStates.Choosing;
        private MoveStates moveState = MoveStates.None;
        private Point dragStart;
        private Rectangle dragFrom;

        public RecordArea(Rectangle location, Size boundSize)
        {
            this.boundSize = boundSize;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            ResizeRedraw = true;
            SelectionLocation = location;
        }

        /// <summary>
        /// The area to record; the window itself is the area with the frame around it.
        /// </summary>
        public Rectangle SelectionLocation
        {
            get { return selection; }
            set
            {
                selection = value;
                Bounds = Rectangle.Inflate(value, FrameWidth, FrameWidth);
            }
        }

        public DrawAreaStates DrawState
        {
            get { return drawState; }
            set
            {
                drawState = value;
                Invalidate();
                if (value == DrawAreaStates.Choosing || Region != null)
                    return;

                // From the recording on only the frame shows, and the inside is what lies beneath.
                // Mono paints within the Region alone but redraws the screen beneath only as the
                // window is hidden, so the window is shown again.
                Region frame = new Region(new Rectangle(Point.Empty, Size));
                frame.Exclude(new Rectangle(FrameWidth, FrameWidth, selection.Width, selection.Height));
                Hide();
                Region = frame;
                Show();
                SendToBack();
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            SendToBack();
        }

        /// <summary>
        /// Mono's SendToBack leaves a top-level window where it is, so there its X driver lowers it.
        /// </summary>
        private new void SendToBack()
        {
            base.SendToBack();
            Type x = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI");
            if (x != null)
                x.GetMethod("SetZOrder", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { Handle, IntPtr.Zero, false, true });
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Color c = drawState == DrawAreaStates.Choosing ? Color.RoyalBlue
                : drawState == DrawAreaStates.Record ? Color.Red
                : drawState == DrawAreaStates.Pause ? Color.Orange : Color.Gray;

            using (Pen p = new Pen(c, FrameWidth))
                e.Graphics.DrawRectangle(p, FrameWidth / 2, FrameWidth / 2, Width - FrameWidth, Height - FrameWidth);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (drawState != DrawAreaStates.Choosing)
                return;

            moveState = HitTest(e.Location, Size);
            dragStart = PointToScreen(e.Location);
            dragFrom = selection;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (moveState == MoveStates.None)
                return;

            Point p = PointToScreen(e.Location);
            SelectionLocation = Drag(dragFrom, moveState, p.X - dragStart.X, p.Y - dragStart.Y, boundSize);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            moveState = MoveStates.None;
            SendToBack();
        }

        /// <summary>
        /// Within Grip of an edge is that edge, within Grip of two is their corner, and the rest is
        /// inside. The MoveStates values are the flags up 8, right 4, left 2 and down 1, so the
        /// edges combine into the corners and none of them gives MoveAll.
        /// </summary>
        internal static MoveStates HitTest(Point p, Size window)
        {
            int s = 0;
            if (p.Y < Grip) s |= (int)MoveStates.ResizeU;
            if (p.Y >= window.Height - Grip) s |= (int)MoveStates.ResizeB;
            if (p.X < Grip) s |= (int)MoveStates.ResizeL;
            if (p.X >= window.Width - Grip) s |= (int)MoveStates.ResizeR;
            return (MoveStates)s;
        }

        /// <summary>
        /// The area after dragging by dx, dy from the area from: moved whole, or with the dragged
        /// edges moved, kept inside bound and no smaller than MinSize.
        /// </summary>
        internal static Rectangle Drag(Rectangle from, MoveStates state, int dx, int dy, Size bound)
        {
            if (state == MoveStates.MoveAll)
                return new Rectangle(Clamp(from.X + dx, 0, bound.Width - from.Width),
                    Clamp(from.Y + dy, 0, bound.Height - from.Height), from.Width, from.Height);

            int left = from.Left, top = from.Top, right = from.Right, bottom = from.Bottom;
            if ((state & MoveStates.ResizeL) != 0) left = Clamp(left + dx, 0, right - MinSize);
            if ((state & MoveStates.ResizeR) != 0) right = Clamp(right + dx, left + MinSize, bound.Width);
            if ((state & MoveStates.ResizeU) != 0) top = Clamp(top + dy, 0, bottom - MinSize);
            if ((state & MoveStates.ResizeB) != 0) bottom = Clamp(bottom + dy, top + MinSize, bound.Height);
            return Rectangle.FromLTRB(left, top, right, bottom);
        }

        private static int Clamp(int v, int min, int max)
        {
            return Math.Max(min, Math.Min(max, v));
        }
    }
}
