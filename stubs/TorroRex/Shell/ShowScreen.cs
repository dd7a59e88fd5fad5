// Stand-in for the host's common shell screen requests: ShowScreenEvent, ShowScreenEventArgs, ShowScreenOptions, ShowScreenReuseOptions.
using System;
using Microsoft.Practices.Composite.Presentation.Events;

namespace BelneLia.Visualisation.CommonShell.Infrastructure
{
    public enum ShowScreenReuseOptions
    {
        ReuseScreen,
    }

    public class ShowScreenOptions
    {
        public bool CreateNewTab { get; set; }

        public string PaneName { get; set; }

        public ShowScreenReuseOptions ReuseExisting { get; set; }
    }

    public class ShowScreenEventArgs : EventArgs
    {
        private ShowScreenOptions options;

        public string ScreenFactoryKey { get; set; }

        public ScreenSubject ScreenSubject { get; set; }

        public bool ForceRedisplay { get; set; }

        public void ApplyShowScreenOptions(ShowScreenOptions options)
        {
            this.options = options;
        }
    }

    public class ShowScreenEvent : CompositePresentationEvent<ShowScreenEventArgs>
    {
    }
}
