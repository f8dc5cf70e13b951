using System.Reflection;
using RentalApp.Forms;
using Xunit;

// The forms share one display and the static AppData, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RentalApp.Tests;

public class LoginFormTests
{
    private static T Field<T>(object form, string name) =>
        (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(form)!;

    [Fact]
    public void StartJob_NewLoginFormIsReadyForInputWithCaptchaHidden()
    {
        File.Delete("lock.txt");
        using var form = new LoginForm();
        form.Show();

        Assert.Equal("Вход", form.Text);
        Assert.True(Field<TextBox>(form, "txtLogin").Enabled);
        Assert.True(Field<TextBox>(form, "txtPassword").Enabled);
        var login = Field<Button>(form, "btnLogin");
        Assert.Equal("Войти", login.Text);
        Assert.True(login.Enabled);
        Assert.True(login.Visible);
        Assert.False(Field<PictureBox>(form, "picCaptcha").Visible);
        Assert.False(Field<TextBox>(form, "txtCaptcha").Visible);
    }
}
