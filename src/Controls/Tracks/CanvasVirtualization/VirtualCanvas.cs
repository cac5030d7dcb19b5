using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace LaunchPad.Core.Controls.Tracks.CanvasVirtualization
{
    /// <summary>
    /// Holds many virtual children on one content canvas, sized to hold them all, and scrolls it
    /// for the ScrollViewer around it (IScrollInfo, with CanContentScroll): the extent is the
    /// content canvas's size after its layout transform, the viewport is this control's own size,
    /// and the offset moves the content canvas the other way. In this plain form RebuildVisuals
    /// realises every child.
    /// </summary>
    public class VirtualCanvas : ContentControl, IScrollInfo
    {
        private Size _extent;
        private Size _viewport;
        private Vector _offset;

        public VirtualCanvas()
        {
            ContentCanvas = new Canvas();
            Content = ContentCanvas;

            VirtualChildren = new ObservableCollection<IVirtualChild>();
            VirtualChildren.CollectionChanged += VirtualChildrenCollectionChanged;

            UnmanagedChildren = new ObservableCollection<UIElement>();
            UnmanagedChildren.CollectionChanged += UnmanagedChildrenCollectionChanged;
        }

        /// <summary>
        /// The scroll step, in pixels, of a line.
        /// </summary>
        public Size SmallScrollIncrement { get; set; }

        public Canvas ContentCanvas { get; private set; }

        public ObservableCollection<IVirtualChild> VirtualChildren { get; private set; }

        /// <summary>
        /// Elements kept on the content canvas as they are, such as the playhead.
        /// </summary>
        public ObservableCollection<UIElement> UnmanagedChildren { get; private set; }

        public void AddVirtualChild(IVirtualChild child)
        {
            VirtualChildren.Add(child);
        }

        /// <summary>
        /// Makes every child's visual again, places each at its Bounds and sizes the content canvas
        /// to the children's extent.
        /// </summary>
        public void RebuildVisuals()
        {
            RemoveVisuals();

            double width = 0, height = 0;
            foreach (IVirtualChild child in VirtualChildren)
            {
                child.DisposeVisual();
                UIElement visual = child.CreateVisual(this);
                Place(child, visual);
                ContentCanvas.Children.Add(visual);
                width = Math.Max(width, child.Bounds.Right);
                height = Math.Max(height, child.Bounds.Bottom);
            }

            ContentCanvas.Width = width;
            ContentCanvas.Height = height;
        }

        private static void Place(IVirtualChild child, UIElement visual)
        {
            Canvas.SetLeft(visual, child.Bounds.Left);
            Canvas.SetTop(visual, child.Bounds.Top);
        }

        private void RemoveVisuals()
        {
            foreach (UIElement visual in ContentCanvas.Children.Cast<UIElement>().Except(UnmanagedChildren).ToList())
            {
                ContentCanvas.Children.Remove(visual);
            }
        }

        private void ChildBoundsChanged(object sender, EventArgs e)
        {
            var child = (IVirtualChild)sender;
            if (child.Visual != null)
            {
                Place(child, child.Visual);
            }
        }

        private void VirtualChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (IVirtualChild child in e.NewItems)
                    child.BoundsChanged += ChildBoundsChanged;
            }

            // A cleared collection reports no old items, so its visuals are found on the canvas.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                RemoveVisuals();
            }
        }

        private void UnmanagedChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (UIElement element in e.NewItems)
                    ContentCanvas.Children.Add(element);
            }

            if (e.OldItems != null)
            {
                foreach (UIElement element in e.OldItems)
                    ContentCanvas.Children.Remove(element);
            }
        }

        #region IScrollInfo

        public bool CanHorizontallyScroll { get; set; }

        public bool CanVerticallyScroll { get; set; }

        public ScrollViewer ScrollOwner { get; set; }

        public double ExtentWidth
        {
            get { return _extent.Width; }
        }

        public double ExtentHeight
        {
            get { return _extent.Height; }
        }

        public double ViewportWidth
        {
            get { return _viewport.Width; }
        }

        public double ViewportHeight
        {
            get { return _viewport.Height; }
        }

        public double HorizontalOffset
        {
            get { return _offset.X; }
        }

        public double VerticalOffset
        {
            get { return _offset.Y; }
        }

        /// <summary>
        /// The content is measured at its full size, which is the extent; this control asks for no
        /// more than the space it is given.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size extent = base.MeasureOverride(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            SetScrollData(extent, _viewport);
            return new Size(Math.Min(constraint.Width, extent.Width), Math.Min(constraint.Height, extent.Height));
        }

        /// <summary>
        /// The content is arranged at its full size, so none of it is cut off, less the offset, and
        /// shown through a viewport of this control's size.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            SetScrollData(_extent, arrangeSize);
            if (VisualChildrenCount > 0)
            {
                var child = (UIElement)GetVisualChild(0);
                child.Arrange(new Rect(new Point(-_offset.X, -_offset.Y),
                    new Size(Math.Max(arrangeSize.Width, _extent.Width), Math.Max(arrangeSize.Height, _extent.Height))));
            }

            return arrangeSize;
        }

        public void SetHorizontalOffset(double offset)
        {
            ScrollTo(new Vector(offset, _offset.Y));
        }

        public void SetVerticalOffset(double offset)
        {
            ScrollTo(new Vector(_offset.X, offset));
        }

        public void LineLeft()
        {
            SetHorizontalOffset(HorizontalOffset - SmallScrollIncrement.Width);
        }

        public void LineRight()
        {
            SetHorizontalOffset(HorizontalOffset + SmallScrollIncrement.Width);
        }

        public void LineUp()
        {
            SetVerticalOffset(VerticalOffset - SmallScrollIncrement.Height);
        }

        public void LineDown()
        {
            SetVerticalOffset(VerticalOffset + SmallScrollIncrement.Height);
        }

        public void PageLeft()
        {
            SetHorizontalOffset(HorizontalOffset - ViewportWidth);
        }

        public void PageRight()
        {
            SetHorizontalOffset(HorizontalOffset + ViewportWidth);
        }

        public void PageUp()
        {
            SetVerticalOffset(VerticalOffset - ViewportHeight);
        }

        public void PageDown()
        {
            SetVerticalOffset(VerticalOffset + ViewportHeight);
        }

        public void MouseWheelLeft()
        {
            LineLeft();
        }

        public void MouseWheelRight()
        {
            LineRight();
        }

        public void MouseWheelUp()
        {
            LineUp();
        }

        public void MouseWheelDown()
        {
            LineDown();
        }

        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return rectangle;
        }

        private void SetScrollData(Size extent, Size viewport)
        {
            if (extent != _extent || viewport != _viewport)
            {
                _extent = extent;
                _viewport = viewport;
                // The offset is kept within the new extent, which tells the owner as well.
                if (!ScrollTo(_offset) && ScrollOwner != null)
                {
                    ScrollOwner.InvalidateScrollInfo();
                }
            }
        }

        /// <summary>
        /// Moves the content canvas, at the next arrange, to the offset: kept between zero and the
        /// extent less the viewport, and at zero along a direction the owner does not scroll.
        /// Returns whether the offset changed.
        /// </summary>
        private bool ScrollTo(Vector offset)
        {
            offset.X = CanHorizontallyScroll ? Math.Max(0, Math.Min(offset.X, _extent.Width - _viewport.Width)) : 0;
            offset.Y = CanVerticallyScroll ? Math.Max(0, Math.Min(offset.Y, _extent.Height - _viewport.Height)) : 0;
            if (offset == _offset)
            {
                return false;
            }

            _offset = offset;
            InvalidateArrange();
            if (ScrollOwner != null)
            {
                ScrollOwner.InvalidateScrollInfo();
            }
            return true;
        }

        #endregion
    }
}
