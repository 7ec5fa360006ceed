/*
 * Toggles DrawingCanvas.Topmost by activation state. It is set when the window loses activation
 * and cleared when it regains activation.
 */
using System;
using System.Windows;

namespace ObriTo
{
    public partial class WhiteboardCanvas : Window
    {
        public WhiteboardCanvas()
        {
            InitializeComponent();
        }
        private void DrawingCanvas_Deactivated(object sender, EventArgs e)
        {
            DrawingCanvas.Topmost = true;
        }

        private void DrawingCanvas_Activated(object sender, EventArgs e)
        {
            DrawingCanvas.Topmost = false;
        }
    }

}
