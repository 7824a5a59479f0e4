/*
 * Makes a button open its own context menu directly below it when clicked. OnAttached hooks the
 * click, the click opens the menu and subscribes to its Closed event, and the Closed handler
 * clears the open flag and removes that subscription.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;

namespace Lantedor.ITS.DMS.Client.Behaviors
{
    public class DropDownButtonBehavior : Behavior<Button>
    {
        /// <summary>
        /// Number of Closed subscriptions still attached. It goes up by one on each opening and
        /// down by one on each close, using Interlocked.
        /// </summary>
        private long m_attachedCount;

        /// <summary>
        /// Set from the opening click until the menu's Closed event. While it is set, further
        /// clicks return early, so Closed is never subscribed twice for one opening.
        /// </summary>
        private bool m_isContextMenuOpen;

        protected override void OnAttached()
        {
            base.OnAttached();
            // Passing true for handledEventsToo makes this handler run even after another handler
            // has marked the click as handled.
            AssociatedObject.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(AssociatedObject_Click), true);
        }

        private void AssociatedObject_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;

            if (button?.ContextMenu == null)
            {
                return;
            }

            if (m_isContextMenuOpen)
            {
                return;
            }

            button.ContextMenu.AddHandler(ContextMenu.ClosedEvent, new RoutedEventHandler(ContextMenu_Closed), true);
            Interlocked.Increment(ref m_attachedCount);
            // The menu is positioned against the button and below it, instead of at the mouse
            // pointer.
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.Placement = PlacementMode.Bottom;
            button.ContextMenu.IsOpen = true;

            m_isContextMenuOpen = true;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.RemoveHandler(ButtonBase.ClickEvent, new RoutedEventHandler(AssociatedObject_Click));
        }

        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            m_isContextMenuOpen = false;

            ContextMenu contextMenu = sender as ContextMenu;

            if (contextMenu == null)
            {
                return;
            }

            contextMenu.RemoveHandler(ContextMenu.ClosedEvent, new RoutedEventHandler(ContextMenu_Closed));
            Interlocked.Decrement(ref m_attachedCount);
        }
    }
}
