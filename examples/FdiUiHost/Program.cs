/*
 * Runs a WPF host for one device menu. Main wires a host site, the engine's window factory and UIP
 * manager, and a device instance UI manager, then asks for the UID renderer of the menu given as
 * first argument. When the renderer arrives, its content, the overlay grid and the popup are
 * stacked in the window. UIPs reported as created are collected, and the window's closing waits
 * until the operational ones have been closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Fdi.Ui;
using Fdi.Ui.DefaultUipManager;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Dtm.Ui;
using uFDI.Infrastructure.Frame;

namespace FdiUiHost
{
    /// <summary>
    /// Does the FDI host's part: creates the engine's window factory, UIP manager and device instance UI manager,
    /// creates the UID renderer for the device's root menu and shows it with its menu tree in a window, its status
    /// and unhandled exceptions on the console. It keeps the UIPs the engine reports and closes them before its window.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // Without an argument the device's root menu is shown.
            string rootMenu = args.Length > 0 ? args[0] : "/device_root_menu/UID";
            var application = new Application();
            var device = new DeviceStandIn();
            var host = new HostSite(new ConsoleTrace());
            host.DeviceAccess = device;

            // Each edit context the engine asks for is a new DeviceEditContext over the same
            // device, whatever the parent context or dialog flag.
            var windowFactory = UiEngine.CreateDefaultDeviceWindowFactory(
                (parentEditContext, targetIsDialog) => new DeviceEditContext(device), host.Trace, "FDI host");
            var overlays = new Grid();
            var popup = new Border { Background = Brushes.White, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Padding = new Thickness(8),
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Visibility = Visibility.Collapsed,
                Child = new TextBlock { Text = "Applying the changes..." } };
            // Overlays go into one grid placed above the renderer; a value that is not a UIElement
            // arrives as null and is ignored.
            windowFactory.OverlayEventHandlerCallback = (invokeId, value, overlay, visibility) => ShowOverlay(overlays, value as UIElement, visibility);
            windowFactory.OverlayPopupHandlerCallback = visibility => popup.Visibility = visibility ? Visibility.Visible : Visibility.Collapsed;
            host.WindowManager = windowFactory;
            host.UipManager = UiEngine.CreateDefaultUipManager(host, windowFactory, new UipHostingSettings(uipHostProcessConnectTimeoutInMs: 45000));

            var uips = new List<IUipInfo>();
            host.UipManager.UipCreated += (sender, e) => uips.Add(e.UipInfo);

            var uiManager = UiEngine.CreateDeviceInstanceUiManager(host, new UidSettings(false, UidLayoutSettings.GenericLayoutSettings));
            var window = new Window { Title = "FDI host - " + rootMenu, Width = 1000, Height = 700 };
            window.Closing += (sender, e) => CloseUipsBeforeWindow(window, host.UipManager, uips, e);
            // The work is posted to the window's dispatcher, so the content is built on the
            // window's thread whichever thread completes the call.
            uiManager.BeginCreateUidRenderer(new DeviceEditContext(device), rootMenu, TraceEventTypes.Warning, Context.Online, null,
                asyncResult => window.Dispatcher.BeginInvoke(new Action(() =>
                {
                    IUidRenderer renderer;
                    try
                    {
                        renderer = uiManager.EndCreateUidRenderer(asyncResult);
                    }
                    catch (Exception failure)
                    {
                        // On failure a message takes the renderer's place, and the overlays and
                        // popup are never added.
                        window.Content = new TextBlock { Text = "The UID of " + rootMenu + " can't be shown: " + failure.Message, Margin = new Thickness(8) };
                        return;
                    }

                    renderer.StatusUi = new ConsoleStatus();
                    renderer.UnhandledException += (sender, e) => Console.WriteLine("Unhandled exception: " + e.ExceptionObject);
                    var content = new DockPanel();
                    if (renderer.MenuTreeView != null)
                    {
                        DockPanel.SetDock(renderer.MenuTreeView, Dock.Left);
                        content.Children.Add(renderer.MenuTreeView);
                    }
                    // Added last, the renderer fills the space the docked menu tree leaves.
                    content.Children.Add((UIElement)renderer);
                    var root = new Grid();
                    root.Children.Add(content);
                    // Later children of a grid are drawn on top, so the overlays cover the
                    // renderer and the popup covers both.
                    root.Children.Add(overlays);
                    root.Children.Add(popup);
                    window.Content = root;
                })), null);
            // Shows the window and runs the message loop until it closes; the renderer callback's
            // posted work runs in this loop.
            application.Run(window);
        }

        /// <summary>
        /// Keeps the window open while the engine closes the UIPs that still run (it asks each to close, RequestClose),
        /// then closes it.
        /// </summary>
        private static void CloseUipsBeforeWindow(Window window, IUipManager uipManager, List<IUipInfo> uips, CancelEventArgs e)
        {
            var running = uips.Where(uip => uip.Status == UipStatus.Operational).ToList();
            // Cleared so that the second Closing, raised by window.Close below once all UIPs are
            // done, finds none running and lets the window close.
            uips.Clear();
            if (running.Count == 0)
            {
                return;
            }

            // Example: two operational UIPs cancel this close and set open to 2; the first
            // callback drops it to 1, and the second drops it to 0 and posts Close.
            e.Cancel = true;
            int open = running.Count;
            foreach (IUipInfo uip in running)
            {
                uipManager.BeginCloseDtmUi(uip.InvokeId, asyncResult =>
                {
                    try
                    {
                        uipManager.EndCloseDtmUi(asyncResult);
                    }
                    catch (Exception ex)
                    {
                        // A failed close is only logged and still counts down below, so the window
                        // closes anyway.
                        Console.WriteLine("The UIP " + uip.Title + " did not close: " + ex.Message);
                    }

                    // Interlocked, because the close callbacks may finish on different threads.
                    if (Interlocked.Decrement(ref open) == 0)
                    {
                        window.Dispatcher.BeginInvoke(new Action(window.Close));
                    }
                }, null);
            }
        }

        private static void ShowOverlay(Grid overlays, UIElement element, bool visibility)
        {
            if (element == null)
            {
                return;
            }

            // The check keeps an element that is already shown from being added a second time.
            if (visibility && !overlays.Children.Contains(element))
            {
                overlays.Children.Add(element);
            }
            else if (!visibility)
            {
                overlays.Children.Remove(element);
            }
        }
    }
}
