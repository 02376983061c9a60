// Stand-in for Prism 4's Microsoft.Practices.Prism.Interactivity.InteractionRequest, which no package source serves.
using System;

namespace Microsoft.Practices.Prism.Interactivity.InteractionRequest
{
    /// <summary>
    /// What a view shows for an interaction: a title and a content.
    /// </summary>
    public class Notification
    {
        public object Content { get; set; }
        public string Title { get; set; }
    }

    /// <summary>
    /// A notification whose answer the view writes back.
    /// </summary>
    public class Confirmation : Notification
    {
        public bool Confirmed { get; set; }
    }

    public class InteractionRequestedEventArgs : EventArgs
    {
        public InteractionRequestedEventArgs(Notification context, Action callback)
        {
            Context = context;
            Callback = callback;
        }

        /// <summary>
        /// The view calls this once the user has answered.
        /// </summary>
        public Action Callback { get; private set; }
        public Notification Context { get; private set; }
    }

    /// <summary>
    /// A view model raises it; the view subscribed to Raised shows the interaction and then calls back.
    /// </summary>
    public class InteractionRequest<T> where T : Notification
    {
        public event EventHandler<InteractionRequestedEventArgs> Raised;

        public void Raise(T context, Action<T> callback)
        {
            Raised?.Invoke(this, new InteractionRequestedEventArgs(context, () => callback?.Invoke(context)));
        }
    }
}
