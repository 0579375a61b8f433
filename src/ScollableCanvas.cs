using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace BRINEVO
{
    /// <summary>
    /// A strip beside the carousel: the mouse wheel over it turns the carousel one note a notch.
    /// </summary>
    public class ScollableCanvas : Canvas
    {
        private Viewport3DPanel v3dPanel;

        public ScollableCanvas(NotesList viewCon, Viewport3DPanel v3dPanel)
        {
            this.v3dPanel = v3dPanel;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            // Wheel down brings the next note to the middle, wheel up the previous one.
            v3dPanel.ReLayout(v3dPanel.CurrentMidIndex - Math.Sign(e.Delta));
        }
    }
}
