using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LaunchPad.Core.Controls.Tracks.CanvasVirtualization
{
    /// <summary>
    /// Holds many virtual children on one content canvas, sized to hold them all so a ScrollViewer
    /// around it scrolls to the end. In this plain form RebuildVisuals realises every child.
    /// </summary>
    public class VirtualCanvas : ContentControl
    {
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
        /// The scroll step, in pixels, for a host that scrolls by lines; the ScrollViewer around
        /// this plain form scrolls the content canvas itself.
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
    }
}
