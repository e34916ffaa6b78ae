using System;

namespace Ozeki
{
    /// <summary>
    /// Event data for a rotation; the single-argument constructor leaves Position null, and ToString
    /// then leaves it out.
    /// </summary>
    public class OnRotationArgs : EventArgs
    {
        public OzRotation Turn;
        public OzRotation Position;
        public OnRotationArgs(OzRotation turn, OzRotation position)
        {
            Turn = turn;
            Position = position;
        }
        public OnRotationArgs(OzRotation turn)
        {
            Turn = turn;
        }
        public override string ToString()
        {
            return (Position != null ? Position.ToString() : "") + " (" + Turn.ToString() +")";
        }
    }
}
