/*
 * Carries SQL command text together with an ArrayList of parameters, both settable after
 * construction.
 */
using System.Collections;
using System.Data.SqlClient;

namespace Grove.ORM
{
    internal class SQLCommand
    {
        private string _cmdText;
        private ArrayList _parameters;

        public SQLCommand()
        {
            _cmdText = "";
            _parameters = new ArrayList();
        }

        /// <summary>
        /// Keeps the list reference passed in, so later changes to that list show through
        /// Parameters.
        /// </summary>
        public SQLCommand(string cmd, ArrayList parameters)
        {
            _cmdText = cmd;
            _parameters = parameters;
        }

        /// <summary>
        /// Leaves Parameters null, unlike the parameterless constructor, which creates an empty
        /// list.
        /// </summary>
        public SQLCommand(string cmd)
            : this(cmd, null)
        { }

        public string CommandText
        {
            get { return _cmdText; }
            set { _cmdText = value; }
        }

        public ArrayList Parameters
        {
            get { return _parameters; }
            set { _parameters = value; }
        }
    }
}
