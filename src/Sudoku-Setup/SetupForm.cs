/*
 * Shows a single-window installer that copies a Sudoku executable and icon into a chosen folder,
 * optionally adds desktop and Start menu shortcuts, writes an uninstall entry under the current
 * user's registry hive and can launch the game. The constructor builds every control at fixed
 * positions, picks a starting language from the UI culture and ends by calling ApplyTranslations,
 * which fills all captions through T from the nested Translations table. Changing the language
 * combo runs ApplyTranslations again, so captions live only in that table. BtnInstall_Click does
 * the whole install on the UI thread and calls CreateShortcut and RegisterUninstall, which both
 * swallow their own exceptions, so a failure inside them never reaches the click handler's error
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ElsaTec.Installer
{
    public class SetupForm : Form
    {
        /// <summary>
        /// Caption text keyed first by two-letter language code, then by caption key. Only five
        /// languages have tables here, while the combo box offers twenty-five codes; any other code
        /// resolves through the fallback in T. Every table uses the same fifteen keys.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> Translations = new Dictionary<string, Dictionary<string, string>>
        {
            { "cs", new Dictionary<string, string>{
                { "title", "Instalace MiviRia Sudoku v1.0.1 - Multiplatformní Sudoku" },
                { "badge", "v1.0.1 - Oficiální instalátor" },
                { "server", "Propojeno se sítí MiviRia: https://play.example & https://community.example" },
                { "targetFolder", "Cílová složka instalace:" },
                { "browse", "Procházet..." },
                { "desktopShortcut", "Vytvořit zástupce s velkou ikonou Sudoku na ploše" },
                { "startShortcut", "Vytvořit položku MiviRia Sudoku v nabídce Start" },
                { "launchAfter", "Spustit aplikaci MiviRia Sudoku ihned po dokončení instalace" },
                { "statusReady", "Aplikace je připravena k instalaci (obsahuje Auto-save, Nápovědu, Žebříčky a 25 jazyků)." },
                { "installBtn", "Nainstalovat Sudoku" },
                { "cancelBtn", "Zrušit" },
                { "statusCopying", "Instalace souborů aplikace Sudoku..." },
                { "statusDone", "Instalace byla úspěšně dokončena!" },
                { "msgDone", "Aplikace MiviRia Sudoku v1.0.1 byla úspěšně nainstalována do Vašeho počítače!\n\nZástupce naleznete na ploše a v nabídce Start." },
                { "langLabel", "Jazyk instalace / Language:" }
            }},
            { "en", new Dictionary<string, string>{
                { "title", "MiviRia Sudoku v1.0.1 Setup - Multiplatform Sudoku" },
                { "badge", "v1.0.1 - Official Installer" },
                { "server", "Connected to MiviRia: https://play.example & https://community.example" },
                { "targetFolder", "Target installation folder:" },
                { "browse", "Browse..." },
                { "desktopShortcut", "Create a desktop shortcut with large Sudoku icon" },
                { "startShortcut", "Create MiviRia Sudoku entry in the Start menu" },
                { "launchAfter", "Launch MiviRia Sudoku immediately after setup completes" },
                { "statusReady", "Application is ready to install (includes Auto-save, Hint, Leaderboards, and 25 languages)." },
                { "installBtn", "Install Sudoku" },
                { "cancelBtn", "Cancel" },
                { "statusCopying", "Installing Sudoku application files..." },
                { "statusDone", "Installation successfully completed!" },
                { "msgDone", "MiviRia Sudoku v1.0.1 has been successfully installed on your computer!\n\nYou can find the shortcut on your Desktop and in the Start Menu." },
                { "langLabel", "Language:" }
            }},
            { "sk", new Dictionary<string, string>{
                { "title", "Inštalácia MiviRia Sudoku v1.0.1 - Multiplatformové Sudoku" },
                { "badge", "v1.0.1 - Oficiálny inštalátor" },
                { "server", "Prepojené so sieťou MiviRia: https://play.example" },
                { "targetFolder", "Cieľový priečinok inštalácie:" },
                { "browse", "Prehľadávať..." },
                { "desktopShortcut", "Vytvoriť zástupcu s veľkou ikonou Sudoku na ploche" },
                { "startShortcut", "Vytvoriť položku MiviRia Sudoku v ponuke Štart" },
                { "launchAfter", "Spustiť aplikáciu MiviRia Sudoku ihneď po dokončení inštalácie" },
                { "statusReady", "Aplikácia je pripravená na inštaláciu." },
                { "installBtn", "Nainštalovať Sudoku" },
                { "cancelBtn", "Zrušiť" },
                { "statusCopying", "Inštalácia súborov aplikácie..." },
                { "statusDone", "Inštalácia bola úspešne dokončená!" },
                { "msgDone", "Aplikácia MiviRia Sudoku v1.0.1 bola úspešne nainštalovaná do Vášho počítača!" },
                { "langLabel", "Jazyk inštalácie / Language:" }
            }},
            { "de", new Dictionary<string, string>{
                { "title", "Installation von MiviRia Sudoku v1.0.1" },
                { "badge", "v1.0.1 - Offizielles Installationsprogramm" },
                { "server", "Verbunden mit MiviRia: https://play.example" },
                { "targetFolder", "Zielordner für die Installation:" },
                { "browse", "Durchsuchen..." },
                { "desktopShortcut", "Verknüpfung mit großem Sudoku-Symbol auf dem Desktop erstellen" },
                { "startShortcut", "Sudoku-Eintrag im Startmenü erstellen" },
                { "launchAfter", "Sudoku sofort nach Abschluss der Installation starten" },
                { "statusReady", "Bereit zur Installation." },
                { "installBtn", "Sudoku installieren" },
                { "cancelBtn", "Abbrechen" },
                { "statusCopying", "Anwendungsdateien werden installiert..." },
                { "statusDone", "Installation erfolgreich abgeschlossen!" },
                { "msgDone", "MiviRia Sudoku v1.0.1 wurde erfolgreich installiert!" },
                { "langLabel", "Sprache / Language:" }
            }},
            { "uk", new Dictionary<string, string>{
                { "title", "Встановлення MiviRia Sudoku v1.0.1" },
                { "badge", "v1.0.1 - Офіційний інсталятор" },
                { "server", "Підключення до MiviRia: https://play.example" },
                { "targetFolder", "Цільова папка встановлення:" },
                { "browse", "Огляд..." },
                { "desktopShortcut", "Створити ярлик Судоку на робочому столі" },
                { "startShortcut", "Створити пункт Судоку у меню Пуск" },
                { "launchAfter", "Запустити Судоку одразу після встановлення" },
                { "statusReady", "Програма готова до встановлення." },
                { "installBtn", "Встановити Судоку" },
                { "cancelBtn", "Скасувати" },
                { "statusCopying", "Встановлення файлів..." },
                { "statusDone", "Встановлення успішно завершено!" },
                { "msgDone", "MiviRia Sudoku v1.0.1 успішно встановлено!" },
                { "langLabel", "Мова / Language:" }
            }}
        };

        /// <summary>
        /// Created in the constructor with no caption text; ApplyTranslations assigns all visible
        /// text, so these must exist before it first runs.
        /// </summary>
        private ComboBox cmbLanguage;
        private Label lblLangPrompt;
        private Label lblHeaderTitle;
        private Label lblBadge;
        private Label lblHeaderSubtitle;
        private Label lblPathDesc;
        private TextBox txtInstallPath;
        private Button btnBrowse;
        private CheckBox chkDesktopShortcut;
        private CheckBox chkStartMenuShortcut;
        private CheckBox chkLaunchAfter;
        private ProgressBar progressBar;
        private Label lblStatus;
        private Button btnInstall;
        private Button btnCancel;

        /// <summary>
        /// Resolves a caption in three steps: the current language, then English, then Czech. For
        /// example, with currentLang "pl" there is no Polish table, so T("browse") returns
        /// "Browse...". A key found in none of the three tables makes the last indexer throw
        /// KeyNotFoundException.
        /// </summary>
        private string T(string key)
        {
            if (Translations.ContainsKey(currentLang) && Translations[currentLang].ContainsKey(key))
                return Translations[currentLang][key];
            if (Translations.ContainsKey("en") && Translations["en"].ContainsKey(key))
                return Translations["en"][key];
            return Translations["cs"][key];
        }

        /// <summary>
        /// Holds the active language code. Its initializer runs before the constructor body, so T
        /// works from the start, and it may later hold a code with no table, such as "fr".
        /// </summary>
        private string currentLang = "cs";

        public SetupForm()
        {
            Size = new Size(660, 520);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            BackColor = Color.FromArgb(248, 250, 252);

            try
            {
                Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            }
            catch { }

            // Two-letter code of the user's UI culture, for example "de" on a German system. It is
            // adopted only when a table exists for it; otherwise the default "cs" stays.
            string detectedLang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant();
            if (Translations.ContainsKey(detectedLang)) currentLang = detectedLang;

            // Docked to the top at height 118. The controls below it use fixed Y positions
            // starting at 135, which depend on this height.
            Panel headerPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 118,
                BackColor = Color.FromArgb(30, 58, 138),
                Padding = new Padding(20, 14, 20, 14)
            };

            lblHeaderTitle = new Label
            {
                Text = "🧩 MiviRia Sudoku",
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 18, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(20, 18)
            };
            headerPanel.Controls.Add(lblHeaderTitle);

            lblBadge = new Label
            {
                Font = new Font("Segoe UI", 9, FontStyle.Bold),
                ForeColor = Color.FromArgb(254, 240, 138),
                AutoSize = true,
                Location = new Point(24, 52)
            };
            headerPanel.Controls.Add(lblBadge);

            // Label and combo sit at X 430 inside the header, to the right of the title and badge.
            lblLangPrompt = new Label
            {
                Font = new Font("Segoe UI", 9, FontStyle.Bold),
                ForeColor = Color.FromArgb(224, 231, 255),
                AutoSize = true,
                Location = new Point(430, 14)
            };
            headerPanel.Controls.Add(lblLangPrompt);

            // Owner-drawn with a fixed item height, so every row is painted by the DrawItem
            // handler below, with the flag to the left of the name. DropDownList keeps the user
            // from typing a code.
            cmbLanguage = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                DrawMode = DrawMode.OwnerDrawFixed,
                ItemHeight = 22,
                Font = new Font("Segoe UI", 9.5f, FontStyle.Regular),
                Location = new Point(430, 36),
                Size = new Size(195, 28),
                BackColor = Color.White
            };

            // Each item holds a language code, a flag file name and a native display name. The
            // flag code differs from the language code in several rows (cs to cz, en to gb, uk to
            // ua, sv to se), because it names the flag image file, not the language.
            LanguageItem[] langs = new LanguageItem[]
            {
                new LanguageItem("cs", "cz", "Čeština"),
                new LanguageItem("sk", "sk", "Slovenčina"),
                new LanguageItem("de", "de", "Deutsch"),
                new LanguageItem("pl", "pl", "Polski"),
                new LanguageItem("en", "gb", "English"),
                new LanguageItem("uk", "ua", "Українська"),
                new LanguageItem("fr", "fr", "Français"),
                new LanguageItem("es", "es", "Español"),
                new LanguageItem("it", "it", "Italiano"),
                new LanguageItem("nl", "nl", "Nederlands"),
                new LanguageItem("pt", "pt", "Português"),
                new LanguageItem("sv", "se", "Svenska"),
                new LanguageItem("da", "dk", "Dansk"),
                new LanguageItem("fi", "fi", "Suomi"),
                new LanguageItem("el", "gr", "Ελληνικά"),
                new LanguageItem("hu", "hu", "Magyar"),
                new LanguageItem("ro", "ro", "Română"),
                new LanguageItem("bg", "bg", "Български"),
                new LanguageItem("hr", "hr", "Hrvatski"),
                new LanguageItem("sl", "si", "Slovenščina"),
                new LanguageItem("et", "ee", "Eesti"),
                new LanguageItem("lv", "lv", "Latviešu"),
                new LanguageItem("lt", "lt", "Lietuvių"),
                new LanguageItem("ga", "ie", "Gaeilge"),
                new LanguageItem("mt", "mt", "Malti")
            };

            foreach (LanguageItem lang in langs)
                cmbLanguage.Items.Add(lang);

            // Paints one combo row. A row index outside the item list, such as -1 for an empty
            // edit area, gets only background and focus rectangle.
            cmbLanguage.DrawItem += (s, e) =>
            {
                e.DrawBackground();
                if (e.Index >= 0 && e.Index < cmbLanguage.Items.Count)
                {
                    LanguageItem item = (LanguageItem)cmbLanguage.Items[e.Index];
                    // The flag comes first from Program.LoadImageResource; only when that returns
                    // null does the code look for a file in a "flags" folder next to the
                    // executable. With neither present, the row shows text alone.
                    Image flag = Program.LoadImageResource(item.FlagCode + ".png");
                    if (flag == null)
                    {
                        string flagPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "flags", item.FlagCode + ".png");
                        if (File.Exists(flagPath)) flag = Image.FromFile(flagPath);
                    }

                    // Text starts 6 pixels in when there is no flag, or 34 pixels in when a 24 by
                    // 16 flag is drawn at offset 4, leaving a 6 pixel gap after the image.
                    int textX = e.Bounds.X + 6;
                    if (flag != null)
                    {
                        e.Graphics.DrawImage(flag, e.Bounds.X + 4, e.Bounds.Y + 3, 24, 16);
                        textX = e.Bounds.X + 34;
                    }

                    using (Brush textBrush = new SolidBrush(e.ForeColor))
                    {
                        e.Graphics.DrawString(item.DisplayName, cmbLanguage.Font, textBrush, textX, e.Bounds.Y + 2);
                    }
                }
                e.DrawFocusRectangle();
            };

            // Set before SelectedIndexChanged is subscribed, so no handler fires here. The handler
            // calls ApplyTranslations, which would hit null labels if it ran before those labels
            // are created further down. Every code that has a table is also in langs, so the index
            // found is never -1.
            cmbLanguage.SelectedIndex = Array.FindIndex(langs, l => l.Code == currentLang);
            // Switching language stores the code and re-captions every control at once; codes
            // without a table show English text through T.
            cmbLanguage.SelectedIndexChanged += (s, e) =>
            {
                LanguageItem item = cmbLanguage.SelectedItem as LanguageItem;
                if (item != null)
                {
                    currentLang = item.Code;
                    ApplyTranslations();
                }
            };

            headerPanel.Controls.Add(cmbLanguage);

            lblHeaderSubtitle = new Label
            {
                ForeColor = Color.FromArgb(191, 219, 254),
                Font = new Font("Segoe UI", 9, FontStyle.Regular),
                AutoSize = true,
                Location = new Point(24, 80)
            };
            headerPanel.Controls.Add(lblHeaderSubtitle);

            lblPathDesc = new Label
            {
                Font = new Font("Segoe UI", 10, FontStyle.Bold),
                ForeColor = Color.FromArgb(30, 41, 59),
                Location = new Point(30, 135),
                AutoSize = true
            };

            // The default target is a Programs subfolder of the per-user local application data
            // folder, so a normal install writes only inside the user's profile.
            string localApp = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string defaultPath = Path.Combine(localApp, "Programs", "ElsaTec");

            txtInstallPath = new TextBox
            {
                Text = defaultPath,
                Font = new Font("Segoe UI", 10),
                Location = new Point(30, 160),
                Size = new Size(480, 28)
            };

            btnBrowse = new Button
            {
                Font = new Font("Segoe UI", 9),
                Location = new Point(520, 158),
                Size = new Size(100, 30),
                BackColor = Color.FromArgb(226, 232, 240),
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand
            };
            // Opens the folder picker at the current text box path and replaces the path only when
            // the user confirms with OK.
            btnBrowse.Click += (s, e) =>
            {
                using (FolderBrowserDialog fbd = new FolderBrowserDialog())
                {
                    fbd.SelectedPath = txtInstallPath.Text;
                    if (fbd.ShowDialog() == DialogResult.OK)
                        txtInstallPath.Text = fbd.SelectedPath;
                }
            };

            // All three options start checked; BtnInstall_Click reads their state only after the
            // user presses Install.
            chkDesktopShortcut = new CheckBox
            {
                Font = new Font("Segoe UI", 10, FontStyle.Bold),
                ForeColor = Color.FromArgb(30, 41, 59),
                Location = new Point(30, 205),
                Size = new Size(590, 26),
                Checked = true
            };

            chkStartMenuShortcut = new CheckBox
            {
                Font = new Font("Segoe UI", 10),
                ForeColor = Color.FromArgb(51, 65, 85),
                Location = new Point(30, 235),
                Size = new Size(590, 26),
                Checked = true
            };

            chkLaunchAfter = new CheckBox
            {
                Font = new Font("Segoe UI", 10),
                ForeColor = Color.FromArgb(51, 65, 85),
                Location = new Point(30, 265),
                Size = new Size(590, 26),
                Checked = true
            };

            // Hidden until an install starts; BtnInstall_Click shows it and moves it through 20,
            // 60 and 100.
            progressBar = new ProgressBar
            {
                Location = new Point(30, 305),
                Size = new Size(590, 14),
                Visible = false
            };

            lblStatus = new Label
            {
                Font = new Font("Segoe UI", 9, FontStyle.Italic),
                ForeColor = Color.FromArgb(100, 116, 139),
                Location = new Point(30, 328),
                Size = new Size(590, 24)
            };

            // Docked to the bottom; the two buttons inside it use fixed positions, with Install to
            // the right of Cancel.
            Panel bottomPanel = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 75,
                BackColor = Color.FromArgb(241, 245, 249),
                Padding = new Padding(24, 15, 24, 15)
            };

            btnInstall = new Button
            {
                Font = new Font("Segoe UI", 11, FontStyle.Bold),
                BackColor = Color.FromArgb(22, 163, 74),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Size = new Size(240, 46),
                Location = new Point(380, 14),
                Cursor = Cursors.Hand
            };
            btnInstall.FlatAppearance.BorderSize = 0;
            btnInstall.Click += BtnInstall_Click;

            btnCancel = new Button
            {
                Font = new Font("Segoe UI", 10),
                BackColor = Color.FromArgb(203, 213, 225),
                ForeColor = Color.FromArgb(30, 41, 59),
                FlatStyle = FlatStyle.Flat,
                Size = new Size(110, 46),
                Location = new Point(255, 14),
                Cursor = Cursors.Hand
            };
            btnCancel.FlatAppearance.BorderSize = 0;
            // Cancel closes the form without cleanup; nothing has been written before Install is
            // pressed.
            btnCancel.Click += (s, e) => Close();

            bottomPanel.Controls.Add(btnCancel);
            bottomPanel.Controls.Add(btnInstall);

            // Non-docked controls keep their fixed Location values, and the two panels dock to
            // opposite edges, so this add order does not shift the layout.
            Controls.Add(bottomPanel);
            Controls.Add(lblStatus);
            Controls.Add(progressBar);
            Controls.Add(chkLaunchAfter);
            Controls.Add(chkStartMenuShortcut);
            Controls.Add(chkDesktopShortcut);
            Controls.Add(btnBrowse);
            Controls.Add(txtInstallPath);
            Controls.Add(lblPathDesc);
            Controls.Add(headerPanel);

            // Runs last, once every control it writes to exists, giving all captions in the
            // language chosen above.
            ApplyTranslations();
        }

        /// <summary>
        /// Overwrites every caption from the current language, including the status line, which
        /// goes back to the ready text. Each call goes through T, so missing keys fall back to
        /// English, then Czech.
        /// </summary>
        private void ApplyTranslations()
        {
            Text = T("title");
            lblBadge.Text = T("badge");
            lblLangPrompt.Text = T("langLabel");
            lblHeaderSubtitle.Text = T("server");
            lblPathDesc.Text = T("targetFolder");
            btnBrowse.Text = T("browse");
            chkDesktopShortcut.Text = T("desktopShortcut");
            chkStartMenuShortcut.Text = T("startShortcut");
            chkLaunchAfter.Text = T("launchAfter");
            lblStatus.Text = T("statusReady");
            btnInstall.Text = T("installBtn");
            btnCancel.Text = T("cancelBtn");
        }

        /// <summary>
        /// Runs the install on the UI thread in a fixed order: exe, icon, language file, desktop
        /// shortcut, Start menu shortcut, uninstall entry, then the optional launch. An empty or
        /// whitespace-only path returns at once with no message.
        /// </summary>
        private void BtnInstall_Click(object sender, EventArgs e)
        {
            string targetDir = txtInstallPath.Text.Trim();
            if (string.IsNullOrEmpty(targetDir)) return;

            // Locks the buttons and language combo so the user cannot start a second install,
            // cancel, or change captions while files are being written.
            btnInstall.Enabled = false;
            btnCancel.Enabled = false;
            cmbLanguage.Enabled = false;
            progressBar.Visible = true;
            progressBar.Value = 20;
            lblStatus.Text = T("statusCopying");
            // Lets the form repaint the progress bar and status text before the blocking file work
            // starts, since no other thread is used.
            Application.DoEvents();

            try
            {
                if (!Directory.Exists(targetDir)) Directory.CreateDirectory(targetDir);

                string targetExe = Path.Combine(targetDir, "Sudoku.exe");
                string targetIco = Path.Combine(targetDir, "Sudoku.ico");

                Assembly asm = Assembly.GetExecutingAssembly();
                // The executable comes from an embedded resource when present and is written with
                // FileMode.Create, replacing any existing file. Otherwise a Sudoku.exe beside the
                // setup program is copied with overwrite. If neither exists, no exe is written and
                // the steps after still run.
                using (Stream stream = asm.GetManifestResourceStream("ElsaTec.Desktop.Sudoku.exe"))
                {
                    if (stream != null)
                    {
                        using (FileStream fs = new FileStream(targetExe, FileMode.Create, FileAccess.Write))
                            stream.CopyTo(fs);
                    }
                    else
                    {
                        string srcDesktopExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sudoku.exe");
                        if (File.Exists(srcDesktopExe)) File.Copy(srcDesktopExe, targetExe, true);
                    }
                }
                progressBar.Value = 60;

                // The icon is copied only from the embedded resource; without it no .ico is
                // written, and CreateShortcut leaves the shortcut's icon unset.
                using (Stream stream = asm.GetManifestResourceStream("ElsaTec.Desktop.Sudoku.ico"))
                {
                    if (stream != null)
                    {
                        using (FileStream fs = new FileStream(targetIco, FileMode.Create, FileAccess.Write))
                            stream.CopyTo(fs);
                    }
                }

                // Stores the chosen language code in a language.txt file under the roaming
                // application data folder, creating the folder first. The code may be one without
                // a caption table here, such as "pl".
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string appSudokuDir = Path.Combine(appData, "ElsaTec");
                if (!Directory.Exists(appSudokuDir)) Directory.CreateDirectory(appSudokuDir);
                File.WriteAllText(Path.Combine(appSudokuDir, "language.txt"), currentLang);

                if (chkDesktopShortcut.Checked)
                {
                    string desktopDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    // The shortcut description uses the window title in the chosen language.
                    CreateShortcut(Path.Combine(desktopDir, "MiviRia Sudoku.lnk"), targetExe, T("title"), targetIco);
                }

                if (chkStartMenuShortcut.Checked)
                {
                    // Shortcuts go into their own subfolder of the user's Start menu Programs
                    // folder, created first because the shortcut save needs it to exist.
                    string startMenuDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs", "MiviRia Sudoku");
                    if (!Directory.Exists(startMenuDir)) Directory.CreateDirectory(startMenuDir);
                    CreateShortcut(Path.Combine(startMenuDir, "MiviRia Sudoku.lnk"), targetExe, T("title"), targetIco);
                }

                // Run after the shortcuts are made. It rebuilds their paths itself and does not
                // check whether they were created, so the entry it writes lists both locations
                // either way.
                RegisterUninstall(targetDir, targetExe, targetIco);
                progressBar.Value = 100;
                lblStatus.Text = T("statusDone");

                MessageBox.Show(T("msgDone"), T("statusDone"), MessageBoxButtons.OK, MessageBoxIcon.Information);

                // The launch is skipped when the executable was never written, for example when no
                // embedded resource or side-by-side copy was found.
                if (chkLaunchAfter.Checked && File.Exists(targetExe))
                {
                    // UseShellExecute starts the game through the shell as a separate process; the
                    // installer then closes without waiting for it.
                    ProcessStartInfo psi = new ProcessStartInfo(targetExe);
                    psi.UseShellExecute = true;
                    Process.Start(psi);
                }
                Close();
            }
            catch (Exception ex)
            {
                // On any exception the controls are unlocked so the user can correct the path and
                // retry. The progress bar stays visible at its last value and the status line
                // keeps the copying text.
                btnInstall.Enabled = true;
                btnCancel.Enabled = true;
                cmbLanguage.Enabled = true;
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Creates a .lnk file through the WScript.Shell COM object using late-bound dynamic calls.
        /// The working directory is set to the target's folder. Any exception is swallowed, so a
        /// failed shortcut never aborts the install.
        /// </summary>
        private void CreateShortcut(string shortcutPath, string targetPath, string description, string iconPath)
        {
            try
            {
                // Returns null, rather than throwing, when the ProgID is not registered; in that
                // case no shortcut is made.
                Type shellType = Type.GetTypeFromProgID("WScript.Shell");
                if (shellType != null)
                {
                    dynamic shell = Activator.CreateInstance(shellType);
                    dynamic shortcut = shell.CreateShortcut(shortcutPath);
                    shortcut.TargetPath = targetPath;
                    shortcut.WorkingDirectory = Path.GetDirectoryName(targetPath);
                    shortcut.Description = description;
                    // The ",0" suffix selects the first icon in the file. When the icon file is
                    // absent, the shortcut keeps its default icon, taken from the target.
                    if (File.Exists(iconPath))
                        shortcut.IconLocation = iconPath + ",0";
                    shortcut.Save();
                }
            }
            catch { }
        }

        /// <summary>
        /// Writes an uninstall entry under HKEY_CURRENT_USER so it appears in the per-user
        /// installed programs list without elevation. Errors are swallowed, so a registry failure
        /// leaves the installed files in place with no entry and no message.
        /// </summary>
        private void RegisterUninstall(string installDir, string exePath, string icoPath)
        {
            try
            {
                string regPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\ElsaTec";
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(regPath))
                {
                    if (key != null)
                    {
                        key.SetValue("DisplayName", "MiviRia Sudoku v1.0.1");
                        key.SetValue("DisplayVersion", "1.0.1");
                        key.SetValue("Publisher", "MiviRia Team");
                        key.SetValue("InstallLocation", installDir);
                        key.SetValue("DisplayIcon", icoPath);
                        string desktopLink = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "MiviRia Sudoku.lnk");
                        string startMenuDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs", "MiviRia Sudoku");
                        // Builds a single cmd.exe line joined with "&", so each step runs even
                        // when an earlier one fails. It force-deletes the exe, icon and both
                        // shortcut paths, removes the Start menu folder and install folder, then
                        // deletes this registry key. rd has no /s flag here, so each folder is
                        // removed only when it is already empty.
                        key.SetValue("UninstallString", "cmd.exe /c del /f /q \"" + exePath + "\" \"" + icoPath + "\" \"" + desktopLink + "\" \"" + Path.Combine(startMenuDir, "MiviRia Sudoku.lnk") + "\" & rd \"" + startMenuDir + "\" & rd \"" + installDir + "\" & reg delete \"HKCU\\" + regPath + "\" /f");
                        // DWORD values of 1 tell the installed programs list to hide the Modify
                        // and Repair actions for this entry.
                        key.SetValue("NoModify", 1, RegistryValueKind.DWord);
                        key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
                    }
                }
            }
            catch { }
        }
    }
}
