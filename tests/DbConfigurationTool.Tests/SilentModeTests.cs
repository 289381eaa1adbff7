/*
 * Runs the built DbConfigurationTool.dll with -silent as a separate dotnet process, each time in a
 * fresh folder. The tests then judge the result only by temp.dat and DbConfigurationTool.log left
 * in that folder. A further test checks Arguments parsing in-process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using MySqlConnector;
using Xunit;

namespace DbConfigurationTool.Tests
{
    public class SilentModeTests
    {
        [Fact]
        public void Silent_mode_writes_temp_dat_and_masks_the_password_in_the_log()
        {
            // "password:s3cret" is a stray token with no name before it. It is there to check that
            // the log masks it too.
            var folder = RunSilent("-dbtype", "MariaDB", "-server", "db.example", "-database", "shop", "-userid", "app", "-password", "s3cret", "-port", "3307", "password:s3cret", "-maxpoolsize", "20");

            var lines = File.ReadAllLines(Path.Combine(folder, "temp.dat"));
            Assert.Equal("MariaDB", lines[0]);
            var written = new MySqlConnectionStringBuilder(lines[1]);
            Assert.Equal("db.example", written.Server);
            Assert.Equal("shop", written.Database);
            Assert.Equal("app", written.UserID);
            Assert.Equal("s3cret", Encoding.UTF8.GetString(Convert.FromBase64String(written.Password)));
            // The builder exposes port and pool size as uint, hence the u suffixes.
            Assert.Equal(3307u, written.Port);
            Assert.Equal(20u, written.MaximumPoolSize);
            var log = File.ReadAllText(Path.Combine(folder, "DbConfigurationTool.log"));
            Assert.Contains("Start running DbConfigurationTool", log);
            // The name -password, its value and the stray token each become ***, while the other
            // tokens stay as given, separated by commas.
            Assert.Contains("-userid, app, ***, ***, -port, 3307, ***, -maxpoolsize, 20", log);
            Assert.DoesNotContain("s3cret", log);
        }

        [Theory]
        [InlineData("-dbtype", "MySql", "-database", "shop")]
        [InlineData("-dbtype", "MySql", "-database", "shop", "-server")]
        [InlineData("-dbtype", "MySql", "-server", "db", "-database", "shop", "-port", "33o6")]
        [InlineData("-dbtype", "Oracle", "-server", "db", "-database", "shop")]
        [InlineData("-dbtype", "7", "-server", "db", "-database", "shop")]
        public void Silent_mode_failures_write_no_temp_dat_and_are_logged(params string[] arguments)
        {
            var folder = RunSilent(arguments);

            Assert.False(File.Exists(Path.Combine(folder, "temp.dat")));
            // "[ERR]" is the error level in the log line.
            Assert.Contains("[ERR] Reading received parameters failed.", File.ReadAllText(Path.Combine(folder, "DbConfigurationTool.log")));
        }

        [Fact]
        public void Arguments_ignore_name_case_and_give_an_empty_value_to_a_last_name()
        {
            // Names match without case and without the leading dash. A name with nothing after it
            // gets "", and an absent name gets null.
            var arguments = new Arguments(new[] { "-Server", "db", "-DATABASE" });

            Assert.Equal("db", arguments.GetValue("server"));
            Assert.Equal("", arguments.GetValue("database"));
            Assert.Null(arguments.GetValue("port"));
        }

        private static string RunSilent(params string[] arguments)
        {
            var folder = Gui.NewFolder();
            // The working directory is the test folder, so temp.dat and the log land where the
            // asserts read them.
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "DbConfigurationTool.dll"));
            start.ArgumentList.Add("-silent");
            foreach (var argument in arguments)
            {
                start.ArgumentList.Add(argument);
            }
            using var process = Process.Start(start);
            // Fails the test if the process runs past 60 seconds. The exit code is not checked.
            Assert.True(process.WaitForExit(60000));
            return folder;
        }
    }
}
