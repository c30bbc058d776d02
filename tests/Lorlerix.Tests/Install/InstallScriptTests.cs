/*
 * Builds .inst XML scripts and a sample old and new installation in a temp folder, runs them
 * through Loader and Installer, and checks the files left on disk. Run follows the same order as
 * the real install path: load the transactions, set the static Utils log beside the script, then
 * install with the temp folder as the base. The tests cover a full successful run, a failure that
 * unwinds earlier steps, include handling, steps allowed to fail, and Windows-only steps that
 * cannot run here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Install;
using Xunit;

namespace Lorlerix.Tests
{
    /// <summary>
    /// Runs .inst scripts through Loader and Installer the way Install_Load joins them.
    /// One class, so the tests that share Utils' static log and directory run one after another.
    /// </summary>
    public class InstallScriptTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder, and Dispose
        /// deletes it afterwards.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "inst-" + Guid.NewGuid().ToString("N"));

        public InstallScriptTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Creates any missing parent folders first and returns the full path, which Script passes
        /// on to the Loader.
        /// </summary>
        private string Write(string relative, string text)
        {
            string path = Path.Combine(dir, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        private string Read(string relative)
        {
            return File.ReadAllText(Path.Combine(dir, relative));
        }

        private bool Exists(string relative)
        {
            // True for a file or a folder, since steps can leave either one behind.
            return File.Exists(Path.Combine(dir, relative)) || Directory.Exists(Path.Combine(dir, relative));
        }

        /// <summary>
        /// The script is always setup.inst, so the log name checked later and the self-include in
        /// IncludeTakesTheIncludedStepsInPlace both depend on this name.
        /// </summary>
        private string Script(string body)
        {
            return Write("setup.inst", "<installer>" + body + "</installer>");
        }

        /// <summary>
        /// parameters come in pairs of element name and text; for example, Step("Copy", "n",
        /// "source", "a") gives &lt;transaction type="Copy"
        /// name="n"&gt;&lt;source&gt;a&lt;/source&gt;&lt;/transaction&gt;.
        /// </summary>
        private static string Step(string type, string name, params string[] parameters)
        {
            string text = "<transaction type=\"" + type + "\" name=\"" + name + "\">";
            for (int i = 0; i < parameters.Length; i += 2)
                text += "<" + parameters[i] + ">" + parameters[i + 1] + "</" + parameters[i] + ">";
            return text + "</transaction>";
        }

        // As Install.RunInstallerAsync: load, prepare the log beside the script, install from the script folder.
        private Installer.Result Run(string script)
        {
            List<Transaction> transactions = new Loader().LoadScript(script);
            Assert.NotEmpty(transactions);
            // Verbosity and the log are static Utils state and must be set before Installer runs.
            global::Install.Utils.LogVerbosity = LogVerbosity.Detailed;
            global::Install.Utils.PrepareLog(dir, Path.GetFileNameWithoutExtension(script), script);

            Installer installer = new Installer();
            // Stays null unless the Completed event fires; the event must report the same result
            // that Install returns.
            Installer.Result? completed = null;
            installer.Completed += (i, r) => completed = r;
            Installer.Result result = installer.Install(transactions, dir);
            Assert.Equal(result, completed);
            return result;
        }

        /// <summary>
        /// unit/app is the installed 1.0 with the "old" config, and release/app is the 1.1 with the
        /// "new" config that replaces it.
        /// </summary>
        private void OldInstallation()
        {
            Write("unit/app/version.txt", "1.0");
            Write("unit/app/config/app.cfg", "old");
            Write("release/app/version.txt", "1.1");
            Write("release/app/config/app.cfg", "new");
            Write("notes.txt", "notes");
        }

        [Fact]
        public void ScriptRunsEveryStep()
        {
            OldInstallation();
            string script = Script(
                Step("ReplaceContent", "Install application", "source", "release/app", "destination", "unit/app") +
                Step("Backup", "Keep settings", "source", "unit/app/config/app.cfg") +
                Step("Copy", "Copy notes", "source", "*.txt", "destination", "unit/app") +
                Step("Exec", "Mark", "exe", "/usr/bin/touch", "cmdline", Path.Combine(dir, "ran")));

            Assert.Equal(Installer.Result.Successful, Run(script));

            // The folder is replaced below the destination (subfolders too), the old one kept as ".bak".
            Assert.Equal("1.1", Read("unit/app/version.txt"));
            Assert.Equal("new", Read("unit/app/config/app.cfg"));
            // The previous folder survives as app.bak with its subfolders.
            Assert.Equal("1.0", Read("unit/app.bak/version.txt"));
            Assert.Equal("old", Read("unit/app.bak/config/app.cfg"));
            // The Backup step runs after the replace, so its copy holds the new config.
            Assert.Equal("new", Read("unit/app/config/app.cfg.bak"));
            Assert.Equal("notes", Read("unit/app/notes.txt"));
            // The Exec step ran touch on the given path.
            Assert.True(Exists("ran"));
            // The log file is named after the script, "setup".
            Assert.NotEmpty(Directory.GetFiles(dir, "setup.LD5WinCE.*.log"));
        }

        [Fact]
        public void FailingStepUnwindsEveryEarlierStep()
        {
            OldInstallation();
            string script = Script(
                Step("ReplaceContent", "Install application", "source", "release/app", "destination", "unit/app") +
                Step("Backup", "Keep settings", "source", "unit/app/config/app.cfg") +
                Step("Exec", "Mark", "exe", "/usr/bin/touch", "cmdline", Path.Combine(dir, "ran"), "unwind", Path.Combine(dir, "unwound")) +
                Step("Exec", "Fail", "exe", "/bin/false") +
                Step("Copy", "Never run", "source", "notes.txt", "destination", "later.txt"));

            // /bin/false exits non-zero, so that step fails and every step before it is unwound.
            Assert.Equal(Installer.Result.Unwound, Run(script));

            // Unwinding the replace puts the old folder back and moves the new content aside as
            // app.failed.
            Assert.Equal("1.0", Read("unit/app/version.txt"));
            Assert.Equal("old", Read("unit/app/config/app.cfg"));
            Assert.Equal("1.1", Read("unit/app.failed/version.txt"));
            Assert.False(Exists("unit/app.bak"));
            Assert.False(Exists("unit/app/config/app.cfg.bak"));
            // The Exec step's unwind command ran, creating this file.
            Assert.True(Exists("unwound"));
            // Steps after the failing one never run.
            Assert.False(Exists("later.txt"));
        }

        [Fact]
        public void IncludeTakesTheIncludedStepsInPlace()
        {
            Write("common/common.inst", "<installer>" + Step("Backup", "Included", "source", "notes.txt") + "</installer>");
            string script = Script(
                Step("Remove", "First", "source", "x") +
                "<include>common/common.inst</include>" +
                "<include>missing.inst</include>" +
                "<include>setup.inst</include>" +
                Step("Remove", "Last", "source", "y"));

            // Only loads the script; nothing is installed.
            List<Transaction> transactions = new Loader().LoadScript(script);

            // The missing include and the script including itself add no steps, and the included
            // step sits where its include was.
            Assert.Equal(new[] { "First", "Included", "Last" }, transactions.Select(t => t.Name));
        }

        [Fact]
        public void CanFailStepLetsTheScriptGoOn()
        {
            Write("notes.txt", "notes");
            string script = Script(
                Step("Exec", "Optional", "exe", "/bin/false", "canfail", "true") +
                Step("Copy", "Copy notes", "source", "notes.txt", "destination", "out/notes.txt"));

            // canfail lets the run succeed even though /bin/false fails.
            Assert.Equal(Installer.Result.Successful, Run(script));
            Assert.Equal("notes", Read("out/notes.txt"));
        }

        [Theory]
        [InlineData("Firewall", "open")]
        [InlineData("ServiceInstaller", "install")]
        public void WindowsOnlyStepFailsAndEarlierStepsAreUnwound(string type, string action)
        {
            OldInstallation();
            Write("service/Service.exe", "exe");
            string script = Script(
                Step("ReplaceContent", "Install application", "source", "release/app", "destination", "unit/app") +
                Step(type, "Windows only", "target", "service/Service.exe", "action", action));

            // netsh / installutil are not here: the step fails, and so does its own unwind, which
            // calls them again; every earlier step is still unwound.
            Assert.Equal(Installer.Result.FailedToUnwind, Run(script));

            // The replaced folder is restored even though the run ends as FailedToUnwind.
            Assert.Equal("1.0", Read("unit/app/version.txt"));
            Assert.False(Exists("unit/app.bak"));
            Assert.Equal("exe", Read("service/Service.exe"));
        }
    }
}
