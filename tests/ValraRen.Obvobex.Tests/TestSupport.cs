using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// Windows Forms under Mono wants one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValraRen.Obvobex.Tests
{
    internal static class TestSupport
    {
        /// <summary>
        /// A designer field of a form or control.
        /// </summary>
        public static T Field<T>(object Owner, string Name)
        {
            return (T)Owner.GetType().GetField(Name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(Owner);
        }

        /// <summary>
        /// Pumps the UI until the condition holds; false after the timeout.
        /// </summary>
        public static bool WaitFor(Func<bool> Condition, int Milliseconds = 20000)
        {
            var Watch = Stopwatch.StartNew();
            while (!Condition())
            {
                if (Watch.ElapsedMilliseconds > Milliseconds) return false;
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>
        /// Closes the next message box shown within the timeout and gives its text.
        /// </summary>
        public static Func<string> CatchMessageBox()
        {
            string Text = null;
            var Timer = new Timer { Interval = 50 };
            Timer.Tick += (s, e) =>
            {
                foreach (Form Open in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (Open.GetType().Name.Contains("MessageBox"))
                    {
                        // Mono draws the message itself: it is one of the form's string fields.
                        Text = string.Join("\n", Open.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Select(f => f.GetValue(Open)).OfType<string>());
                        Open.Close();
                        Timer.Stop();
                    }
                }
            };
            Timer.Start();
            return () => Text;
        }
    }
}
