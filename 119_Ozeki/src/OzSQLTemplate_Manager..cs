/*
 * Keeps a database's SQL templates and, when built for a database, makes them persistent under
 * that database's ID. AddTemplate ignores null templates and any template whose Query text is
 * already stored.
 */
using System.Linq;

namespace Ozeki
{
    public class OzSQLTemplate_Manager : OzItemManager<OzSQLTemplate>
    {
        private object _sync;

        #region Constructors

        public OzSQLTemplate_Manager()
            : base()
        {
            _sync = new object();
        }

        public OzSQLTemplate_Manager(OzC_Database database)
            : this()
        {
            MakePersistent("Databases", "Templates", database.ID, "sqlTemplate_");
        }

        #endregion //Constructors

        #region Methods

        public void AddTemplate(string query)
        {
            AddTemplate(new OzSQLTemplate(query));
        }

        public void AddTemplate(OzSQLTemplate template)
        {
            if (template == null)
            {
                return;
            }

            // The duplicate check and the Add run under one lock, so two concurrent calls with the
            // same query cannot both add it.
            lock (_sync)
            {
                // Query text is compared exactly, so "select 1" and "SELECT 1" are kept as two
                // templates.
                if (Select().Contains(x => x.Query == template.Query))
                {
                    return;
                }

                Add(template);
            }
        }

        #endregion //Methods
    }
} // Ozeki
