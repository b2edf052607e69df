using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// Drives forms on the test's thread: pumps messages until a condition holds, answers a modal
/// dialog when it opens, and reads a form's private controls.
/// </summary>
public static class FormDriver
{
    static readonly Dictionary<Form, DateTime> modalSince = new Dictionary<Form, DateTime>();
    static readonly System.Threading.Timer watchdog;

    static FormDriver()
    {
        watchdog = new System.Threading.Timer(CloseForgottenDialogs, null, 5000, 5000);
    }

    /// <summary>
    /// A modal dialog that no test answers would stop the whole run; after a minute it is
    /// closed, and the test that opened it fails on its own checks.
    /// </summary>
    static void CloseForgottenDialogs(object state)
    {
        Form[] forms;
        try
        {
            forms = Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray();
        }
        catch (InvalidOperationException)
        {
            return;
        }
        lock (modalSince)
        {
            foreach (Form form in forms)
            {
                if (!modalSince.ContainsKey(form))
                {
                    modalSince[form] = DateTime.Now;
                }
                else if (DateTime.Now - modalSince[form] > TimeSpan.FromMinutes(1))
                {
                    Console.Error.WriteLine("closing the forgotten dialog " + form.Text);
                    form.BeginInvoke(new Action(form.Close));
                }
            }
        }
    }

    public static void Pump(Func<bool> done, int timeoutMs = 10000)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(watch.ElapsedMilliseconds < timeoutMs, "timed out");
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    /// <summary>
    /// Runs answer on the first open form of exactly type T, from a timer that also ticks inside modal
    /// loops.
    /// </summary>
    public static void WhenOpen<T>(Action<T> answer) where T : Form
    {
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            foreach (Form form in Application.OpenForms)
            {
                // A form waits while a dialog it opened is shown: an answer that pumps messages
                // inside that dialog's modal loop would hold the loop open.
                if (form.GetType() == typeof(T) && form.Visible && !Application.OpenForms.Cast<Form>().Any(f => f.Owner == form && f.Modal && f.Visible))
                {
                    timer.Dispose();
                    try
                    {
                        answer((T)form);
                    }
                    catch (Exception ex)
                    {
                        // The test's own checks fail then; the dialog must not stay open.
                        Console.Error.WriteLine(ex);
                        form.Close();
                    }
                    return;
                }
            }
        };
        timer.Start();
    }

    public static T Get<T>(object owner, string name)
    {
        for (Type type = owner.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (field != null) return (T)field.GetValue(owner);
        }
        throw new MissingFieldException(owner.GetType().Name, name);
    }

    public static void Call(object owner, string method, params object[] args)
    {
        owner.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, args);
    }

    /// <summary>
    /// Clicks the button below parent whose text is given.
    /// </summary>
    public static void Click(Control parent, string text)
    {
        Button button = Find<Button>(parent, b => b.Text == text);
        Assert.True(button != null, "no button " + text);
        button.PerformClick();
    }

    public static T Find<T>(Control parent, Func<T, bool> match) where T : Control
    {
        foreach (Control control in parent.Controls)
        {
            if (control is T && match((T)control)) return (T)control;
            T found = Find(control, match);
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>
    /// Takes back the process-wide exception handlers that owner attached, so that they do not
    /// answer the errors of later tests.
    /// </summary>
    public static void DetachGlobalHandlers(object owner)
    {
        Application.ThreadException -= (ThreadExceptionEventHandler)Delegate.CreateDelegate(typeof(ThreadExceptionEventHandler), owner, "Application_ThreadException");
        AppDomain.CurrentDomain.UnhandledException -= (UnhandledExceptionEventHandler)Delegate.CreateDelegate(typeof(UnhandledExceptionEventHandler), owner, "CurrentDomain_UnhandledException");
    }
}
