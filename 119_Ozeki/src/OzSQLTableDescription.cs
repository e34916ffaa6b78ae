/*
 * Turns one row of a table description, whose six columns are laid out as in the sample above,
 * into a value object. Rows with fewer than six values give the shared Empty instance, and values
 * past the sixth are ignored. Equals compares all six text fields.
 */
using System;

namespace Ozeki
{
    //This describes the table structure of the database.
    //Based on real database result:

    //Field    Type          Null  Key  Default  Extra
    //ID       int(11)       NO    PRI  NULL     auto_increment
    //Sender   varchar(50)   YES        NULL
    //Receiver varchar(50)   YES        NULL
    //Msg      varchar(1000) YES        NULL
    //Status   varchar(20)   YES        NULL
    //Senttime timestamp     YES        NULL
    //Operator varchar(50)   YES        NULL

    public class OzSQLTableDescription : IOzSQLTableDescription
    {
        /// <summary>
        /// Every property of this shared instance stays null, so any row shorter than six values
        /// yields the same object.
        /// </summary>
        public static readonly OzSQLTableDescription Empty = new OzSQLTableDescription();

        public string Field { get; private set; }
        public string Type { get; private set; }
        public string Null { get; private set; }
        public string Key { get; private set; }
        public string Default { get; private set; }
        public string Extra { get; private set; }

        public static OzSQLTableDescription Parse(string[] array)
        {
            var len = array.Length;

            // For example, ["ID","int(11)","NO","PRI","NULL","auto_increment"] gives Field "ID",
            // Type "int(11)" and Key "PRI", while ["ID","int(11)"] gives Empty.
            if (len < 6)
            {
                return Empty;
            }

            var rv = new OzSQLTableDescription();

            // Indexes from 6 upward match no case, so the extra values are skipped.
            for (int i = 0; i < len; i++)
            {
                switch (i)
                {
                    case 0:
                        rv.Field = array[i];
                        break;
                    case 1:
                        rv.Type = array[i];
                        break;
                    case 2:
                        rv.Null = array[i];
                        break;
                    case 3:
                        rv.Key = array[i];
                        break;
                    case 4:
                        rv.Default = array[i];
                        break;
                    case 5:
                        rv.Extra = array[i];
                        break;
                }
            }

            return rv;
        }

        public override bool Equals(object obj)
        {
            var other = obj as OzSQLTableDescription;

            if (other == null)
            {
                return false;
            }

            return
                Field == other.Field &&
                Type == other.Type &&
                Null == other.Null &&
                Key == other.Key &&
                Default == other.Default &&
                Extra == other.Extra;
        }
    } // OzSQLTableDescription
}
