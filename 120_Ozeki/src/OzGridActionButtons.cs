using System;

namespace Ozeki
{
    /// <summary>
    /// The buttons in the grid header (add, remove, custom actions), kept in the model's Actions list.
    /// </summary>
    public class OzGridActionButtons : IDisposable
    {
        private OzGPC_Grid_Model _model;

        public OzGridActionButtons(OzGPC_Grid_Model model)
        {
            _model = model;
        }

        /// <summary>
        /// The list that holds the buttons (created on first use).
        /// </summary>
        public OzGPC_List ActionList
        {
            get
            {
                if (_model == null) return null;
                return _model.Actions ??= new OzGPC_List();
            }
        }

        public void RemoveAll()
        {
            _model?.Actions?.Clear(true);
        }

        public OzGPC Add(OzGPC button)
        {
            if (_model == null || button == null) return button;
            if (_model.Actions == null)
            {
                _model.Actions = new OzGPC_List();
            }
            _model.Actions.Add(button);
            return button;
        }

        public void Dispose()
        {
            if (_model?.Actions != null)
            {
                _model.Actions.Dispose();
                _model.Actions = null;
            }
            _model = null;
        }
    }
}
