namespace Ozeki.Media
{
    /// <summary>
    /// This class is used to define the column and row of the windows used for splitscreens in the VideoMatrixControl.
    /// <see cref="VideoMatrixControl"/>
    /// </summary>
    public class ViewMatrix
    {
        /// <summary>
        /// Gets the Column of the ViewMatrix.
        /// </summary>
        public int Column
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the Row of the ViewMatrix.
        /// </summary>
        public int Row
        {
            get;
            private set;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="column">Number of columns</param>
        /// <param name="row">Number of rows</param>
        public ViewMatrix(int column = 1, int row = 1)
        {
            // Values are stored unchecked; zero or negative counts are not rejected. The defaults
            // give a single 1x1 view.
            Column = column;
            Row = row;
        }
    }
}
