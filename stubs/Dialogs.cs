// Stand-in for the MivaDex.Helpers dialog libraries (MsgBox, InputBox, ProgressDisplay, DeviceStatusDisplay):
// small working WinForms replacements. Each Factory.I may be replaced by a test's own call.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MivaDex.Helpers.MsgBox
{
    public interface IMsgBoxProvider
    {
        DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);
        DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);
    }

    public class Factory
    {
        public static Factory I = new Factory();
        public virtual IMsgBoxProvider New_MsgBoxProvider() { return new MsgBoxProvider(); }
    }

    class MsgBoxProvider : IMsgBoxProvider
    {
        public DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }

        public DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }
    }
}

namespace MivaDex.Helpers.InputBox
{
    public interface IInputBoxProvider
    {
        DialogResult ShowInputBox(string prompt, string title, string defaultText, bool masked, MessageBoxButtons buttons, out string text);
    }

    public class Factory
    {
        public static Factory I = new Factory();
        public virtual IInputBoxProvider New_InputBoxProvider() { return new InputBoxProvider(); }
    }

    class InputBoxProvider : IInputBoxProvider
    {
        public DialogResult ShowInputBox(string prompt, string title, string defaultText, bool masked, MessageBoxButtons buttons, out string text)
        {
            using (var form = new Form { Text = title, Size = new Size(420, 150), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent })
            {
                var box = new TextBox { Text = defaultText, UseSystemPasswordChar = masked, Bounds = new Rectangle(10, 35, 380, 20) };
                var buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
                var results = buttons == MessageBoxButtons.OKCancel ? new[] { DialogResult.Cancel, DialogResult.OK } : new[] { DialogResult.Cancel, DialogResult.No, DialogResult.Yes };
                foreach (var result in results)
                {
                    buttonPanel.Controls.Add(new Button { Text = result.ToString(), DialogResult = result });
                }
                form.AcceptButton = (IButtonControl)buttonPanel.Controls[results.Length - 1];
                form.CancelButton = (IButtonControl)buttonPanel.Controls[0];
                form.Controls.AddRange(new Control[] { new Label { Text = prompt, Bounds = new Rectangle(10, 10, 380, 20) }, box, buttonPanel });
                var answer = form.ShowDialog();
                text = box.Text;
                return answer;
            }
        }
    }
}

namespace MivaDex.Helpers.ProgressDisplay
{
    public interface IProgressDisplay
    {
        string Title { set; }
        Size Size { set; }
        ProgressBarStyle Style { set; }
        int MarqueeAnimationSpeed { set; }
        void Show(IWin32Window owner);
        void Close();
    }

    public class Factory
    {
        public static Factory I = new Factory();
        public virtual IProgressDisplay New_ProgressDisplay() { return new ProgressDisplay(); }
    }

    // Modal; Close may come from another thread, before or after Show.
    class ProgressDisplay : IProgressDisplay
    {
        readonly Form form = new Form { FormBorderStyle = FormBorderStyle.FixedDialog, ControlBox = false, StartPosition = FormStartPosition.CenterParent };
        readonly ProgressBar bar = new ProgressBar { Dock = DockStyle.Fill };
        bool closed;

        public ProgressDisplay() { form.Controls.Add(bar); }
        public string Title { set { form.Text = value; } }
        public Size Size { set { form.Size = value; } }
        public ProgressBarStyle Style { set { bar.Style = value; } }
        public int MarqueeAnimationSpeed { set { bar.MarqueeAnimationSpeed = value; } }

        public void Show(IWin32Window owner)
        {
            lock (form)
            {
                if (closed)
                {
                    return;
                }
                form.Shown += delegate { lock (form) { if (closed) form.Close(); } };
            }
            form.ShowDialog(owner);
        }

        public void Close()
        {
            lock (form)
            {
                closed = true;
                if (form.IsHandleCreated)
                {
                    form.BeginInvoke(new MethodInvoker(form.Close));
                }
            }
        }
    }
}

namespace MivaDex.Helpers
{
    public enum MessageType
    {
        Information,
        Warning
    }

    public class NotificationMessage
    {
        public NotificationMessage(string text, MessageType type) { Text = text; Type = type; }
        public string Text { get; }
        public MessageType Type { get; }
    }

    public class TableItem
    {
        public TableItem(string title, string value, Color titleColor, Color valueColor)
        {
            Title = title;
            Value = value;
            TitleColor = titleColor;
            ValueColor = valueColor;
        }

        public string Title { get; }
        public string Value { get; }
        public Color TitleColor { get; }
        public Color ValueColor { get; }
        public bool IsSeparator { get; private set; }

        public static TableItem CreateSeparator(string title)
        {
            return new TableItem(title, string.Empty, Color.Black, Color.Black) { IsSeparator = true };
        }
    }

    // A modal table of status rows with notification messages beneath; I may be replaced by a test's own.
    public class DeviceStatusDisplay
    {
        public static DeviceStatusDisplay I = new DeviceStatusDisplay();

        public static void ShowDialog(string title, List<TableItem> items, List<NotificationMessage> messages, IWin32Window owner)
        {
            I.Show(title, items ?? new List<TableItem>(), messages, owner);
        }

        public virtual void Show(string title, List<TableItem> items, List<NotificationMessage> messages, IWin32Window owner)
        {
            using (var form = new Form { Text = title, Size = new Size(460, 520), StartPosition = FormStartPosition.CenterParent })
            {
                var table = new ListView { View = View.Details, Dock = DockStyle.Fill, FullRowSelect = true };
                table.Columns.Add(string.Empty, 220);
                table.Columns.Add(string.Empty, 200);
                foreach (var item in items)
                {
                    var row = new ListViewItem(item.Title) { UseItemStyleForSubItems = false, ForeColor = item.TitleColor };
                    row.SubItems.Add(item.Value, item.ValueColor, table.BackColor, table.Font);
                    if (item.IsSeparator)
                    {
                        row.Font = new Font(table.Font, FontStyle.Bold);
                    }
                    table.Items.Add(row);
                }
                var notes = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Bottom, Height = 90, ForeColor = Color.DarkOrange };
                foreach (var message in messages)
                {
                    notes.AppendText(message.Text + System.Environment.NewLine);
                }
                var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                form.AcceptButton = form.CancelButton = ok;
                form.Controls.AddRange(new Control[] { table, notes, ok });
                form.ShowDialog(owner);
            }
        }
    }
}
