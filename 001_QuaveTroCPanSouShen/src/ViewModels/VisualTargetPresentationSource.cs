/*
 * Shows a visual tree through a HostVisual. VisualTargetPresentationSource makes that tree the
 * root of a VisualTarget attached to the HostVisual. VisualWrapper is a FrameworkElement that
 * holds a single Visual, such as the HostVisual, so that it can take part in normal layout.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Controls;

namespace QuaveTro.CPanSouShen.ViewModels
{
    public class VisualTargetPresentationSource : PresentationSource
    {
        private VisualTarget _visualTarget;

        public VisualTargetPresentationSource(HostVisual hostVisual)
        {
            _visualTarget = new VisualTarget(hostVisual);
        }

        public override Visual RootVisual
        {
            get
            {
                return _visualTarget.RootVisual;
            }
            set
            {
                // The old root is read before it is replaced so that RootChanged can be given both
                // roots.
                Visual oldRoot = _visualTarget.RootVisual;

                // Set the root visual of the VisualTarget.  This visual will
                // now be used to visually compose the scene.
                _visualTarget.RootVisual = value;

                // Tell the PresentationSource that the root visual has
                // changed.  This kicks off a bunch of stuff like the
                // Loaded event.
                RootChanged(oldRoot, value);

                // Kick off layout...
                UIElement rootElement = value as UIElement;

                if (rootElement != null)
                {
                    // No parent runs layout for this root, so it is measured with unlimited space
                    // and arranged at its desired size from the origin.
                    rootElement.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                    rootElement.Arrange(new Rect(rootElement.DesiredSize));
                }
            }
        }

        protected override CompositionTarget GetCompositionTargetCore()
        {
            return _visualTarget;
        }

        public override bool IsDisposed
        {
            // Always reports that the source is not disposed; nothing here releases the
            // VisualTarget.
            get { return false; }
        }
    }
}
namespace QuaveTro.CPanSouShen.ViewModels
{
    [System.Windows.Markup.ContentProperty("Child")]
    public class VisualWrapper : System.Windows.FrameworkElement
    {
        private System.Windows.Media.Visual _child;

        public System.Windows.Media.Visual Child
        {
            get { return _child; }
            set
            {
                // The old child is detached before the new one is attached, which keeps the visual
                // parent links consistent. Assigning null simply removes the current child.
                if (_child != null)
                {
                    this.RemoveVisualChild(_child);
                }

                _child = value;

                if (_child != null)
                {
                    this.AddVisualChild(_child);
                }
            }
        }

        protected override System.Windows.Media.Visual GetVisualChild(int index)
        {
            // Index 0 is the only valid child index. Any other index, or any index when there is
            // no child, throws.
            if (_child != null && index == 0)
            {
                return _child;
            }

            throw new ArgumentOutOfRangeException("index");
        }

        protected override int VisualChildrenCount
        {
            get { return (_child == null) ? 0 : 1; }
        }
    }
}
