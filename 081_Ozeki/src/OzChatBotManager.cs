using System;
using System.Linq.Expressions;

namespace Ozeki
{
    /// <summary>
    /// The chat bots and AI agents are connections of the connection manager (so that messages
    /// can be routed to them); this manager gives their admin views: the grid and form of the
    /// connections of one kind.
    /// </summary>
    public class OzChatBotManager
    {
        private static readonly object _sync = new object();
        private static OzChatBotManager _instance;

        public static OzChatBotManager Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;
                lock (_sync)
                {
                    _instance ??= new OzChatBotManager();
                }
                return _instance;
            }
        }

        public OzGPC Admin(OzEntityDescription entityDescription)
        {
            return Admin(entityDescription, OzAdminType.GridWithForm);
        }

        /// <summary>
        /// The connections of the described type (and its subtypes); new ones are created among
        /// the types registered for it.
        /// </summary>
        public OzGPC Admin(OzEntityDescription entityDescription, OzAdminType type)
        {
            Type t = entityDescription.T;
            ParameterExpression x = Expression.Parameter(typeof(OzC), "x");
            var filter = Expression.Lambda<Func<OzC, bool>>(Expression.TypeIs(x, t), x);
            return OzConnectionManager.Instance.Admin(entityDescription, type, filter);
        }
    }
}
