/*
 * Base for the per-database parameter panels: a titled frame that Program swaps into its parameter
 * area when a database type is picked. Program reads the entered values through
 * GetConnectionProperties, so each subclass decides how its fields become connection properties.
 */
using NStack;
using BravaTia.Shared.Db.ConnectionString;
using Terminal.Gui;

namespace DbConfigurationTool.DbFrames
{
    public abstract class BaseDbParamsFrame : FrameView
    {
        /// <summary>
        /// Base class for filling connection string parameters for each DB type
        /// </summary>
        /// <param name="rect">Rectangle</param>
        /// <param name="title">Title for a DbConnFrame-s</param>
        public BaseDbParamsFrame(Rect rect, ustring title) : base(rect, title) { }
        /// <summary>
        /// Get connection string parameters
        /// </summary>
        /// <returns>ConnectionProperties</returns>
        public abstract ConnectionProperties GetConnectionProperties();
        /// <summary>
        /// Abstract method for checking enter key in console
        /// </summary>
        /// <param name="keyEvent"></param>
        public abstract bool ProcessKey(KeyEvent keyEvent);
    }
}
