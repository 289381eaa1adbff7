/*
 * Helpers that run Program's Terminal.Gui window in-process for the tests. Run queues the steps
 * and installs an Iteration handler. Each main-loop pass either reads and closes an open Dialog,
 * runs the next step, or stops Main once the queue is empty. Click and FillMariaDb act on
 * Program's static views, and All flattens a view tree for searching and reading. Application,
 * Program's static fields and the process working directory are shared across tests, which is why
 * the assembly attribute below turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Terminal.Gui;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DbConfigurationTool.Tests
{
    /// <summary>
    /// Runs Program.Main in GUI mode under Terminal.Gui's FakeDriver in a fresh working folder.
    /// One step runs per main loop iteration; each message box that opens is read and closed, and
    /// Main is stopped once the steps are done.
    /// </summary>
    internal static class Gui
    {
        public const string MariaDbServer = "127.0.0.1", MariaDbDatabase = "dbtool_test", MariaDbUser = "dbtool", MariaDbPassword = "dbtool_pw";

        public static List<string> Run(string folder, params Action[] steps)
        {
            var boxes = new List<string>();
            var queue = new Queue<Action>(steps);
            Directory.SetCurrentDirectory(folder);
            Application.Init(new FakeDriver());
            // The Dialog check comes first, so a box opened by a step is recorded and closed
            // before the next step runs. RequestStop with no argument ends only the current modal
            // run, which hands control back to the code that showed the box.
            Application.Iteration += () =>
            {
                if (Application.Current is Dialog dialog)
                {
                    boxes.Add(Text(dialog));
                    Application.RequestStop();
                }
                else if (queue.Count > 0)
                {
                    queue.Dequeue()();
                }
                else
                {
                    // With no dialog and no steps left, this stops the top window so Main returns.
                    // If Main ends earlier, any steps still queued never run.
                    Application.RequestStop();
                }
            };
            try
            {
                Program.Main(new string[0]);
            }
            finally
            {
                // Shutdown runs in finally so the next test's Init starts from a shut-down
                // Application, even when Main or a step throws.
                Application.Shutdown();
            }
            return boxes;
        }

        public static void Click(string button)
        {
            // Searches ButtonsFrame's whole tree. Single throws unless exactly one button has this
            // caption. OnClicked raises Clicked directly.
            All(Program.ButtonsFrame).OfType<Button>().Single(b => b.Text.ToString() == button).OnClicked();
        }

        public static void FillMariaDb(string password)
        {
            // Index 3 is MariaDB in the label order that GuiTests asserts.
            Program.dbTypesRadioGroup.SelectedItem = 3;
            Program.mariaDBFrame.serverNameInput.Text = MariaDbServer;
            Program.mariaDBFrame.databaseNameInput.Text = MariaDbDatabase;
            Program.mariaDBFrame.userNameInput.Text = MariaDbUser;
            Program.mariaDBFrame.userPasswordInput.Text = password;
        }

        public static string NewFolder()
        {
            // The GUID in "N" format (32 hex digits) gives each test its own folder for temp.dat
            // and the log.
            var folder = Path.Combine(Path.GetTempPath(), "dbtool-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static IEnumerable<View> All(View view)
        {
            // Pre-order: the view first, then each subview's tree in turn.
            return new[] { view }.Concat(view.Subviews.SelectMany(All));
        }

        private static string Text(Dialog dialog)
        {
            // The title comes first, then the Text of every view in tree order, separated by
            // newlines. StartsWith checks on a box rely on this order.
            return dialog.Title.ToString() + "\n" + string.Join("\n", All(dialog).Select(v => v.Text.ToString()));
        }
    }
}
