// Stand-in for the Rg.Plugins.Popup package (not served here): PopupNavigation.Instance, a real
// popup stack. A pushed popup gets Application.Current as its parent (so MessagingCenter and
// resources reach it) until it is popped. Each change is made on the main thread and is done when
// the returned task is; the events let a host show the top popup and send it Appearing /
// Disappearing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImplementation();

        public static IReadOnlyList<PopupPage> PopupStack => Instance.PopupStack;
    }

    class PopupNavigationImplementation : IPopupNavigation
    {
        readonly List<PopupPage> stack = new List<PopupPage>();
        readonly ReadOnlyCollection<PopupPage> readOnlyStack;

        public PopupNavigationImplementation()
        {
            readOnlyStack = stack.AsReadOnly();
        }

        public event EventHandler<PopupNavigationEventArgs> Pushing;
        public event EventHandler<PopupNavigationEventArgs> Pushed;
        public event EventHandler<PopupNavigationEventArgs> Popping;
        public event EventHandler<PopupNavigationEventArgs> Popped;

        public IReadOnlyList<PopupPage> PopupStack => readOnlyStack;

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            return OnMainThread(() =>
            {
                if (page == null)
                {
                    throw new ArgumentNullException(nameof(page));
                }
                if (stack.Contains(page))
                {
                    throw new InvalidOperationException("The popup has been pushed already.");
                }
                var args = new PopupNavigationEventArgs(page, animate);
                Pushing?.Invoke(this, args);
                page.Parent = Application.Current;
                stack.Add(page);
                Pushed?.Invoke(this, args);
            });
        }

        public Task PopAsync(bool animate = true)
        {
            return OnMainThread(() =>
            {
                if (stack.Count == 0)
                {
                    throw new InvalidOperationException("No popup in PopupStack.");
                }
                Remove(stack[stack.Count - 1], animate);
            });
        }

        public Task PopAllAsync(bool animate = true)
        {
            return OnMainThread(() =>
            {
                if (stack.Count == 0)
                {
                    throw new InvalidOperationException("No popup in PopupStack.");
                }
                while (stack.Count > 0)
                {
                    Remove(stack[stack.Count - 1], animate);
                }
            });
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            return OnMainThread(() =>
            {
                if (page == null || !stack.Contains(page))
                {
                    throw new InvalidOperationException("The popup is not in PopupStack.");
                }
                Remove(page, animate);
            });
        }

        void Remove(PopupPage page, bool animate)
        {
            var args = new PopupNavigationEventArgs(page, animate);
            Popping?.Invoke(this, args);
            stack.Remove(page);
            page.Parent = null;
            Popped?.Invoke(this, args);
        }

        /// <summary>
        /// Runs the change at once on the main thread (or with no platform set up); from another
        /// thread it is posted to the main thread and the task ends when it has run.
        /// </summary>
        static Task OnMainThread(Action change)
        {
            bool invokeRequired;
            try
            {
                invokeRequired = Device.IsInvokeRequired;
            }
            catch (InvalidOperationException)
            {
                invokeRequired = false;
            }
            if (invokeRequired)
            {
                return Device.InvokeOnMainThreadAsync(change);
            }
            try
            {
                change();
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                return Task.FromException(ex);
            }
        }
    }
}
