/*
 * Wraps an HTML progress bar whose Max, Progress and colors are stored directly on
 * OzGPC_Progress_Model, which renders them.
 */
using System;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_Progress_Model), "Progress")]
    public class OzGPC_Progress : OzGPC
    {
        protected OzGPC_Progress_Model Model => base.Model as OzGPC_Progress_Model;

        /// <summary>
        /// Defaults to a maximum of 100 with a red bar on grey.
        /// </summary>
        public OzGPC_Progress(int max = 100)
        {
            this.Max = max;
            ProgressColor = "red";
            ProgressBackgroundColor = "grey";
        }

        /// <summary>
        /// Fills the bar by setting Progress to Max and refreshing; setting Progress alone doesn't
        /// refresh.
        /// </summary>
        public void Success()
        {
            Progress = Max;
            Refresh();
        }

        public int Max
        {
            get
            {
                return Model.Max;
            }

            set
            {
                Model.Max = value;
            }
        }

        public int Progress
        {
            get
            {
                return Model.Progress;
            }
            set
            {
                Model.Progress = value;
            }
        }

        public string ProgressColor
        {
            get
            {
                return Model.ProgressColor;
            }
            set
            {
                Model.ProgressColor = value;
            }
        }

        public string ProgressBackgroundColor
        {
            get
            {
                return Model.ProgressBackgroundColor;
            }
            set
            {
                Model.ProgressBackgroundColor = value;
            }
        }
    }
}
