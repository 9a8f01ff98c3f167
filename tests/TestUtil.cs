using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// Answers the modal dialogs (message boxes and forms shown with ShowDialog) that open
    /// while a test runs the program's code.
    /// </summary>
    public static class Dialogs
    {
        /// <summary>
        /// Runs action; the n-th modal dialog that opens meanwhile is answered by answers[n]
        /// (the last answer serves the rest): it gets the form and returns the result that closes
        /// it. Returns, for each dialog answered, the message box's text or the form's title.
        /// </summary>
        public static List<string> Answer(Action action, params Func<Form, DialogResult>[] answers)
        {
            List<string> seen = new List<string>();
            HashSet<Form> answered = new HashSet<Form>();
            bool done = false;
            Thread watcher = new Thread(() =>
            {
                while (!Volatile.Read(ref done))
                {
                    Thread.Sleep(100);
                    Form[] open;
                    try { open = new List<Form>(Application.OpenForms.Cast()).ToArray(); }
                    catch (InvalidOperationException) { continue; }
                    foreach (Form form in open)
                    {
                        if (!form.Modal || !form.Visible || !form.IsHandleCreated || answered.Contains(form))
                            continue;
                        answered.Add(form);
                        FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        // A form seen while its Load still runs may close by itself (an automatic
                        // logon): it is neither answered nor counted.
                        form.BeginInvoke((Action)(() => {
                            if (form.DialogResult != DialogResult.None)
                                return;
                            Func<Form, DialogResult> answer;
                            lock (seen) {
                                answer = answers[Math.Min(seen.Count, answers.Length - 1)];
                                seen.Add(text != null ? (string)text.GetValue(form) : form.Text);
                            }
                            form.DialogResult = answer(form);
                        }));
                    }
                }
            });
            watcher.IsBackground = true;
            watcher.Start();
            try { action(); }
            finally { Volatile.Write(ref done, true); watcher.Join(); }
            return seen;
        }

        /// <summary>
        /// Runs action and answers every modal dialog with the given results in turn.
        /// </summary>
        public static List<string> Answer(Action action, params DialogResult[] results)
        {
            return Answer(action, Array.ConvertAll(results, r => (Func<Form, DialogResult>)(f => r)));
        }

        private static IEnumerable<Form> Cast(this FormCollection forms)
        {
            foreach (Form form in forms)
                yield return form;
        }
    }
}
