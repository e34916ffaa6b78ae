/*
 * Implements the DbCommand members the framework requires, mostly as placeholders. CommandText,
 * the timeout and the command type are stored. Execution, parameter creation and cloning return
 * null or 0, and Cancel and Prepare do nothing. The connection is held as an ozSQLFileConnection
 * in its own property, apart from the base DbConnection property.
 */
using System.Data.Common;
using CyneTra;


namespace ozDatabase
{
    public class ozSQLFileCommand : DbCommand
    {
        private ozSQLFileConnection myConnection;
        private string commandtext;
        
        public ozSQLFileCommand()
        {
        }

        /// <summary>
        /// The argument is not stored; CommandText stays null until it is set.
        /// </summary>
        public ozSQLFileCommand(string commandText)
        {
        }

        public ozSQLFileCommand(string commandText, ozSQLFileConnection connection)
        {
        }

        public override string CommandText
        {
            get { return this.commandtext; }
            set { this.commandtext = value; }
        }

        public override int CommandTimeout { get; set; }
        public override System.Data.CommandType CommandType { get; set; }

        public ozSQLFileConnection Connection
        {
            get
            {
                return myConnection;
            }
            set
            {
                myConnection = value;
            }
        }

        protected override DbConnection DbConnection { get; set; }


        protected override DbParameterCollection DbParameterCollection
        {
            // Returns null, so code that reads Parameters gets no collection.
            get { return null; }
        }

        protected override DbTransaction DbTransaction { get; set; }

        public override bool DesignTimeVisible { get; set; }
        public override System.Data.UpdateRowSource UpdatedRowSource { get; set; }

        public override void Cancel()
        {
        }

        public object Clone()
        {
            return null;
        }

        protected override DbParameter CreateDbParameter()
        {
            return null;
        }

        protected override DbDataReader ExecuteDbDataReader(System.Data.CommandBehavior behavior)
        {
            return null;
        }

        /// <summary>
        /// Always reports 0 affected rows.
        /// </summary>
        public override int ExecuteNonQuery()
        {
            return 0;
        }

        public object ExecuteOracleScalar()
        {
            return null;
        }

        public override object ExecuteScalar()
        {
            return null;
        }

        public override void Prepare()
        {
        }

        public void ResetCommandTimeout()
        {
        }
    }
}
