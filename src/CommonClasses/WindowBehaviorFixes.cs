using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Shapes;

namespace RG.ControlIO.CommonClasses
{
    /// <summary>
    /// Drag and resize for a window without the system frame: the title bar and header drag it
    /// (a double click maximizes or restores it), and the edge rectangles resize it.
    /// </summary>
    public class WindowBehaviorFixes
    {
        private const int WM_SYSCOMMAND = 0x112;
        private const int SC_SIZE = 0xF000;

        private readonly Window window;
        private bool restoreOnMove;

        public WindowBehaviorFixes(Window window)
        {
            this.window = window;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// A double click toggles maximized. A press on a maximized window waits for the first
        /// move, which restores it under the mouse; otherwise the window is dragged at once.
        /// </summary>
        public void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                window.WindowState = window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
                return;
            }
            if (window.WindowState == WindowState.Maximized)
            {
                restoreOnMove = true;
                return;
            }
            window.DragMove();
        }

        public void Header_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            restoreOnMove = false;
        }

        /// <summary>
        /// Restores a maximized window being dragged, keeping the mouse at the same share of the
        /// title width, then drags it.
        /// </summary>
        public void Header_MouseMove(object sender, MouseEventArgs e)
        {
            if (!restoreOnMove || e.LeftButton != MouseButtonState.Pressed)
                return;
            restoreOnMove = false;

            Point mouse = e.GetPosition(window);
            double share = mouse.X / window.ActualWidth;
            // PointToScreen gives device pixels; Left and Top are device-independent units.
            Point screen = PresentationSource.FromVisual(window).CompositionTarget.TransformFromDevice.Transform(window.PointToScreen(mouse));
            window.WindowState = WindowState.Normal;
            window.Left = screen.X - window.RestoreBounds.Width * share;
            window.Top = screen.Y - mouse.Y;
            window.DragMove();
        }

        /// <summary>
        /// Starts the system resize from the edge named by the rectangle: rt_left, rt_right, rt_top,
        /// rt_topLeft, rt_topRight, rt_bottom, rt_bottomLeft or rt_bottomRight.
        /// </summary>
        public void resizeWindow(object sender)
        {
            int edge;
            switch (((Rectangle)sender).Name)
            {
                case "rt_left": edge = 1; break;
                case "rt_right": edge = 2; break;
                case "rt_top": edge = 3; break;
                case "rt_topLeft": edge = 4; break;
                case "rt_topRight": edge = 5; break;
                case "rt_bottom": edge = 6; break;
                case "rt_bottomLeft": edge = 7; break;
                case "rt_bottomRight": edge = 8; break;
                default: return;
            }
            SendMessage(new WindowInteropHelper(window).Handle, WM_SYSCOMMAND, (IntPtr)(SC_SIZE + edge), IntPtr.Zero);
        }

        /// <summary>
        /// Drags the window while the left button is held.
        /// </summary>
        public void dragWindow()
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
                window.DragMove();
        }
    }
}
