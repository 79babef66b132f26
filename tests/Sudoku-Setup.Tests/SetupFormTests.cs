/*
 * Each test runs the real Program.Main on its own STA thread through RunSetup, drives the window
 * from its message loop, and reads private controls by reflection. The tests check window and
 * button texts, the status label and message box captions, and after an install the copied files,
 * language.txt and the uninstall registry entry. All tests share the Profile folder as their home
 * for written data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace ElsaTec.Installer.Tests
{
    public class SetupFormTests
    {
        /// <summary>
        /// A fresh GUID per run keeps one run's language.txt and install folders apart from
        /// another's.
        /// </summary>
        private static readonly string Profile = Path.Combine(Path.GetTempPath(), "sudoku-setup-tests-" + Guid.NewGuid().ToString("N"));

        // ApplicationData, where setup writes language.txt, follows XDG_CONFIG_HOME under Mono; the uninstall
        // entry goes to HOME/.mono/registry, and Mono reads HOME once at start: the test command gives it a temporary one.
        static SetupFormTests()
        {
            // Set in the static constructor so it is in place before any test starts the window.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Profile, ".config"));
        }

        // Starts the window as Program does, runs act on it from its message loop once it shows,
        // closes every message box it opens and returns their captions when the window has closed.
        private static List<string> RunSetup(string culture, Action<SetupForm> act)
        {
            // Filled on the UI thread and read only after Join, which makes the writes visible
            // here.
            List<string> captions = new List<string>();
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                // Set before Program.Main builds the window, so the window sees this culture when
                // it picks its starting language.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
                // The timer ticks every 100 ms, but act must be queued only once.
                bool started = false;
                // A Forms timer ticks on this thread's message loop, so its handler may touch
                // controls; it starts ticking once Application.Run pumps messages.
                using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
                {
                    timer.Tick += (s, e) =>
                    {
                        foreach (Form open in Application.OpenForms)
                        {
                            SetupForm form = open as SetupForm;
                            // Any open form other than SetupForm is taken as a message box.
                            if (form == null)
                            {
                                captions.Add(open.Text);
                                open.Close();
                                // Closing changes Application.OpenForms, so the loop stops here
                                // and later ticks handle the rest.
                                return;
                            }
                            if (!started)
                            {
                                started = true;
                                // Queued as its own message rather than run inside this tick. A
                                // message box that act opens then runs a modal loop in which later
                                // ticks still arrive and close it.
                                form.BeginInvoke((Action)(() =>
                                {
                                    try
                                    {
                                        act(form);
                                    }
                                    catch (Exception ex)
                                    {
                                        failure = ex;
                                        // Closing ends Application.Run, so the thread finishes
                                        // instead of waiting out the 30 s limit.
                                        form.Close();
                                    }
                                }));
                            }
                        }
                    };
                    timer.Start();
                    // Blocks until the SetupForm closes; the using block then disposes the timer.
                    Program.Main();
                }
            });
            // Windows Forms needs a single-threaded apartment, as Main's STAThread asks, and a new
            // thread does not get one by default.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(30000), "the setup window did not close");
            // Rethrows with the original stack trace, so an assertion failing inside act reports
            // as itself.
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
            return captions;
        }

        private static T Field<T>(SetupForm form, string name)
        {
            // GetField returns null for a renamed or missing field, and the call then fails with a
            // NullReferenceException.
            return (T)typeof(SetupForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static void SelectLanguage(SetupForm form, string code)
        {
            ComboBox languages = Field<ComboBox>(form, "cmbLanguage");
            foreach (LanguageItem item in languages.Items)
            {
                // Setting SelectedItem raises the selection change that the tests expect to
                // retranslate the window; an unknown code leaves the selection as it was.
                if (item.Code == code) languages.SelectedItem = item;
            }
        }

        /// <summary>
        /// fr-FR is expected to open in Czech, although a fr entry exists and the next test selects
        /// it.
        /// </summary>
        [Theory]
        [InlineData("de-DE", "de", "Installation von MiviRia Sudoku v1.0.1")]
        [InlineData("fr-FR", "cs", "Instalace MiviRia Sudoku v1.0.1 - Multiplatformní Sudoku")]
        public void OpensInTheDetectedLanguageOrCzechWithThatEntryPicked(string culture, string code, string title)
        {
            RunSetup(culture, form =>
            {
                Assert.Equal(title, form.Text);
                Assert.Equal(code, ((LanguageItem)Field<ComboBox>(form, "cmbLanguage").SelectedItem).Code);
                form.Close();
            });
        }

        [Fact]
        public void SwitchingLanguageRetranslatesAndFallsBackToEnglish()
        {
            RunSetup("cs-CZ", form =>
            {
                SelectLanguage(form, "sk");
                Assert.Equal("Inštalácia MiviRia Sudoku v1.0.1 - Multiplatformové Sudoku", form.Text);
                Assert.Equal("Nainštalovať Sudoku", Field<Button>(form, "btnInstall").Text);
                // French has no texts of its own here, so the window is expected to show English.
                SelectLanguage(form, "fr");
                Assert.Equal("MiviRia Sudoku v1.0.1 Setup - Multiplatform Sudoku", form.Text);
                Assert.Equal("Install Sudoku", Field<Button>(form, "btnInstall").Text);
                form.Close();
            });
        }

        [Fact]
        public void InstallCopiesTheGameWritesLanguageAndUninstallEntryThenCloses()
        {
            // The folder and its parent do not exist yet, so the install must create both.
            string targetDir = Path.Combine(Profile, "new", "MiviRia Sudoku");
            string status = null;
            // act never closes the window; the setup must close itself after a successful install,
            // or Join fails.
            List<string> captions = RunSetup("en-US", form =>
            {
                SelectLanguage(form, "de");
                Field<TextBox>(form, "txtInstallPath").Text = targetDir;
                Field<Button>(form, "btnInstall").PerformClick();
                // Read right after the click returns, once the timer has closed the success box,
                // so the install finishes within the click.
                status = Field<Label>(form, "lblStatus").Text;
            });

            // Exactly one box, whose caption is the German success text, so the selected language
            // also applies to the box.
            Assert.Equal(new[] { "Installation erfolgreich abgeschlossen!" }, captions);
            Assert.Equal("Installation erfolgreich abgeschlossen!", status);
            // The installed game must match, byte for byte, the Sudoku.exe next to the test
            // assembly.
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sudoku.exe")), File.ReadAllBytes(Path.Combine(targetDir, "Sudoku.exe")));
            Assert.True(new FileInfo(Path.Combine(targetDir, "Sudoku.ico")).Length > 0);
            Assert.Equal("de", File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ElsaTec", "language.txt")));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\ElsaTec"))
            {
                Assert.Equal("MiviRia Sudoku v1.0.1", key.GetValue("DisplayName"));
                Assert.Equal(targetDir, key.GetValue("InstallLocation"));
                Assert.Equal(Path.Combine(targetDir, "Sudoku.ico"), key.GetValue("DisplayIcon"));
                // Stored as a DWORD, so it reads back as a boxed int 1.
                Assert.Equal(1, key.GetValue("NoModify"));
                string uninstall = (string)key.GetValue("UninstallString");
                // The command deletes the game and icon, then the desktop shortcut, removes the
                // folder and finally the entry's own key; Contains pins the middle parts only
                // loosely.
                Assert.StartsWith("cmd.exe /c del /f /q \"" + Path.Combine(targetDir, "Sudoku.exe") + "\" \"" + Path.Combine(targetDir, "Sudoku.ico") + "\"", uninstall);
                Assert.Contains("\"" + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "MiviRia Sudoku.lnk") + "\"", uninstall);
                Assert.Contains(" & rd \"" + targetDir + "\" & ", uninstall);
                Assert.EndsWith(" & reg delete \"HKCU\\Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\ElsaTec\" /f", uninstall);
            }
        }

        [Fact]
        public void InstallWithAnEmptyFolderDoesNothing()
        {
            List<string> captions = RunSetup("en-US", form =>
            {
                // A path of only spaces counts as empty: no box, button still enabled, progress
                // bar hidden and status unchanged.
                Field<TextBox>(form, "txtInstallPath").Text = "   ";
                Field<Button>(form, "btnInstall").PerformClick();
                Assert.True(Field<Button>(form, "btnInstall").Enabled);
                Assert.False(Field<ProgressBar>(form, "progressBar").Visible);
                Assert.Equal("Application is ready to install (includes Auto-save, Hint, Leaderboards, and 25 languages).", Field<Label>(form, "lblStatus").Text);
                form.Close();
            });
            Assert.Empty(captions);
        }

        [Fact]
        public void InstallIntoAFolderThatCannotBeCreatedShowsTheErrorAndGivesTheButtonsBack()
        {
            Directory.CreateDirectory(Profile);
            string blockingFile = Path.Combine(Profile, "not-a-folder");
            // A file in place of a folder makes creating the target directory fail.
            File.WriteAllText(blockingFile, "");
            List<string> captions = RunSetup("en-US", form =>
            {
                Field<TextBox>(form, "txtInstallPath").Text = Path.Combine(blockingFile, "Sudoku");
                Field<Button>(form, "btnInstall").PerformClick();
                Assert.True(Field<Button>(form, "btnInstall").Enabled);
                Assert.True(Field<Button>(form, "btnCancel").Enabled);
                Assert.True(Field<ComboBox>(form, "cmbLanguage").Enabled);
                form.Close();
            });
            // One error box, after which the button, Cancel and the language box are enabled
            // again.
            Assert.Equal(new[] { "Error" }, captions);
        }

        [Fact]
        public void CancelClosesTheWindow()
        {
            // act does not close the window itself, so Cancel alone must close it, without any
            // box.
            List<string> captions = RunSetup("en-US", form => Field<Button>(form, "btnCancel").PerformClick());
            Assert.Empty(captions);
        }
    }
}
