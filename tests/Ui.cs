/*
 * Drives WinForms code without a person: Handle runs an action while a 50 ms timer looks for newly
 * opened modal windows, records their text and closes each with the next queued result, and Answer
 * wraps fixed results as such handlers. Get, Set and Click reach fields and controls that forms
 * keep private, through reflection. Parallel test runs are turned off for the assembly, so no two
 * tests touch the shared open-forms list or static settings at once.
 */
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
            return Handle(action, answers.Select(a => (Func<Form, DialogResult>)(f => a)).ToArray());
        }

        /// <summary>Runs the action; each modal window it opens is given to the next handler, then closed with its result.</summary>
        public static List<string> Handle(Action action, params Func<Form, DialogResult>[] handlers)
        {
            var seen = new List<string>();
            var queue = new Queue<Func<Form, DialogResult>>(handlers);
            var timer = new Timer { Interval = 50 };
            // Forms open before the action starts are ignored, so only windows the action opens
            // are answered.
            var known = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            // The WinForms timer ticks on the UI thread and keeps ticking while a modal dialog
            // runs its own message loop inside the action.
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (known.Contains(f) || !f.Modal || !f.Visible) continue;
                    known.Add(f);
                    seen.Add(MessageText(f));
                    // Once the handlers run out, any further dialog is closed with OK.
                    var handler = queue.Count > 0 ? queue.Dequeue() : (form => DialogResult.OK);
                    // 後で実行し、ハンドラが開く次のダイアログにもこのタイマーが届くようにする
                    f.BeginInvoke(new Action(() =>
                    {
                        var result = handler(f);
                        // The handler may already have closed the form, so only a form that is
                        // still visible gets the result and is closed.
                        if (f.Visible)
                        {
                            f.DialogResult = result;
                            f.Close();
                        }
                    }));
                }
            };
            timer.Start();
            // The timer is stopped and disposed even if the action throws; the recorded texts are
            // in the order the windows appeared.
            try { action(); } finally { timer.Stop(); timer.Dispose(); }
            return seen;
        }

        public static string MessageText(Form f)
        {
            // When the form's type has a private instance field msgbox_text, its value is returned
            // as the text; otherwise the form caption is.
            var field = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return field != null ? (string)field.GetValue(f) : f.Text;
        }

        public static T Get<T>(object o, string name)
        {
            // Walks up the base types because GetField does not return private fields declared on
            // a base class; the most derived match wins, and a missing name throws
            // MissingFieldException.
            for (var t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (f != null) return (T)f.GetValue(o);
            }
            throw new MissingFieldException(name);
        }

        public static void Set(object o, string name, object value)
        {
            // Uses the same lookup as Get, but assigns the value instead of reading it.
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
