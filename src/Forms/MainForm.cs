/*
 * Main window for a logged-in employee: shows name, role and photo, shows buttons by role, and
 * runs a ten-minute session countdown. A one-second timer refreshes the countdown, warns once at
 * five minutes left, and on expiry writes a three-minute lock through LockHelper and logs out.
 * Logging out opens a new LoginForm modally from inside this window, so each login nests another
 * dialog level, and this form closes only after that login window closes.
 */
using RentalApp.Data;
using RentalApp.Models;
using RentalApp.Helpers;

namespace RentalApp.Forms
{
    public class MainForm : Form
    {
        private readonly Employee _user;
        /// <summary>
        /// Fixed at login plus 10 minutes; all remaining-time math subtracts DateTime.Now from it.
        /// </summary>
        private DateTime _sessionEnd;
        private readonly System.Windows.Forms.Timer _sessionTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Keeps the five-minute warning to a single showing per window.
        /// </summary>
        private bool _warned = false;

        private readonly PictureBox picEmployee = new PictureBox();
        private readonly Label lblFullName = new Label();
        private readonly Label lblRole = new Label();
        private readonly Label lblSessionLabel = new Label();
        private readonly Label lblSessionTime = new Label();
        private readonly Button btnCreateOrder = new Button();
        private readonly Button btnAcceptReturn = new Button();
        private readonly Button btnReports = new Button();
        private readonly Button btnLoginHistory = new Button();
        private readonly Button btnConsumables = new Button();
        private readonly Button btnLogout = new Button();

        public MainForm(Employee user)
        {
            _user = user;
            BuildUi();

            lblFullName.Text = user.FullName;
            lblRole.Text = user.Role;
            // Blank or missing photo paths fall back to the system information icon, so either
            // branch leaves an image for Logout to dispose.
            if (!string.IsNullOrEmpty(user.PhotoPath) && File.Exists(user.PhotoPath))
                picEmployee.Image = Image.FromFile(user.PhotoPath);
            else
                picEmployee.Image = SystemIcons.Information.ToBitmap();

            // Roles are compared as exact strings; a role matching neither string sees only the
            // order and logout buttons.
            btnCreateOrder.Visible = true;
            btnAcceptReturn.Visible = (user.Role == "Старший смены");
            btnReports.Visible = (user.Role == "Администратор");
            btnLoginHistory.Visible = (user.Role == "Администратор");
            btnConsumables.Visible = (user.Role == "Администратор");

            _sessionTimer.Interval = 1000;
            _sessionTimer.Tick += SessionTimer_Tick;
            _sessionEnd = DateTime.Now.AddMinutes(10);
            _sessionTimer.Start();
            // The label starts at 09:59, not 10:00: a few milliseconds have passed, so
            // TotalMinutes is just under 10 and truncates to 9 while Seconds is 59.
            UpdateTimerLabel();

            btnLogout.Click += (s, e) => Logout();
            btnCreateOrder.Click += (s, e) => MessageBox.Show("Окно оформления заказа (в разработке)");
            btnAcceptReturn.Click += (s, e) => MessageBox.Show("Окно приёма оборудования (в разработке)");
            btnReports.Click += (s, e) => MessageBox.Show("Окно отчётов (в разработке)");
            btnLoginHistory.Click += (s, e) => ShowLoginHistory();
            btnConsumables.Click += (s, e) => MessageBox.Show("Окно расходных материалов (в разработке)");
        }

