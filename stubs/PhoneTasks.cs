// Stand-ins for the phone's Microsoft.Phone.Tasks (store review and web browser launchers) and
// System.Windows' UI dispatcher. There is no phone shell here: a task writes a line to the console,
// and the dispatcher runs the action at once.
using System;

namespace Microsoft.Phone.Tasks
{
    public class MarketplaceReviewTask
    {
        public void Show() { Console.WriteLine("[marketplace review] opened"); }
    }

    public class WebBrowserTask
    {
        public Uri Uri { get; set; }

        public void Show() { Console.WriteLine("[web browser] " + Uri); }
    }
}

namespace System.Windows
{
    public class Dispatcher
    {
        public void BeginInvoke(Action action) { action(); }
    }

    public class Deployment
    {
        public static readonly Deployment Current = new Deployment();

        public readonly Dispatcher Dispatcher = new Dispatcher();
    }
}
