/*
 * Builds a Terminal.Gui panel like the MariaDB one, plus a ConnectionLifetime field. It lays out
 * labels and text fields in rows two apart and puts a "Use SSL" checkbox beside the last field.
 * GetConnectionProperties parses port, pool size and lifetime with int.Parse and copies the text
 * fields and checkbox. Any parse failure shows one error box and returns null, so the caller never
 * gets a partly filled object.
 */
using BravaTia.Shared.Db.ConnectionString;
using BravaTia.Shared.Db.Enums;
using DbConfigurationTool.DbFrames;
using NStack;
using Terminal.Gui;

namespace DbConfigurationTool
{
    public class MySqlFrame : BaseDbParamsFrame
    {

        Label serverLable = new Label(2, 1, "Server name: ");
        internal TextField serverNameInput = new TextField(22, 1, 47, "");


        Label databaseLable = new Label(2, 3, "Database name: ");
        internal TextField databaseNameInput = new TextField(22, 3, 47, "");


        Label userLable = new Label(2, 5, "User Id: ");
        internal TextField userNameInput = new TextField(22, 5, 47, "");


        Label passwordLable = new Label(2, 7, "Password: ");
        internal TextField userPasswordInput = new TextField(22, 7, 47, "")
        {
            Secret = true
        };

        Label portLable = new Label(2, 9, "Port number: ");
        internal TextField portNumberInput = new TextField(22, 9, 47, "3306");


        Label maxPoolSizeLable = new Label(2, 11, "MaxPoolSize: ");
        /// <summary>
        /// This pool-size field is full width, unlike MariaDB's, because the checkbox moved to the
        /// lifetime row.
        /// </summary>
        internal TextField maxPoolSizeInput = new TextField(22, 11, 47, "100");


        Label lifeTimeLable = new Label(2, 13, "ConnectionLifetime: ");
        /// <summary>
        /// The lifetime field is 12 wide and defaults to "0", so it parses untouched and leaves
        /// room for the checkbox at column 40.
        /// </summary>
        internal TextField lifeTimeInput = new TextField(22, 13, 12, "0");


        internal CheckBox useSSlCheckbox = new CheckBox(40, 13, "Use SSL", false);

        public MySqlFrame(Rect rect, ustring title)
            : base(rect, title)
        {
            Add(
                serverLable, serverNameInput,
                databaseLable, databaseNameInput,
                userLable, userNameInput,
                passwordLable, userPasswordInput,
                portLable, portNumberInput,
                maxPoolSizeLable, maxPoolSizeInput,
                lifeTimeLable, lifeTimeInput,
                useSSlCheckbox
                );
        }

        public override ConnectionProperties GetConnectionProperties()
        {
            ConnectionProperties connectionProperties = new ConnectionProperties();
            try
            {
                connectionProperties.Server = serverNameInput.Text.ToString();
                connectionProperties.Database = databaseNameInput.Text.ToString();
                connectionProperties.UserId = userNameInput.Text.ToString();
                connectionProperties.Password = userPasswordInput.Text.ToString();
                // The parses run in this order: port, pool size, then lifetime. The first one that
                // fails stops the rest.
                connectionProperties.Port = int.Parse(portNumberInput.Text.ToString());
                connectionProperties.MaxPoolSize = int.Parse(maxPoolSizeInput.Text.ToString());
                connectionProperties.Encrypt = useSSlCheckbox.Checked;
                // Lifetime is read after Encrypt, but a failure here still discards the whole
                // object through the catch.
                connectionProperties.ConnectionLifetime = int.Parse(lifeTimeInput.Text.ToString());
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
