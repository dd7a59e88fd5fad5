// Stand-in for the host's context-menu support: ActionMenu<T>, GetActionsEventArgs<T>, DoActionEventArgs<T>.
using System;
using System.Collections.Generic;

namespace BelneLia.Visualisation.Controls.Support
{
    public class ActionMenu<T>
    {
        public ActionMenu(string caption, string id, EventHandler<DoActionEventArgs<T>> handler)
        {
            Caption = caption;
            Id = id;
            Handler = handler;
            Subitems = new List<ActionMenu<T>>();
        }

        public string Caption { get; }

        public string Id { get; }

        public EventHandler<DoActionEventArgs<T>> Handler { get; }

        public IList<ActionMenu<T>> Subitems { get; }

        public bool HasSubitems
        {
            get { return Subitems.Count > 0; }
        }
    }

    public class GetActionsEventArgs<T> : EventArgs
    {
        public GetActionsEventArgs()
        {
            Actions = new List<ActionMenu<T>>();
        }

        public IList<ActionMenu<T>> Actions { get; }
    }

    public class DoActionEventArgs<T> : EventArgs
    {
    }
}
