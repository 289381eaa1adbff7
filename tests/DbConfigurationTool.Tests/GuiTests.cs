/*
 * End-to-end tests of Program's GUI built on Gui.Run. Each test passes steps that run one per
 * main-loop iteration, then asserts on the collected message-box texts and on temp.dat in its
 * fresh folder. Locals captured inside steps are only checked after Run returns. Several tests
 * need outside servers: the live MariaDB named in Gui, and a SqlServerStandIn.dll process started
 * from the test output folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MySqlConnector;
using Terminal.Gui;
using Xunit;

namespace DbConfigurationTool.Tests
{
    public class GuiTests
    {
        [Fact]
        public void Start_shows_the_first_type_swaps_frames_and_opens_About()
        {
            MenuBar menu = null;
            View firstFrame = null, pickedFrame = null;
            var boxes = Gui.Run(Gui.NewFolder(),
                () =>
                {
                    menu = Application.Top.Subviews.OfType<MenuBar>().Single();
                    // The first subview of dbParamsFrame holds exactly one frame, the one for the
                    // selected type. Single fails if more than one is shown.
                    firstFrame = Program.dbParamsFrame.Subviews[0].Subviews.Single();
                    Program.dbTypesRadioGroup.SelectedItem = 3;
                    pickedFrame = Program.dbParamsFrame.Subviews[0].Subviews.Single();
                },
                () => menu.Menus[1].Children[1].Action(),
                () => menu.Menus[0].Children[0].Action());

            Assert.Same(Program.msSQL_SQLAuthFrame, firstFrame);
            Assert.Same(Program.mariaDBFrame, pickedFrame);
            // This order fixes the indexes the other tests select: 0 MsSqlAuthentication, 1
            // Windows authentication, 2 MySql, 3 MariaDB.
            Assert.Equal(new[] { "MsSqlAuthentication", "MsSqlWindowsAuthentication", "MySql", "MariaDB" }, Program.dbTypesRadioGroup.RadioLabels.Select(l => l.ToString()));
            // Across both menu actions exactly one dialog opened, and it shows the About resource
            // text.
            Assert.Contains(Properties.Resources.About, Assert.Single(boxes));
        }

        [Fact]
        public void Test_connection_opens_MariaDB()
        {
            var boxes = Gui.Run(Gui.NewFolder(),
                () => Gui.FillMariaDb(Gui.MariaDbPassword),
                () => Gui.Click("Test connection"));

            // This passes only against a live MariaDB that accepts Gui's credentials.
            Assert.Contains("Connection Successful", Assert.Single(boxes));
        }

        [Fact]
        public void Test_connection_reaches_the_SQL_Server_and_MySql_drivers()
        {
            var port = FreePort();
            using var standIn = Process.Start(new ProcessStartInfo("dotnet", $"SqlServerStandIn.dll {port} sa S3cret! shop")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true
            });
            try
            {
                standIn.StandardOutput.ReadLine();
                var boxes = Gui.Run(Gui.NewFolder(),
                    () =>
                    {
                        // The port travels inside the server field in SQL Server's "host,port"
                        // form.
                        Program.msSQL_SQLAuthFrame.serverNameInput.Text = $"127.0.0.1,{port}";
                        Program.msSQL_SQLAuthFrame.databaseNameInput.Text = "shop";
                        Program.msSQL_SQLAuthFrame.userNameInput.Text = "sa";
                        Program.msSQL_SQLAuthFrame.userPasswordInput.Text = "S3cret!";
                    },
                    () => Gui.Click("Test connection"),
                    () => Program.msSQL_SQLAuthFrame.userPasswordInput.Text = "wrong",
                    () => Gui.Click("Test connection"),
                    () =>
                    {
                        // No user or password is filled for Windows authentication.
                        Program.dbTypesRadioGroup.SelectedItem = 1;
                        Program.msSQL_WinAuthFrame.serverNameInput.Text = $"127.0.0.1,{port}";
                        Program.msSQL_WinAuthFrame.databaseNameInput.Text = "shop";
                    },
                    () => Gui.Click("Test connection"),
                    () =>
                    {
                        Program.dbTypesRadioGroup.SelectedItem = 2;
                        Program.mySQLFrame.serverNameInput.Text = Gui.MariaDbServer;
                        Program.mySQLFrame.databaseNameInput.Text = Gui.MariaDbDatabase;
                        Program.mySQLFrame.userNameInput.Text = Gui.MariaDbUser;
                        Program.mySQLFrame.userPasswordInput.Text = Gui.MariaDbPassword;
                    },
                    () => Gui.Click("Test connection"));

                // Each of the four Test connection clicks must produce exactly one box, recorded
                // in click order.
                Assert.Equal(4, boxes.Count);
                Assert.Contains("Connection Successful", boxes[0]);
                Assert.Contains("Login failed for user 'sa'.", boxes[1]);
                Assert.StartsWith("MSSqlWinAuth Connection failed\n", boxes[2]);
                // The Windows-auth attempt must fail at connecting, not at parameter checking.
                Assert.DoesNotContain("missing connection parameters", boxes[2]);
                // The MySql type connects to the same MariaDB server.
                Assert.Contains("Connection Successful", boxes[3]);
            }
            finally
            {
                standIn.Kill();
            }
        }

        [Fact]
        public void A_non_numeric_field_asks_for_correct_parameters()
        {
            var boxes = Gui.Run(Gui.NewFolder(),
                () =>
                {
                    Gui.FillMariaDb(Gui.MariaDbPassword);
                    // The letter "o" makes the port non-numeric, so the click stops at validation.
                    Program.mariaDBFrame.portNumberInput.Text = "33o6";
                },
                () => Gui.Click("Test connection"));

            Assert.Contains("Please fill All the parameters correctly", boxes[0]);
            Assert.DoesNotContain(boxes, b => b.Contains("Connection Successful"));
        }

        [Fact]
        public void Approve_writes_type_and_string_and_exits()
        {
            var folder = Gui.NewFolder();
            // If a successful Approve ends Main, the throwing third step is never dequeued.
            var boxes = Gui.Run(folder,
                () => Gui.FillMariaDb(Gui.MariaDbPassword),
                () => Gui.Click("Approve"),
                () => throw new Exception("The window stayed open after a successful Approve."));

            Assert.Contains("Connection Successful", Assert.Single(boxes));
            // temp.dat holds exactly two lines: the type name, then the connection string.
            var lines = File.ReadAllLines(Path.Combine(folder, "temp.dat"));
            Assert.Equal(2, lines.Length);
            Assert.Equal("MariaDB", lines[0]);
            var written = new MySqlConnectionStringBuilder(lines[1]);
            Assert.Equal(Gui.MariaDbServer, written.Server);
            Assert.Equal(Gui.MariaDbDatabase, written.Database);
            Assert.Equal(Gui.MariaDbUser, written.UserID);
            // The stored password is Base64 of the UTF-8 bytes, so it is decoded before comparing.
            Assert.Equal(Gui.MariaDbPassword, Encoding.UTF8.GetString(Convert.FromBase64String(written.Password)));
        }

        [Fact]
        public void Approve_that_fails_writes_the_starred_block_and_stays_open()
        {
            var folder = Gui.NewFolder();
            // Set only by the last step, so it proves the window still ran after both failed
            // Approves.
            var stayedOpen = false;
            string block = null;
            var boxes = Gui.Run(folder,
                () => Gui.FillMariaDb("not-the-password"),
                () => Gui.Click("Approve"),
                () =>
                {
                    // Read between the two Approves, so the file reflects only the MariaDB
                    // failure.
                    block = File.ReadAllText(Path.Combine(folder, "temp.dat"));
                    Program.dbTypesRadioGroup.SelectedItem = 0;
                    Program.msSQL_SQLAuthFrame.serverNameInput.Text = "127.0.0.1";
                    Program.msSQL_SQLAuthFrame.databaseNameInput.Text = "shop";
                    // A max pool size of -1 makes the MsSqlAuthentication parameters invalid, so
                    // this Approve fails before any connection is tried.
                    Program.msSQL_SQLAuthFrame.maxPoolSizeInput.Text = "-1";
                },
                () => Gui.Click("Approve"),
                () => stayedOpen = true);

            Assert.True(stayedOpen);
            Assert.Equal(2, boxes.Count);
            Assert.Contains("Access denied", boxes[0]);
            Assert.StartsWith("***\nSelected DbType: MariaDB\n", block);
            Assert.Contains("Test connection for chosen DbType failed.", block);
            Assert.Contains("Parameters for creating connection string not provided correctly", boxes[1]);
            // The file now begins with the MsSqlAuthentication block. The second failure therefore
            // replaced the MariaDB block rather than being appended after it.
            Assert.StartsWith("***\nSelected DbType: MsSqlAuthentication\nParameters for creating connection string not provided correctly", File.ReadAllText(Path.Combine(folder, "temp.dat")));
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
