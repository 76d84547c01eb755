using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Closes message boxes and dialogs a program opens, recording their text.</summary>
    public static class Ui
    {
        /// <summary>Runs the action; each modal window it opens is answered with the next result.</summary>
        public static List<string> Answer(Action action, params DialogResult[] answers)
        {
            var seen = new List<string>();
            var queue = new Queue<DialogResult>(answers);
            var timer = new Timer { Interval = 50 };
            var known = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (known.Contains(f) || !f.Modal) continue;
                    seen.Add(MessageText(f));
                    f.DialogResult = queue.Count > 0 ? queue.Dequeue() : DialogResult.OK;
                    f.Close();
                }
            };
            timer.Start();
            try { action(); } finally { timer.Stop(); timer.Dispose(); }
            return seen;
        }

        public static string MessageText(Form f)
        {
            var field = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return field != null ? (string)field.GetValue(f) : f.Text;
        }

        public static T Get<T>(object o, string name)
        {
            for (var t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (f != null) return (T)f.GetValue(o);
            }
            throw new MissingFieldException(name);
        }

        public static void Set(object o, string name, object value)
        {
            for (var t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (f != null) { f.SetValue(o, value); return; }
            }
            throw new MissingFieldException(name);
        }

        public static void Click(object form, string button)
        {
            Get<Button>(form, button).PerformClick();
        }
    }
}
