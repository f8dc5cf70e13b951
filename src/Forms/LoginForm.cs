/*
 * Login window that checks credentials through AppData, logs the outcome of attempts that reach
 * the captcha or password check, and opens MainForm on success. Two blocks stack up: a file-based
 * lock from LockHelper that disables the inputs, and a 10-second in-memory lock after a wrong
 * captcha that the half-second timer lifts. After two failed passwords the captcha controls
 * appear, and GenerateCaptcha stores the expected text in _currentCaptcha while drawing it into
 * picCaptcha. UpdateLockUI recomputes which inputs are enabled from both locks.
 */
using System.Drawing.Drawing2D;
using RentalApp.Data;
using RentalApp.Helpers;

namespace RentalApp.Forms
{
    public class LoginForm : Form
    {
        /// <summary>
        /// Seconds a wrong captcha blocks input; the error text shown on a wrong captcha spells out
        /// 10 separately, so change both together.
        /// </summary>
        private const int FAIL_LOCK_SECONDS = 10;
        private readonly Label lblTitle = new Label();
        private readonly Label lblLogin = new Label();
        private readonly TextBox txtLogin = new TextBox();
        private readonly Label lblPassword = new Label();
        private readonly TextBox txtPassword = new TextBox();
        private readonly CheckBox chkShowPassword = new CheckBox();
        private readonly Label lblCaptcha = new Label();
        private readonly PictureBox picCaptcha = new PictureBox();
        private readonly TextBox txtCaptcha = new TextBox();
        private readonly Button btnRefreshCaptcha = new Button();
        private readonly Button btnLogin = new Button();
        private readonly Label lblError = new Label();

        /// <summary>
        /// Counts failed password checks for this form instance and is never reset here, so once it
        /// reaches 2 the captcha stays required.
        /// </summary>
        private int _failedAttempts = 0;
        private bool _captchaRequired = false;
        /// <summary>
        /// Null when no captcha lock is active; otherwise the moment input is allowed again,
        /// compared with DateTime.Now on each click and timer tick.
        /// </summary>
        private DateTime? _captchaLockUntil = null;
        /// <summary>
        /// Expected captcha text, replaced on every GenerateCaptcha call and compared
        /// case-sensitively with the trimmed input, so lowercase entries fail.
        /// </summary>
        private string _currentCaptcha = "";
        /// <summary>
        /// Runs only while a captcha lock is pending: started on a wrong captcha and stopped by its
        /// own tick once the lock expires.
        /// </summary>
        private readonly System.Windows.Forms.Timer _attemptTimer = new System.Windows.Forms.Timer();

