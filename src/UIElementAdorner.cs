/*
 * Draws a snapshot of a card over the Viewport3D holding it, painting it through a VisualBrush at
 * its size when the adorner was made. The constructor climbs the visual tree to that Viewport3D,
 * which becomes the adorned element. Each offset setter rebuilds one translation from both stored
 * values, so the copy moves without redrawing. Hit testing is off, so the copy takes no mouse
 * input.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace BRINEVO
{
    /// <summary>
    /// A copy of a dragged card drawn over the carousel panel that holds it. LeftOffset and TopOffset place
    /// the copy's top left corner in the panel, through the adorner's own MatrixTransform.
    /// </summary>
    public class UIElementAdorner : Adorner
    {
        private VisualBrush cardBrush;
        private Size cardSize;
        private MatrixTransform matrixTransform = new MatrixTransform();
        private double leftOffset, topOffset;

        public UIElementAdorner(UIElement card)
            : base(FindPanel(card))
        {
            cardBrush = new VisualBrush(card);
            // Size is a struct copied once here, so later resizes of the card leave the drawn
            // rectangle unchanged.
            cardSize = card.RenderSize;
            IsHitTestVisible = false;
            RenderTransform = matrixTransform;
        }

        public double LeftOffset
        {
            get { return leftOffset; }
            set
            {
                leftOffset = value;
                // For example, LeftOffset 30 with TopOffset 12 gives Matrix(1,0,0,1,30,12), a
                // shift of 30 right and 12 down.
                matrixTransform.Matrix = new Matrix(1, 0, 0, 1, leftOffset, topOffset);
            }
        }

        public double TopOffset
        {
            get { return topOffset; }
            set
            {
                topOffset = value;
                matrixTransform.Matrix = new Matrix(1, 0, 0, 1, leftOffset, topOffset);
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(cardBrush, null, new Rect(cardSize));
        }

        /// <summary>
        /// The search starts at the card itself, and the card must lie within a Viewport3D.
        /// </summary>
        private static UIElement FindPanel(DependencyObject card)
        {
            while (!(card is Viewport3D))
            {
                card = VisualTreeHelper.GetParent(card);
            }
            return (UIElement)card;
        }
    }
}
