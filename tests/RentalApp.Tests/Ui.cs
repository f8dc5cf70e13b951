using System.Reflection;
using RentalApp.Forms;

namespace RentalApp.Tests;

/// <summary>
/// Reaches the forms' private controls, fields and handlers by their names in the source, so the
/// program needs no member made public for its tests.
/// </summary>
internal static class Ui
{
    private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    public static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, Private)!.GetValue(target)!;

    public static void SetField(object target, string name, object? value) =>
        target.GetType().GetField(name, Private)!.SetValue(target, value);

    public static void Call(object target, string name, params object?[] args) =>
        target.GetType().GetMethod(name, Private)!.Invoke(target, args);

    /// <summary>Raises KeyDown as a key press in the box would.</summary>
    public static void PressKey(Control control, Keys key) =>
        typeof(Control).GetMethod("OnKeyDown", Private)!.Invoke(control, [new KeyEventArgs(key)]);

    public static string Error(LoginForm form) => Field<Label>(form, "lblError").Text;

    /// <summary>Whether the login box, the password box and «Войти» take input.</summary>
    public static bool[] InputsEnabled(LoginForm form) =>
        new[] { "txtLogin", "txtPassword", "btnLogin" }.Select(name => Field<Control>(form, name).Enabled).ToArray();

    /// <summary>The text of a message box; under Mono it is a form that keeps it in this field.</summary>
    public static string MessageText(Form box) => Field<string>(box, "msgbox_text");
}

/// <summary>
/// Closes every modal window that opens while it lives, so ShowDialog and MessageBox.Show return
/// and a broken job fails its test instead of hanging it. The windows are kept in the order they
/// opened, for the test to read after the call.
/// </summary>
internal sealed class WindowCloser : IDisposable
{
    private readonly System.Windows.Forms.Timer _timer = new() { Interval = 50 };

    public List<Form> Opened { get; } = [];

    public WindowCloser()
    {
        _timer.Tick += (s, e) =>
        {
            foreach (var form in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (form.Modal && form.Visible && !Opened.Contains(form))
                {
                    Opened.Add(form);
                    form.Close();
                }
            }
        };
        _timer.Start();
    }

    public void Dispose() => _timer.Dispose();
}
