using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace SetupBootstrapper.Tests
{
    /// <summary>
    /// Setup_Form opened on a test folder and used as a user uses it: its buttons, radio buttons,
    /// check boxes and keys, found by the names the form gives them.
    /// </summary>
    public class Wizard : IDisposable
    {
        public readonly Setup_Form Form;

        public Wizard(TestFolder folder)
        {
            Form = new Setup_Form(folder.Dir);
            Form.Show();
            Application.DoEvents();
        }

        public T Get<T>(string name) where T : Control
        {
            return (T)Form.Controls.Find(name, true).First();
        }

        public Setup Setup
        {
            get { return (Setup)field("setup"); }
        }

        object field(string name)
        {
            return typeof(Setup_Form).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        /// <summary>
        /// The name of the page on show.
        /// </summary>
        public string Page
        {
            get { return Form.Controls.OfType<Panel>().Single(p => p.Visible && p.Name.StartsWith("pn_")).Name; }
        }

        /// <summary>
        /// Clicks a button or radio button, or toggles a check box.
        /// </summary>
        public void Click(string name)
        {
            Control control = Get<Control>(name);
            if (control is Button)
                ((Button)control).PerformClick();
            else if (control is RadioButton)
                ((RadioButton)control).PerformClick();
            else
                ((CheckBox)control).Checked = !((CheckBox)control).Checked;
            Application.DoEvents();
        }

        /// <summary>
        /// Raises a control's own event handler (OnClick, OnMouseDown, OnLinkClicked, OnLeave).
        /// </summary>
        public static void Raise(Control control, string handler, EventArgs args)
        {
            control.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { args.GetType() }, null).Invoke(control, new object[] { args });
            Application.DoEvents();
        }

        public void RightClick(string name)
        {
            Raise(Get<Control>(name), "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 1, 1, 0));
        }

        /// <summary>
        /// The rows of the Customize page, in their order: the row panel and the box of choices.
        /// </summary>
        public List<Control[]> Rows
        {
            get { return ((IEnumerable<CustomSelectionForm>)field("customSelections")).Select(row => row.Controls).ToList(); }
        }

        /// <summary>
        /// The labels of a page, by their text.
        /// </summary>
        public List<string> Labels(string page)
        {
            return Get<Panel>(page).Controls.OfType<Label>().Where(l => l.Visible).Select(l => l.Text).ToList();
        }

        public void Key(Keys key)
        {
            Message message = new Message();
            typeof(Setup_Form).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new object[] { message, key });
            Application.DoEvents();
        }

        /// <summary>
        /// Clicks the button with this text on the next dialog that opens, when it opens, after
        /// the choice made in it, if any.
        /// </summary>
        public static void Answer(string button, Action<Form> choice = null)
        {
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    Button target = dialog.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == button);
                    if (target != null)
                    {
                        timer.Dispose();
                        if (choice != null)
                            choice(dialog);
                        target.PerformClick();
                    }
                }
            };
            timer.Start();
        }

        public void Dispose()
        {
            if (!Form.IsDisposed)
                Form.Dispose();
            Application.DoEvents();
        }
    }
}
