/*
 * Opens the main window for employees taken from AppData and checks its labels, the buttons each
 * role gets, the login history dialog, the session timer and logout. Session tests set the private
 * session end and call the tick handler directly instead of waiting. _windows keeps the windows
 * the form opens in opening order, so tests can check their titles and pick one out by index.
 */
using RentalApp.Data;
using RentalApp.Forms;
using RentalApp.Helpers;
using RentalApp.Models;
using Xunit;
using static RentalApp.Tests.Ui;

namespace RentalApp.Tests;

public sealed class MainFormTests : IDisposable
{
    private readonly WindowCloser _windows = new();

    public void Dispose() => _windows.Dispose();

    /// <summary>
    /// Single throws unless exactly one employee has this login, matched with its case.
    /// </summary>
    private static Employee Employee(string login) => AppData.Employees.Single(e => e.Login == login);

    private static MainForm Open(string login)
    {
        var form = new MainForm(Employee(login));
        form.Show();
        return form;
    }

    /// <summary>
    /// Each row gives the visibility of the four role buttons. Create order and logout are expected
    /// visible for every role.
    /// </summary>
    [Theory]
    [InlineData("morozov@company.example", false, true, true, true)]
    [InlineData("volkov@company.example", true, false, false, false)]
    [InlineData("sokolov@company.example", false, false, false, false)]
    public void MainWindow_ShowsEmployeeAndTheButtonsOfTheRole(
        string login, bool acceptReturn, bool reports, bool loginHistory, bool consumables)
    {
        var employee = Employee(login);
        using var form = Open(login);

        Assert.Equal(employee.FullName, Field<Label>(form, "lblFullName").Text);
        Assert.Equal(employee.Position, Field<Label>(form, "lblRole").Text);
        // Only the size is compared, because the shown image and the freshly loaded one are
        // different objects.
        using (var photo = Image.FromFile(employee.PhotoPath))
            Assert.Equal(photo.Size, Field<PictureBox>(form, "picEmployee").Image.Size);
        Assert.Equal(
            [true, acceptReturn, reports, loginHistory, consumables, true],
            new[] { "btnCreateOrder", "btnAcceptReturn", "btnReports", "btnLoginHistory", "btnConsumables", "btnLogout" }
                .Select(name => Field<Button>(form, name).Visible));
        // The label truncates, and Mono's clock moves on between setting the end and drawing it.
        Assert.Contains(Field<Label>(form, "lblSessionTime").Text, new[] { "10:00", "09:59" });
    }

    [Fact]
    public void LoginHistory_ListsAttemptsNewestFirst()
    {
        // Adds a failed attempt with the current time, so the dialog must include an entry made
        // just now.
        AppData.LogLogin("history@company.example", false);
        var attempt = AppData.LoginHistory.Last();
        using var form = Open("morozov@company.example");
        Field<Button>(form, "btnLoginHistory").PerformClick();

        var box = Assert.Single(_windows.Opened);
        Assert.Equal("История входа", box.Text);
        var lines = MessageText(box).Split([Environment.NewLine], StringSplitOptions.None);
        // The first 19 characters are the timestamp in a form that sorts as text in time order, so
        // this proves newest first.
        Assert.Equal(lines.OrderByDescending(line => line.Substring(0, 19)), lines);
        Assert.Contains($"{attempt.Timestamp:yyyy-MM-dd HH:mm:ss} | history@company.example | Неуспешно", lines);
        // The oldest seeded attempt comes last.
        Assert.Equal("2022-05-15 13:13:00 | Orlov@company.example | Успешно", lines.Last());
    }

    [Fact]
    public void Session_WarnsOnceAtFiveMinutesAndLocksSignInAtTheEnd()
    {
        File.Delete("lock.txt");
        using var form = Open("sokolov@company.example");
        try
        {
            // Nine minutes and 5.7 seconds ahead shows 09:05, because the label drops the
            // fraction. That is more than five minutes, so no warning opens yet.
            SetField(form, "_sessionEnd", DateTime.Now.Add(new TimeSpan(0, 0, 9, 5, 700)));
            Call(form, "SessionTimer_Tick", null, EventArgs.Empty);
            Assert.Equal("09:05", Field<Label>(form, "lblSessionTime").Text);
            Assert.Empty(_windows.Opened);
            // Two ticks at the five-minute mark must still open only one warning.
            SetField(form, "_sessionEnd", DateTime.Now.AddMinutes(5));
            Call(form, "SessionTimer_Tick", null, EventArgs.Empty);
            Call(form, "SessionTimer_Tick", null, EventArgs.Empty);
            Assert.Equal(["Предупреждение"], _windows.Opened.Select(window => window.Text));

            // Reaching the end writes a lock about three minutes ahead, and the range allows for
            // time spent since.
            SetField(form, "_sessionEnd", DateTime.Now);
            Call(form, "SessionTimer_Tick", null, EventArgs.Empty);
            Assert.InRange(LockHelper.GetLock()!.Value - DateTime.Now, TimeSpan.FromMinutes(2.9), TimeSpan.FromMinutes(3));
        }
        finally
        {
            File.Delete("lock.txt");
        }
        // The session end adds a notice and then a new login window, which opens blocked by the
        // lock file.
        Assert.Equal(["Предупреждение", "Сеанс", "Вход"], _windows.Opened.Select(window => window.Text));
        var login = (LoginForm)_windows.Opened[2];
        Assert.Equal([false, false, false], InputsEnabled(login));
        Assert.Equal("Вход заблокирован. Попробуйте позже.", Error(login));
    }

    [Fact]
    public void Logout_OpensANewLoginWindowWithNoFailures()
    {
        // A stale lock file would open the login window disabled.
        File.Delete("lock.txt");
        using var form = Open("volkov@company.example");
        // Logout hides this window and opens a login window that starts with no failed attempts.
        Field<Button>(form, "btnLogout").PerformClick();

        var login = Assert.IsType<LoginForm>(Assert.Single(_windows.Opened));
        Assert.Equal(0, Field<int>(login, "_failedAttempts"));
        Assert.False(form.Visible);
    }
}
