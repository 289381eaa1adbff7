/*
 * Builds a Terminal.Gui panel with server, database and pool-size fields and two checkboxes. The
 * constructor adds them all as children. There are no user or password fields, so
 * GetConnectionProperties leaves those properties as the new object has them. It copies the
 * control values and returns the object. If the pool size does not parse, it shows an error box
 * and returns null.
 */
using BravaTia.Shared.Db.ConnectionString;
using DbConfigurationTool.DbFrames;
using NStack;
using Terminal.Gui;

namespace DbConfigurationTool
{
    public class MSSQL_WinAuthFrame : BaseDbParamsFrame
    {

        Label serverLable = new Label(2, 1, "Server name: ");
        internal TextField serverNameInput = new TextField(22, 1, 47, "");


        Label databaseLable = new Label(2, 3, "Database name: ");
        internal TextField databaseNameInput = new TextField(22, 3, 47, "");


        Label maxPoolSizeLable = new Label(2, 5, "MaxPoolSize: ");
        /// <summary>
        /// The prefilled "100" means the field parses unless the user edits it.
        /// </summary>
        internal TextField maxPoolSizeInput = new TextField(22, 5, 47, "100");


        /// <summary>
        /// Unlike the SQL-login panel, these checkboxes are internal, so code in the same assembly
        /// can read or set them.
        /// </summary>
        internal CheckBox encryptCheckbox = new CheckBox(22, 7, "Encrypted Connection", false);
        internal CheckBox trustServerCertificateCheckbox = new CheckBox(22, 9, "Trust Server Certificate", false);

        public MSSQL_WinAuthFrame(Rect rect, ustring title)
            : base(rect, title)
        {
            Add(
                serverLable,
                serverNameInput,
                databaseLable,
                databaseNameInput,
                maxPoolSizeLable,
                maxPoolSizeInput,
                encryptCheckbox,
                trustServerCertificateCheckbox
                );
        }

        public override ConnectionProperties GetConnectionProperties()
        {
            ConnectionProperties connectionProperties = new ConnectionProperties();
            try
            {
                connectionProperties.Server = serverNameInput.Text.ToString();
                connectionProperties.Database = databaseNameInput.Text.ToString();
                // A blank or non-numeric value throws here, which skips the checkbox reads and
                // goes to the error box.
                connectionProperties.MaxPoolSize = int.Parse(maxPoolSizeInput.Text.ToString());
                connectionProperties.Encrypt = encryptCheckbox.Checked;
                connectionProperties.TrustServerCertificate = trustServerCertificateCheckbox.Checked;
            }
            catch (System.Exception)
            {
                Terminal.Gui.MessageBox.ErrorQuery(20, 8, "Error", "Please fill All the parameters correctly. \n\nPort, MaxPoolSize, ConnectionLifetime must be a positive whole numbers.", "Ok");
                return null;
            }

            return connectionProperties;
        }

        public override bool ProcessKey(KeyEvent keyEvent)
        {
            // Every key is reported as handled without calling the base class.
            return true;
        }
    }
}
