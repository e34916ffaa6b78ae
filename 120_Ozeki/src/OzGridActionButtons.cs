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

        /// <summary>
        /// The list the buttons stand in, made when first asked for.
        /// </summary>
        public OzGPC_List ActionList
        {
            get
            {
                if (_model == null) return null;
                if (_model.Actions == null)
                {
                    _model.Actions = new OzGPC_List();
                }
                return _model.Actions;
            }
        }

        /// <summary>
        /// Removes and disposes every button, the grid's own ones too.
        /// </summary>
        public void RemoveAll()
        {
            _model?.Actions?.Clear(true);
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