        private void BuildUi()
        {
            picEmployee.BorderStyle = BorderStyle.FixedSingle;
            picEmployee.Location = new Point(20, 20);
            picEmployee.Size = new Size(120, 140);
            picEmployee.SizeMode = PictureBoxSizeMode.Zoom;

            lblFullName.AutoSize = true;
            lblFullName.Font = new Font("Segoe UI", 12F, FontStyle.Bold);
            lblFullName.Location = new Point(160, 25);

            lblRole.AutoSize = true;
            lblRole.Font = new Font("Segoe UI", 10F);
            lblRole.ForeColor = Color.DarkSlateGray;
            lblRole.Location = new Point(160, 60);

            lblSessionLabel.AutoSize = true;
            lblSessionLabel.Location = new Point(160, 100);
            lblSessionLabel.Text = "Сеанс:";

            lblSessionTime.AutoSize = true;
            lblSessionTime.Font = new Font("Consolas", 14F, FontStyle.Bold);
            lblSessionTime.ForeColor = Color.DarkGreen;
            lblSessionTime.Location = new Point(215, 97);

            btnCreateOrder.Location = new Point(20, 190);
            btnCreateOrder.Size = new Size(260, 35);
            btnCreateOrder.Text = "Оформить заказ";

            btnAcceptReturn.Location = new Point(20, 235);
            btnAcceptReturn.Size = new Size(260, 35);
            btnAcceptReturn.Text = "Принять оборудование";

            btnReports.Location = new Point(20, 280);
            btnReports.Size = new Size(260, 35);
            btnReports.Text = "Отчёты";

            btnLoginHistory.Location = new Point(20, 325);
            btnLoginHistory.Size = new Size(260, 35);
            btnLoginHistory.Text = "История входа";

            btnConsumables.Location = new Point(20, 370);
            btnConsumables.Size = new Size(260, 35);
            btnConsumables.Text = "Расходные материалы";

            btnLogout.Location = new Point(20, 420);
            btnLogout.Size = new Size(260, 35);
            btnLogout.Text = "Выйти";

            ClientSize = new Size(480, 480);
            Controls.AddRange(new Control[]
            {
                picEmployee, lblFullName, lblRole, lblSessionLabel, lblSessionTime,
                btnCreateOrder, btnAcceptReturn, btnReports, btnLoginHistory, btnConsumables, btnLogout
            });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Главное окно";
        }

        /// <summary>
        /// Stopping the timer before the modal box keeps ticks from re-entering during it; the lock
        /// is written before Logout so the new LoginForm's constructor finds it and opens with
        /// input disabled.
        /// </summary>
        private void SessionTimer_Tick(object? sender, EventArgs e)
        {
            var remaining = _sessionEnd - DateTime.Now;
            if (remaining.TotalSeconds <= 0)
            {
                _sessionTimer.Stop();
                MessageBox.Show("Сеанс завершён. Вход заблокирован на 3 минуты.", "Сеанс", MessageBoxButtons.OK, MessageBoxIcon.Information);
                LockHelper.SetLock(DateTime.Now.AddMinutes(3));
                Logout();
                return;
            }

            UpdateTimerLabel();

            if (remaining.TotalSeconds <= 300 && !_warned)
            {
                // Set before Show because the timer keeps ticking while the warning box is open,
                // and the next tick would otherwise show it again.
                _warned = true;
                MessageBox.Show("До окончания сеанса менее 5 минут. Проверьте кассу!", "Предупреждение", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void UpdateTimerLabel()
        {
            var remaining = _sessionEnd - DateTime.Now;
            if (remaining.TotalSeconds < 0) remaining = TimeSpan.Zero;
            // Minutes come from truncated TotalMinutes and seconds from the Seconds component; for
            // example 4 min 30.7 s shows 04:30.
            lblSessionTime.Text = $"{(int)remaining.TotalMinutes:00}:{remaining.Seconds:00}";
        }

        private void ShowLoginHistory()
        {
            // Newest first; an empty history shows an empty message box.
            var history = AppData.LoginHistory.OrderByDescending(h => h.Timestamp);
            string msg = string.Join(Environment.NewLine, history.Select(h =>
                $"{h.Timestamp:yyyy-MM-dd HH:mm:ss} | {h.Login} | {(h.Success ? "Успешно" : "Неуспешно")}"));
            MessageBox.Show(msg, "История входа", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Stops the timer so no expiry fires while hidden, then shows a fresh login window
        /// modally; Close runs only after that window, and anything it opens, has closed.
        /// </summary>
        private void Logout()
        {
            _sessionTimer.Stop();
            var loginForm = new LoginForm();
            Hide();
            // Freed here rather than at Close, which waits for the whole nested session; the photo
            // file stays open while its image lives.
            picEmployee.Image.Dispose();
            loginForm.ShowDialog();
            Close();
        }
    }
}
