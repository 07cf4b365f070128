// Stand-in for MivaDex.Helpers.WizardControl: a plain page host with Back, Next, Done and Cancel buttons.
using System;
using System.Windows.Forms;

namespace MivaDex.Helpers.WizardControl
{
    public delegate void WizardDoneEventHandler();

    public delegate void WizardCanceledEventHandler();

    public interface IWizard
    {
        Control View { get; }
        void SubscribeWizardDoneEvent(WizardDoneEventHandler handler);
        void SubscribeWizardCanceledEvent(WizardCanceledEventHandler handler);
    }

    public class Wizard : IWizard
    {
        readonly Control[] pages;
        readonly Panel view = new Panel { Dock = DockStyle.Fill };
        readonly Panel pageHost = new Panel { Dock = DockStyle.Fill };
        readonly Button back = new Button { Name = "Back", Text = "< Back" };
        readonly Button next = new Button { Name = "Next", Text = "Next >" };
        readonly Button done = new Button { Name = "Done", Text = "Done" };
        readonly Button cancel = new Button { Name = "Cancel", Text = "Cancel" };
        WizardDoneEventHandler doneHandlers;
        WizardCanceledEventHandler canceledHandlers;
        int index;

        // Called with the page's index before it is left forward; false keeps it shown.
        public Func<int, bool> Leaving = page => true;

        public Wizard(bool allowCancellation, params Control[] pages)
        {
            this.pages = pages;
            foreach (var page in pages)
            {
                page.Dock = DockStyle.Fill;
            }
            pageHost.Controls.AddRange(pages);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { cancel, done, next, back });
            cancel.Visible = allowCancellation;
            view.Controls.Add(pageHost);
            view.Controls.Add(buttons);
            back.Click += delegate { ShowPage(index - 1); };
            next.Click += delegate { if (Leaving(index)) ShowPage(index + 1); };
            done.Click += delegate { if (Leaving(index)) doneHandlers?.Invoke(); };
            cancel.Click += delegate { canceledHandlers?.Invoke(); };
            ShowPage(0);
        }

        public Control View { get { return view; } }

        public void ShowPage(int page)
        {
            index = page;
            for (int i = 0; i < pages.Length; i++)
            {
                pages[i].Visible = i == page;
            }
            back.Enabled = page > 0;
            next.Visible = page < pages.Length - 1;
            done.Visible = page == pages.Length - 1;
        }

        public void SubscribeWizardDoneEvent(WizardDoneEventHandler handler) { doneHandlers += handler; }

        public void SubscribeWizardCanceledEvent(WizardCanceledEventHandler handler) { canceledHandlers += handler; }
    }
}
