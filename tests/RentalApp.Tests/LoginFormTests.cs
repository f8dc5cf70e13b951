/*
 * Drives the login window through its controls and private handlers, then checks what it shows and
 * what it writes to the shared login history. The checks cover blank input, failed sign-ins that
 * bring up a captcha, a wrong captcha that starts a timed lock, and a lock file that blocks
 * sign-in. Each test opens a fresh form after deleting the lock file, so a lock left behind by
 * another test can't disable its inputs. Windows the form opens are tracked in _windows and
 * released when the test instance is disposed.
 */
using RentalApp.Data;
using RentalApp.Forms;
using RentalApp.Helpers;
using Xunit;
using static RentalApp.Tests.Ui;

// The forms share one display and the static AppData, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RentalApp.Tests;

public sealed class LoginFormTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so this marks the earliest timestamp that can
    /// belong to this test's own attempts.
    /// </summary>
    private readonly DateTime _start = DateTime.Now;
    private readonly WindowCloser _windows = new();

    public void Dispose() => _windows.Dispose();

    private static LoginForm Open()
    {
        // A lock file holding a future time makes a new form open with every input disabled, as
        // the lock file test shows.
        File.Delete("lock.txt");
        var form = new LoginForm();
        form.Show();
        return form;
    }

    private static void Submit(LoginForm form, string login, string password)
    {
        Field<TextBox>(form, "txtLogin").Text = login;
        Field<TextBox>(form, "txtPassword").Text = password;
        // Calling the handler instead of clicking the button lets tests submit while the inputs
        // are disabled, which the lock checks rely on.
        Call(form, "BtnLogin_Click", null, EventArgs.Empty);
    }

    /// <summary>
    /// Whether this test's own attempts under the login succeeded, so attempts of other tests in the
    /// shared history don't count.
    /// </summary>
    private IEnumerable<bool> Attempts(string login) =>
        AppData.LoginHistory.Where(h => h.Timestamp >= _start && h.Login == login).Select(h => h.Success);

    /// <summary>
    /// Returns null when no main window opened, and SingleOrDefault throws if more than one did.
    /// </summary>
    private string? OpenedMainWindow() =>
        _windows.Opened.OfType<MainForm>().Select(m => Field<Label>(m, "lblFullName").Text).SingleOrDefault();

    [Fact]
    public void StartJob_NewLoginFormIsReadyForInputWithCaptchaHidden()
    {
        using var form = Open();

        Assert.Equal("Вход", form.Text);
        // The three flags are all true, so every input accepts entry.
        Assert.Equal([true, true, true], InputsEnabled(form));
        var login = Field<Button>(form, "btnLogin");
        Assert.Equal("Войти", login.Text);
        Assert.True(login.Visible);
        Assert.False(Field<PictureBox>(form, "picCaptcha").Visible);
        Assert.False(Field<TextBox>(form, "txtCaptcha").Visible);
    }

    [Fact]
    public void SignIn_LoginInOtherCaseWithSpaces_OpensMainWindowAndRecordsSuccess()
    {
        using var form = Open();
        // The login differs from the stored one in case and has surrounding spaces. The history
        // check below shows the attempt is recorded trimmed but with its typed case kept.
        Field<TextBox>(form, "txtLogin").Text = "  MOROZOV@Company.Example ";
        Field<TextBox>(form, "txtPassword").Text = "PASSWORD_103";
        // Unlike Submit, this goes through the real button.
        Field<Button>(form, "btnLogin").PerformClick();

        Assert.Equal("Морозов Кирилл Олегович", OpenedMainWindow());
        Assert.Equal([true], Attempts("MOROZOV@Company.Example"));
    }

    [Fact]
    public void EmptyLoginOrPassword_AsksForBothAndRecordsNothing()
    {
        using var form = Open();

        // A login of only spaces counts as empty.
        Submit(form, "   ", "PASSWORD_102");
        Assert.Equal("Введите логин и пароль.", Error(form));
        Submit(form, "sokolov@company.example", "");
        Assert.Equal("Введите логин и пароль.", Error(form));
        // Neither blank submission reaches the history.
        Assert.DoesNotContain(AppData.LoginHistory, h => h.Timestamp >= _start);
    }

    [Fact]
    public void WrongPassword_SecondFailureShowsCaptcha()
    {
        using var form = Open();

        // One failure is recorded but leaves the captcha hidden.
        Submit(form, "sokolov@company.example", "wrong");
        Assert.Equal("Неверный логин или пароль.", Error(form));
        Assert.False(Field<PictureBox>(form, "picCaptcha").Visible);
        Assert.Equal([false], Attempts("sokolov@company.example"));

        // The second failure is the one that reveals the captcha picture and its answer box.
        Submit(form, "sokolov@company.example", "wrong");
        Assert.Equal("Неудачная авторизация. Введите captcha.", Error(form));
        Assert.True(Field<PictureBox>(form, "picCaptcha").Visible);
        Assert.True(Field<TextBox>(form, "txtCaptcha").Visible);
    }

    [Fact]
    public void Captcha_WrongAnswerLocksForAWhileAndRightAnswerSignsIn()
    {
        using var form = Open();
        var captcha = Field<TextBox>(form, "txtCaptcha");
        // Two failures bring up the captcha before the answer is tried.
        Submit(form, "VOLKOV@company.example", "wrong");
        Submit(form, "VOLKOV@company.example", "wrong");

        captcha.Text = "???";
        // The password is right but the captcha answer is wrong. The attempt is still recorded as
        // failed and a 10-second lock starts.
        Submit(form, "VOLKOV@company.example", "PASSWORD_104");
        Assert.Equal("Неверная captcha. Доступ заблокирован на 10 сек.", Error(form));
        Assert.Equal([false, false, false], Attempts("VOLKOV@company.example"));
        // A wrong captcha is no failed sign-in of its own.
        Assert.Equal(2, Field<int>(form, "_failedAttempts"));
        Assert.Equal([false, false, false], InputsEnabled(form));
        Assert.False(captcha.Enabled);
        Assert.True(Field<System.Windows.Forms.Timer>(form, "_attemptTimer").Enabled);
        // While locked, submitting only produces a wait message.
        Submit(form, "VOLKOV@company.example", "PASSWORD_104");
        Assert.StartsWith("Подождите", Error(form));

        // Moving the lock end into the past lets the next tick release the lock without waiting
        // the 10 seconds.
        SetField(form, "_captchaLockUntil", DateTime.Now.AddSeconds(-1));
        Call(form, "AttemptTimer_Tick", null, EventArgs.Empty);
        Assert.Equal("Блокировка снята. Повторите ввод.", Error(form));
        Assert.Equal([true, true, true], InputsEnabled(form));
        Assert.True(captcha.Enabled);

        // Refreshing must replace the picture and clear the typed answer.
        var picture = Field<PictureBox>(form, "picCaptcha").Image;
        captcha.Text = "???";
        Field<Button>(form, "btnRefreshCaptcha").PerformClick();
        Assert.NotSame(picture, Field<PictureBox>(form, "picCaptcha").Image);
        Assert.Equal("", captcha.Text);

        // The expected answer is read from the form itself, since the test can't read it from the
        // picture.
        captcha.Text = Field<string>(form, "_currentCaptcha");
        Submit(form, "VOLKOV@company.example", "PASSWORD_104");
        Assert.Equal("Волков Глеб Романович", OpenedMainWindow());
    }

    [Fact]
    public void ShowPasswordAndEnter_ToggleMaskAndSubmitFromPasswordOnly()
    {
        using var form = Open();
        var password = Field<TextBox>(form, "txtPassword");
        var show = Field<CheckBox>(form, "chkShowPassword");

        Assert.True(password.UseSystemPasswordChar);
        show.Checked = true;
        Assert.False(password.UseSystemPasswordChar);
        show.Checked = false;
        Assert.True(password.UseSystemPasswordChar);

        // Enter in the login box submits nothing, so no error appears. Enter in the password box
        // submits, and the empty fields then produce the prompt.
        PressKey(Field<TextBox>(form, "txtLogin"), Keys.Enter);
        Assert.Equal("", Error(form));
        PressKey(password, Keys.Enter);
        Assert.Equal("Введите логин и пароль.", Error(form));
    }

    [Fact]
    public void LockFile_LocksOnlyWhileItsTimeIsAhead()
    {
        try
        {
            // A lock one minute ahead blocks sign-in even for a freshly opened form.
            LockHelper.SetLock(DateTime.Now.AddMinutes(1));
            Assert.True(LockHelper.IsLocked());
            using var form = new LoginForm();
            form.Show();
            Assert.Equal([false, false, false], InputsEnabled(form));
            Assert.Equal("Вход заблокирован. Попробуйте позже.", Error(form));
            Submit(form, "sokolov@company.example", "wrong");
            Assert.Equal("Вход заблокирован. Попробуйте позже.", Error(form));

            // A lock time already past no longer locks.
            LockHelper.SetLock(DateTime.Now.AddSeconds(-1));
            Assert.False(LockHelper.IsLocked());
            // Content that isn't a time gives no lock value and no lock.
            File.WriteAllText("lock.txt", "не время");
            Assert.Null(LockHelper.GetLock());
            Assert.False(LockHelper.IsLocked());
        }
        finally
        {
            File.Delete("lock.txt");
        }
        // With the file gone there is no lock.
        Assert.False(LockHelper.IsLocked());
    }

    [Fact]
    public void Authenticate_HoldsToThePasswordCaseAndFindsNoOneForNull()
    {
        // The password is compared with its case, unlike the login.
        Assert.Null(AppData.Authenticate("morozov@company.example", "password_103"));
        // Null input finds no employee and doesn't throw.
        Assert.Null(AppData.Authenticate(null!, null!));
    }
}
