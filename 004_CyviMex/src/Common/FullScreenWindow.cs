/*
 * Toggles a WPF window between its own bounds and a topmost window covering the whole monitor it
 * is on, saving the earlier size, position and state so OffFullScreen can put them back.
 * isFullScreen guards both methods, so a repeated call does nothing.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using Screen = System.Windows.Forms.Screen;

namespace CyviMex.Common
{
    public class FullScreenWindow
    {
        public bool isFullScreen;
        private Window window;
        private double LastHeight;
        private double LastWidth;
        private double LastTop;
        private double LastLeft;
        private WindowState LastState;
        
        public FullScreenWindow(Window _windows)
        {
            window = _windows;
        }

        public void OnFullScreen()
        {
            if (isFullScreen)
            {
                return;
            }
            // The state is read first and the window made Normal so the saved size and position
            // are the restorable ones and the new bounds take effect.
            LastState = window.WindowState;
            window.WindowState = WindowState.Normal;

            //フルスクリーン前の縦、横、位置を保存
            LastHeight = window.Height;
            LastWidth = window.Width;
            LastTop = window.Top;
            LastLeft = window.Left;

            //ウィンドウをスクリーン全体にめいいっぱい広げる
            window.Topmost = true;
            // Any height cap would stop the window reaching the monitor's full height, so it is
            // lifted.
            window.MaxHeight = System.Double.PositiveInfinity;
            // Uses the monitor that holds the window, which need not be the primary one.
            Screen screen = Screen.FromHandle(new WindowInteropHelper(window).Handle);
            window.Width = screen.Bounds.Width;
            window.Height = screen.Bounds.Height;
            window.Top = screen.Bounds.Height;
            window.Top = screen.Bounds.Top;
            window.Left = screen.Bounds.Left;
            isFullScreen = true;
        }

        public void OffFullScreen()
        {
            if (!isFullScreen)
            {
                return;
            }

            //ウィンドウをフルスクリーン以前の状態に戻す
            window.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            window.Topmost = false;
            window.Width = this.LastWidth;
            window.Height = this.LastHeight;
            window.Top = this.LastTop;
            window.Left = this.LastLeft;

            //最大化されていた場合は元に戻す
            if (LastState == WindowState.Maximized)
            {
                window.WindowState = WindowState.Maximized;
            }
            isFullScreen = false;
        }
    }
}
