/*
 * When the child is set, it gets a scale-then-translate transform group. The zoom and pan state
 * lives in those two transforms, plus the drag start and the starting offset kept while the mouse
 * is captured. Wheel and button zooms both go through ZoomAt, which keeps one child point fixed on
 * screen, and any scale below 1 snaps back to Reset. Dragging records the start on button down,
 * captures the mouse on the child and moves the offset by the cursor's travel until button up
 * releases it.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Lantedor.ITS.DMS.Client.Controls
{
    /// <summary>
    /// A border whose child can be zoomed with the mouse wheel (about the cursor) or the zoom
    /// buttons, and panned by dragging; Reset shows it whole again.
    /// </summary>
    public class ZoomBorder : Border
    {
        /// <summary>
        /// Each wheel notch or button press multiplies or divides the scale by this. Two zoom-ins
        /// give 1.44.
        /// </summary>
        private const double ZoomStep = 1.2;

        private UIElement m_child;
        private Point m_origin;
        private Point m_start;

        public override UIElement Child
        {
            get { return base.Child; }
            set
            {
                // Setting the same child again does not rebuild its transforms. A null child
                // leaves m_child and its transforms as they were.
                if (value != null && value != Child)
                    Initialize(value);
                base.Child = value;
            }
        }

        private ScaleTransform GetScaleTransform(UIElement element)
        {
            // Expects RenderTransform to be the group Initialize built. Any other transform makes
            // the cast throw.
            return (ScaleTransform)((TransformGroup)element.RenderTransform).Children.First(tr => tr is ScaleTransform);
        }

        private TranslateTransform GetTranslateTransform(UIElement element)
        {
            return (TranslateTransform)((TransformGroup)element.RenderTransform).Children.First(tr => tr is TranslateTransform);
        }

        private void Initialize(UIElement element)
        {
            m_child = element;
            var group = new TransformGroup();
            group.Children.Add(new ScaleTransform());
            group.Children.Add(new TranslateTransform());
            m_child.RenderTransform = group;
            // With the origin at the top-left, the translate values are plain offsets of the
            // child's corner.
            m_child.RenderTransformOrigin = new Point(0.0, 0.0);
            // Clipping keeps the enlarged child inside the border.
            ClipToBounds = true;
            // A positive delta zooms in. The cursor is taken in the child's own coordinates, as
            // ZoomAt expects.
            MouseWheel += (sender, e) => ZoomAt(e.GetPosition(m_child), e.Delta > 0 ? ZoomStep : 1 / ZoomStep);
            MouseLeftButtonDown += OnMouseLeftButtonDown;
            MouseLeftButtonUp += (sender, e) => m_child.ReleaseMouseCapture();
            MouseMove += OnMouseMove;
        }

        /// <summary>
        /// The current scale of the child, 1 when it is shown whole.
        /// </summary>
        public double GetZoom()
        {
            // Only ScaleX is read, since ZoomAt and Reset always set both axes to the same value.
            return m_child == null ? 1.0 : GetScaleTransform(m_child).ScaleX;
        }

        public void Reset()
        {
            if (m_child == null)
                return;
            var st = GetScaleTransform(m_child);
            st.ScaleX = 1.0;
            st.ScaleY = 1.0;
            var tt = GetTranslateTransform(m_child);
            tt.X = 0.0;
            tt.Y = 0.0;
        }

        public void ZoomIn()
        {
            ZoomAtCenter(ZoomStep);
        }

        public void ZoomOut()
        {
            ZoomAtCenter(1 / ZoomStep);
        }

        private void ZoomAtCenter(double factor)
        {
            if (m_child == null)
                return;
            // The border's centre, turned into child coordinates, is the fixed point.
            var center = TranslatePoint(new Point(ActualWidth / 2, ActualHeight / 2), m_child);
            ZoomAt(center, factor);
        }

        /// <summary>
        /// Scales by factor while the point of the child under relative stays in place; the scale
        /// never goes below 1.
        /// </summary>
        private void ZoomAt(Point relative, double factor)
        {
            if (m_child == null)
                return;
            var st = GetScaleTransform(m_child);
            var tt = GetTranslateTransform(m_child);
            var zoom = st.ScaleX * factor;
            // At scale 1.0 a zoom-out gives about 0.83, which is below 1, so Reset runs and also
            // clears the pan.
            if (zoom < 1.0)
            {
                Reset();
                return;
            }
            // The point's position on screen before scaling. For example, child x 10 at scale 1
            // and offset 0 sits at 10. After zooming to 1.2, tt.X becomes 10 - 12 = -2, so the
            // point stays at 10.
            var absoluteX = relative.X * st.ScaleX + tt.X;
            var absoluteY = relative.Y * st.ScaleY + tt.Y;
            st.ScaleX = zoom;
            st.ScaleY = zoom;
            tt.X = absoluteX - relative.X * zoom;
            tt.Y = absoluteY - relative.Y * zoom;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var tt = GetTranslateTransform(m_child);
            // The start is taken in the border's coordinates, which the transforms do not move, so
            // the drag distance is not scaled by the zoom.
            m_start = e.GetPosition(this);
            m_origin = new Point(tt.X, tt.Y);
            m_child.CaptureMouse();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Moves only during a drag, that is while the child holds the mouse capture.
            if (!m_child.IsMouseCaptured)
                return;
            var tt = GetTranslateTransform(m_child);
            // v is start minus current, so the offset follows the cursor. Dragging 5 px right
            // gives v.X = -5, and X becomes origin + 5.
            var v = m_start - e.GetPosition(this);
            tt.X = m_origin.X - v.X;
            tt.Y = m_origin.Y - v.Y;
        }
    }
}
