using System.Reflection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Calriro.Tests.App;

/// <summary>
/// Runs test bodies on one long-lived UI thread with a message loop, as the program's own thread,
/// and drives the program's forms the way a user would: clicks, keys and answers to its dialogs.
/// </summary>
internal static class Ui
{
    private static readonly Lazy<SynchronizationContext> s_context = new(StartThread);
    private static readonly Queue<Action<Form>> s_answers = new();
    private static readonly HashSet<Form> s_answered = [];
    private static readonly List<string> s_unexpected = [];

    private static SynchronizationContext StartThread()
    {
        SynchronizationContext? context = null;
        using var ready = new ManualResetEventSlim();
        var thread = new Thread(() =>
        {
            Application.EnableVisualStyles();
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            context = SynchronizationContext.Current;
            var dialogs = new System.Windows.Forms.Timer { Interval = 50 };
            dialogs.Tick += (_, _) => AnswerDialogs();
            dialogs.Start();
            ready.Set();
            Application.Run();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.Wait();
        return context!;
    }

    /// <summary>
    /// Runs <paramref name="body"/> on the UI thread and rethrows what it throws. A dialog that no
    /// answer was given for fails it too, with the dialog's text.
    /// </summary>
    public static void Run(Action body)
    {
        Exception? failure = null;
        var unexpected = "";
        s_context.Value.Send(_ =>
        {
            try { body(); }
            catch (Exception e) { failure = e; }
            finally
            {
                foreach (var form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose();
                if (s_unexpected.Count > 0) unexpected = "Unexpected dialog: " + string.Join("\n", s_unexpected) + "\n";
                s_unexpected.Clear();
                s_answered.Clear();
            }
        }, null);
        if (failure is not null || unexpected.Length > 0) throw new Xunit.Sdk.XunitException(unexpected + failure);
    }

    /// <summary>Pumps the message loop until <paramref name="done"/> holds; fails after the timeout.</summary>
    public static void Until(Func<bool> done, int timeoutMs = 10000, string? what = null)
    {
        var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!done())
        {
            if (DateTime.UtcNow > until) throw new TimeoutException("Timed out waiting for " + (what ?? "the program"));
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    /// <summary>Pumps the message loop for a while.</summary>
    public static void Pump(int ms)
    {
        var until = DateTime.UtcNow.AddMilliseconds(ms);
        while (DateTime.UtcNow < until)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    public static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(owner)!;

    /// <summary>Calls a form's or control's own handler, as its button, menu item or event would.</summary>
    public static void Handler(object owner, string name, EventArgs? e = null)
    {
        var method = owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic)!;
        method.Invoke(owner, [owner, e ?? EventArgs.Empty]);
    }

    public static void Protected(object owner, string name, params object[] arguments)
    {
        var types = arguments.Select(a => a.GetType()).ToArray();
        var method = owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic, null, types, null)!;
        method.Invoke(owner, arguments);
    }

    public static void Key(Control control, Keys keys) => Protected(control, "OnKeyDown", new KeyEventArgs(keys));

    /// <summary>The text of the toasts open now.</summary>
    public static List<string> Toasts() =>
        Application.OpenForms.OfType<Calriro.Services.Toast>().Select(t => t.Message.Text).ToList();

    public static void CloseToasts()
    {
        foreach (var toast in Application.OpenForms.OfType<Calriro.Services.Toast>().ToList()) toast.Close();
    }

    /// <summary>
    /// Answers the modal dialogs the program opens from now on, in turn, one answer each, until the
    /// result is disposed.
    /// </summary>
    public static IDisposable Answer(params Action<Form>[] answers)
    {
        foreach (var answer in answers) s_answers.Enqueue(answer);
        return new Answers();
    }

    private sealed class Answers : IDisposable
    {
        public void Dispose() => s_answers.Clear();
    }

    /// <summary>
    /// Gives each new modal dialog the next answer. A dialog with no answer left is noted for
    /// <see cref="Run"/> and closed, with every dialog open under it, so that the test goes on.
    /// </summary>
    private static void AnswerDialogs()
    {
        var open = Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList();
        foreach (var form in open.Where(f => !s_answered.Contains(f)))
        {
            s_answered.Add(form);
            // Answered after this tick, so that a dialog the answer opens is seen by the next one.
            if (s_answers.Count > 0) form.BeginInvoke(s_answers.Dequeue(), form);
            else s_unexpected.Add(form.Text + ": " + MessageText(form));
        }
        if (s_unexpected.Count > 0) foreach (var form in open) form.Close();
    }

    /// <summary>Clicks the dialog's button with this text (Yes, OK, Save, Open...).</summary>
    public static Action<Form> Click(string text) => form =>
        All(form).OfType<Button>().First(b => b.Text.Replace("&", "") == text).PerformClick();

    /// <summary>Types a path into a file dialog and confirms it.</summary>
    public static Action<Form> File(string path) => form =>
    {
        // The file name box is the dialog's one editable combo box.
        All(form).OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
        All(form).OfType<Button>().First(b => b.Text is "Save" or "Open").PerformClick();
    };

    /// <summary>The text a message box shows.</summary>
    public static string MessageText(Form box) =>
        string.Join("\n", box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
            .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box) as string));

    /// <summary>Every control under <paramref name="root"/>, depth first.</summary>
    public static IEnumerable<Control> All(Control root)
    {
        foreach (Control child in root.Controls)
        {
            yield return child;
            foreach (var inner in All(child)) yield return inner;
        }
    }
}
