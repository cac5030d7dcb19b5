using System;
using System.Windows;

namespace LaunchPad.Core.Controls.Tracks.CanvasVirtualization
{
    /// <summary>
    /// An item of a VirtualCanvas that makes its visual only when the canvas asks for it.
    /// </summary>
    public interface IVirtualChild
    {
        /// <summary>
        /// Where the visual is placed, in content canvas units.
        /// </summary>
        Rect Bounds { get; }

        event EventHandler BoundsChanged;

        /// <summary>
        /// The visual made by CreateVisual, or null.
        /// </summary>
        UIElement Visual { get; }

        UIElement CreateVisual(VirtualCanvas parent);

        void DisposeVisual();
    }
}
