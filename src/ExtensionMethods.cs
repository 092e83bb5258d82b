/*
 * Adds Refresh, which lets a UI element be drawn at once while the calling code keeps the UI
 * thread busy.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace GrapeCity.Installers.Ultimate
{
    public static class ExtensionMethods
    {
        private static Action EmptyDelegate = delegate () { };

        public static void Refresh(this UIElement uiElement)
        {
            // Invoke waits until the dispatcher reaches Render priority, so pending layout and
            // rendering run before it returns; the shared empty delegate avoids a new allocation
            // per call.
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }
    }
}
