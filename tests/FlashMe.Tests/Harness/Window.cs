using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FlashMe.User_Interface;

namespace FlashMe.Tests.Harness
{
    /// <summary>
    /// A window made by Program.CreateForm and run as Main runs it, with its own message loop on an
    /// STA thread. Each message box it shows is closed at once and its text kept in Messages.
    /// </summary>
    public sealed class Window : IDisposable
    {
        private readonly Thread thread;
        private readonly List<string> messages = new List<string>();

        public StartableForm Form { get; private set; }

        /// <summary>Returns once the window's Load (and with it the launcher's options) has run.</summary>
        public Window(params string[] args)
        {
            var loaded = new ManualResetEventSlim();
            thread = new Thread(() =>
            {
                Form = Program.CreateForm(args);
                Form.Load += delegate { loaded.Set(); };
                using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
                {
                    timer.Tick += delegate { CloseMessageBoxes(); };
                    timer.Start();
                    Application.Run(Form);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            if (!loaded.Wait(30000))
                throw new TimeoutException("the window did not load");
        }

        public string[] Messages
        {
            get { lock (messages) return messages.ToArray(); }
        }

        /// <summary>Runs on the window's thread.</summary>
        public T On<T>(Func<StartableForm, T> function) => (T)Form.Invoke(function, Form);

        /// <summary>Reads the named control of the window (e.g. "runButton") on the window's thread.</summary>
        public T Read<TControl, T>(string name, Func<TControl, T> read) where TControl : Control => On(f => read(Find<TControl>(f, name)));

        public void Click(string buttonName) => On(f => { Find<Button>(f, buttonName).PerformClick(); return 0; });

        public static T Find<T>(Control form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

        public static bool Until(Func<bool> condition, int timeoutMs = 30000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>True once the window has closed and its message loop ended.</summary>
        public bool Closed(int timeoutMs) => thread.Join(timeoutMs);

        /// <summary>On Mono a message box is a Form of its own; its text is a private field.</summary>
        private void CloseMessageBoxes()
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && !f.InvokeRequired).ToArray())
            {
                lock (messages)
                    messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
                box.Close();
            }
        }

        public void Dispose()
        {
            if (thread.IsAlive)
            {
                try { Form.BeginInvoke(new MethodInvoker(Form.Close)); } catch (InvalidOperationException) { }
                thread.Join(10000);
            }
        }
    }

    /// <summary>
    /// A name Mono lists as a serial port, /dev/ttyUSB&lt;process id&gt;&lt;number&gt; (unique to this test
    /// run), linked to a port; Dispose removes it.
    /// </summary>
    public sealed class ListedPort : IDisposable
    {
        public string Name { get; }

        public ListedPort(int number, string target)
        {
            Name = "/dev/ttyUSB" + Process.GetCurrentProcess().Id + number;
            Process.Start(new ProcessStartInfo("ln", $"-sfn \"{target}\" {Name}") { UseShellExecute = false }).WaitForExit();
            if (!File.Exists(Name))
                throw new IOException("could not link " + Name + " (writing /dev needs root)");
        }

        public void Dispose() => File.Delete(Name);
    }
}
