namespace Ozeki
{
    /// <summary>
    /// A page of two boxes side by side, Left and Right.
    /// </summary>
    public class Page_DoubleBox : OzGPC_List
    {
        private OzGPC_BlueBox _left;
        private OzGPC_BlueBox _right;

        public Page_DoubleBox()
        {
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "10px";
            AddClass("DoubleBox");
            _left = new OzGPC_BlueBox();
            _right = new OzGPC_BlueBox();
            Add(_left);
            Add(_right);
        }

        /// <summary>
        /// The left box; a new one replaces and disposes the old.
        /// </summary>
        public OzGPC_BlueBox Left
        {
            get { return _left; }
            set { _left = replace(_left, value); }
        }

        public OzGPC_BlueBox Right
        {
            get { return _right; }
            set { _right = replace(_right, value); }
        }

        private OzGPC_BlueBox replace(OzGPC_BlueBox oldBox, OzGPC_BlueBox newBox)
        {
            if (oldBox == newBox)
                return newBox;
            if (oldBox != null && newBox != null)
                Replace(oldBox, newBox);
            else if (newBox != null)
                Add(newBox);
            else if (oldBox != null)
                Remove(oldBox, false);
            oldBox?.Dispose();
            return newBox;
        }
    }
}