        public LoginForm()
        {
            BuildUi();
            // A lock file left by an expired session disables input from the start; UpdateLockUI
            // at the end of the constructor applies the same enabled state.
            if (LockHelper.IsLocked())
            {
                btnLogin.Enabled = false;
                txtLogin.Enabled = false;
                txtPassword.Enabled = false;
                lblError.Text = "Вход заблокирован. Попробуйте позже.";
            }

            txtPassword.UseSystemPasswordChar = true;
            chkShowPassword.CheckedChanged += (s, e) =>
                txtPassword.UseSystemPasswordChar = !chkShowPassword.Checked;

            // Captcha controls stay hidden until the second failed password.
            SetCaptchaVisible(false);

            _attemptTimer.Interval = 500;
            _attemptTimer.Tick += AttemptTimer_Tick;

            btnLogin.Click += BtnLogin_Click;
            btnRefreshCaptcha.Click += (s, e) => GenerateCaptcha();

            // Enter in either box submits; BtnLogin_Click ignores sender and e, so passing the
            // text box through does no harm.
            txtCaptcha.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) BtnLogin_Click(s, e); };
            txtPassword.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) BtnLogin_Click(s, e); };

            // Needs BuildUi to have run first, because the bitmap takes its size from picCaptcha.
            GenerateCaptcha();
            UpdateLockUI();
        }

        /// <summary>
        /// Places every control at fixed pixel positions in a 350 x 380 client area; the 120 x 40
        /// captcha picture size set here also sets the bitmap size GenerateCaptcha draws into.
        /// </summary>
        private void BuildUi()
        {
            lblTitle.AutoSize = true;
            lblTitle.Font = new Font("Segoe UI", 14F, FontStyle.Bold);
            lblTitle.Location = new Point(30, 20);
            lblTitle.Text = "Вход в систему «Solvedor»";
            lblLogin.AutoSize = true;
            lblLogin.Location = new Point(30, 70);
            lblLogin.Text = "Логин:";
            txtLogin.Location = new Point(30, 90);
            txtLogin.Size = new Size(280, 23);
            lblPassword.AutoSize = true;
            lblPassword.Location = new Point(30, 125);
            lblPassword.Text = "Пароль:";
            txtPassword.Location = new Point(30, 145);
            txtPassword.Size = new Size(280, 23);
            chkShowPassword.AutoSize = true;
            chkShowPassword.Location = new Point(30, 175);
            chkShowPassword.Text = "Показать пароль";
            lblCaptcha.AutoSize = true;
            lblCaptcha.Location = new Point(30, 210);
            lblCaptcha.Text = "Введите символы с картинки:";
            picCaptcha.BorderStyle = BorderStyle.FixedSingle;
            picCaptcha.Location = new Point(30, 230);
            picCaptcha.Size = new Size(120, 40);
            txtCaptcha.Location = new Point(160, 240);
            txtCaptcha.Size = new Size(80, 23);
            btnRefreshCaptcha.Location = new Point(250, 238);
            btnRefreshCaptcha.Size = new Size(60, 25);
            btnRefreshCaptcha.Text = "↻";
            btnLogin.Location = new Point(30, 285);
            btnLogin.Size = new Size(280, 35);
            btnLogin.Text = "Войти";
            lblError.AutoSize = false;
            lblError.ForeColor = Color.DarkRed;
            lblError.Location = new Point(30, 325);
            lblError.Size = new Size(280, 40);
            lblError.TextAlign = ContentAlignment.MiddleCenter;
            ClientSize = new Size(350, 380);
            Controls.AddRange(new Control[]
            {
                lblTitle, lblLogin, txtLogin, lblPassword, txtPassword, chkShowPassword,
                lblCaptcha, picCaptcha, txtCaptcha, btnRefreshCaptcha,
                btnLogin, lblError
            });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Вход";
        }

        /// <summary>
        /// Checks run in a fixed order, each returning early on failure: file lock, captcha lock,
        /// empty fields, captcha, then credentials. Only the captcha and credential steps write to
        /// the login log.
        /// </summary>
        private void BtnLogin_Click(object? sender, EventArgs? e)
        {
            lblError.Text = "";

            if (LockHelper.IsLocked())
            {
                lblError.Text = "Вход заблокирован. Попробуйте позже.";
                return;
            }

            if (_captchaLockUntil != null && DateTime.Now < _captchaLockUntil)
            {
                // Seconds is the whole-second component, so with 7.6 s left the text reads 7, and
                // in the final fraction of a second it reads 0.
                lblError.Text = $"Подождите {( _captchaLockUntil.Value - DateTime.Now).Seconds} сек.";
                return;
            }

            // The login is trimmed but the password is taken exactly as typed, so leading or
            // trailing spaces count.
            string login = txtLogin.Text.Trim();
            string password = txtPassword.Text;

            if (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(password))
            {
                lblError.Text = "Введите логин и пароль.";
                return;
            }

            // A wrong captcha returns before Authenticate, so the password is not checked on that
            // attempt; the failure is still logged under the typed login.
            if (_captchaRequired)
            {
                string userCaptcha = txtCaptcha.Text.Trim();
                if (userCaptcha != _currentCaptcha)
                {
                    lblError.Text = "Неверная captcha. Доступ заблокирован на 10 сек.";
                    AppData.LogLogin(login, false);
                    _captchaLockUntil = DateTime.Now.AddSeconds(FAIL_LOCK_SECONDS);
                    // UpdateLockUI disables the inputs now; the timer tick re-enables them once
                    // the 10 seconds pass.
                    _attemptTimer.Start();
                    UpdateLockUI();
                    return;
                }
            }

            var user = AppData.Authenticate(login, password);
            if (user == null)
            {
                _failedAttempts++;
                AppData.LogLogin(login, false);
                // Example: the first wrong password only shows a plain message; the second sets
                // _captchaRequired and shows a fresh captcha, and every later failure draws a new
                // one.
                if (_failedAttempts >= 2)
                {
                    _captchaRequired = true;
                    SetCaptchaVisible(true);
                    GenerateCaptcha();
                    lblError.Text = "Неудачная авторизация. Введите captcha.";
                }
                else
                {
                    lblError.Text = "Неверный логин или пароль.";
                }
                return;
            }

            AppData.LogLogin(login, true);
            // ShowDialog blocks until the main window closes, so this form stays hidden but alive
            // meanwhile and closes right after; for the first login form that ends
            // Application.Run.
            var mainForm = new MainForm(user);
            Hide();
            mainForm.ShowDialog();
            Close();
        }

        private void SetCaptchaVisible(bool visible)
        {
            picCaptcha.Visible = visible;
            txtCaptcha.Visible = visible;
            btnRefreshCaptcha.Visible = visible;
            lblCaptcha.Visible = visible;
        }

        /// <summary>
        /// Picks 3 symbols from a 32-character set without I, O, 0 and 1, giving 32^3 = 32768
        /// possible codes, then renders them rotated with noise into a new bitmap.
        /// </summary>
        private void GenerateCaptcha()
        {
            Random rnd = new Random();
            char[] chars = new char[3];
            const string allowed = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            for (int i = 0; i < chars.Length; i++)
                chars[i] = allowed[rnd.Next(allowed.Length)];
            _currentCaptcha = new string(chars);

            Bitmap bmp = new Bitmap(picCaptcha.Width, picCaptcha.Height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                using Font font = new Font("Arial", 24, FontStyle.Bold);
                using SolidBrush brush = new SolidBrush(Color.Black);

                for (int i = 0; i < _currentCaptcha.Length; i++)
                {
                    // Save and Restore undo each letter's translate and rotate, so the next letter
                    // starts again from the untransformed origin.
                    GraphicsState state = g.Save();
                    // Letters start at x = 8, 43, 78 with y = 0: a 24 pt glyph's cell is nearly the
                    // picture's 40-pixel height, so any lower start cuts the symbols off at the
                    // bottom edge.
                    g.TranslateTransform(8 + i * 35, 0);
                    // The angle runs from -25 to 24 degrees and turns about the letter's own
                    // top-left corner, because the rotation is applied after the translation.
                    g.RotateTransform(rnd.Next(-25, 25));
                    g.DrawString(_currentCaptcha[i].ToString(), font, brush, 0, 0);
                    g.Restore(state);
                }

                using Pen noisePen = new Pen(Color.Gray, 1);
                for (int i = 0; i < 6; i++)
                {
                    g.DrawLine(noisePen, rnd.Next(bmp.Width), rnd.Next(bmp.Height),
                        rnd.Next(bmp.Width), rnd.Next(bmp.Height));
                }

                using Pen redPen = new Pen(Color.DarkRed, 1.5f), bluePen = new Pen(Color.DarkBlue, 1);
                // Two fixed diagonals cross the whole image, 5 pixels in from top and bottom, on
                // every captcha.
                g.DrawLine(redPen, 2, bmp.Height - 5, bmp.Width - 2, 5);
                g.DrawLine(bluePen, 2, 5, bmp.Width - 2, bmp.Height - 5);

                // 30 random light-gray specks; several can land on the same pixel.
                for (int i = 0; i < 30; i++)
                {
                    int x = rnd.Next(bmp.Width), y = rnd.Next(bmp.Height);
                    bmp.SetPixel(x, y, Color.LightGray);
                }
            }

            // The previous bitmap is released before the new one replaces it; on the first call
            // there is no image, which the null check covers.
            picCaptcha.Image?.Dispose();
            picCaptcha.Image = bmp;
            // Clearing the box means each new code has to be typed afresh.
            txtCaptcha.Clear();
        }

        /// <summary>
        /// Ticks every 500 ms, so the lock lifts up to half a second after _captchaLockUntil.
        /// </summary>
        private void AttemptTimer_Tick(object? sender, EventArgs e)
        {
            if (_captchaLockUntil != null && DateTime.Now >= _captchaLockUntil)
            {
                _captchaLockUntil = null;
                _attemptTimer.Stop();
                UpdateLockUI();
                lblError.Text = "Блокировка снята. Повторите ввод.";
            }
        }

        /// <summary>
        /// The captcha lock disables all the inputs, while the file lock disables all but the
        /// captcha box, so txtCaptcha stays enabled under a file lock alone.
        /// </summary>
        private void UpdateLockUI()
        {
            bool locked = _captchaLockUntil != null && DateTime.Now < _captchaLockUntil;
            btnLogin.Enabled = !locked && !LockHelper.IsLocked();
            txtLogin.Enabled = !locked && !LockHelper.IsLocked();
            txtPassword.Enabled = !locked && !LockHelper.IsLocked();
            txtCaptcha.Enabled = !locked;
        }
    }
}
