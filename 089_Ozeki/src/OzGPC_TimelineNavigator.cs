/*
 * Server-side control for a timeline slider with a row of tick marks and an optional row of tick
 * labels, drawn by its own script and stylesheet. Most properties write straight through to the
 * model, with numbers turned into strings that use a dot as the decimal separator. Setting Ticker
 * rebuilds the two-row tick table, and Divisions then fills the mark row, sizes the cells and
 * derives Max and Step from Width. When the client posts a value, OnClientActionReceived stores
 * it, turns it into a tick index in Position and raises OnClick.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_TimelineNavigator_Model), "TimelineNavigator.html")]
    public class OzGPC_TimelineNavigator : OzGPC
    {
        /// <summary>
        /// An event that runs on the server, when the user clicks on the position bar
        /// Arguments
        ///                 Position    The position of the user click
        /// </summary>
        public event EventHandler<TimelineNavigatorEventArgs> OnClick;
        public OzGPC_TimelineNavigator_Model Model
        {
            get
            { return base.Model as OzGPC_TimelineNavigator_Model; }
        }

        /// <summary>
        /// Returns only the navigator's own stylesheet and script; the base class's head elements
        /// are not added.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            var list = new List<OzHtmlHead>()
            {
                new OzHtmlHead_CSS("TimelineNavigator/TimelineNavigator.css"),
                new OzHtmlHead_Script("TimelineNavigator/TimelineNavigator.js")
            };

            return list;
        }
        /// <summary>
        /// Width is set through the property after the model field, so TicksWidth is derived as
        /// well, giving 430px for the 450px default.
        /// </summary>
        public OzGPC_TimelineNavigator()
        {
            Model.Width = 450;
            Model.ProgressHeight = 20;
            Width = 450;
            Model.ProgressColor = OzColor.White.ToString();

            BorderWidth = "2px";
            Model.EventType = "onchange";
        }

        /// <summary>
        /// Gets or sets the event type
        /// </summary>
        public string EventType
        {
            get { return Model.EventType; }
            // The value is lowered before the compare, so the match is case-insensitive; anything
            // other than oninput falls back to onchange, and the model only ever holds one of
            // these two.
            set
            {
                value = value.ToLower();
                if(value == "oninput")
                {
                    Model.EventType = value;
                }
                else
                {
                    Model.EventType = "onchange";
                }
            }
        }

        /// <summary>
        /// The current position of the navigator
        /// </summary>
        private int _position = 0;
        public int Position
        {
            get { return _position; }
            // Negative positions are ignored and the previous value is kept.
            set
            {
                if (value < 0)
                { return; }
                _position = value;
            }
        }

        /// <summary>
        /// Divisions of the line 
        /// </summary>
        private int _division = 0;
        /// <summary>
        /// The cells of the first table row, which Divisions fills with tick marks.
        /// </summary>
        public List<OzGPC_TableData> DivisorSign
        {
            get { return Model.TickTable.Records[0].Data; }
        }

        /// <summary>
        /// Sets the divisions of the line
        /// </summary>
        public int Divisions
        {
            get { return _division; }
            // Zero or negative counts are ignored. Each call writes one mark cell per division
            // into row 0 of the current TickTable, so the table must already have that many
            // columns; Ticker creates it before setting this.
            set
            {
                if (value <= 0)
                    return;

                _division = value;

                for (int i = 0; i < _division; i++)
                {
                    var divisionGpc = new OzGPC_Label(".");
                    divisionGpc.CSS.Box.Height = "5px";
                    divisionGpc.CSS.Border.Shadow = "inset 1px 0px 0px 0px #000000";
                    divisionGpc.CSS.Color.Color = OzColor.Transparent;
                    divisionGpc.CSSUpdate();

                    Model.TickTable.ModifyCellDataElement(divisionGpc, 0, i);
                }
                SetTableCellStyle(0);

                // Max follows Width, so slider values are in pixel units. Step is one gap between
                // ticks in integer division: 450 wide with 10 divisions gives 450 / 9 = 50, with 8
                // divisions 450 / 7 = 64, and a single division divides by 1 to give 450.
                Max = Width;

                double result;
                if (CyneTraStrings.TryToDoubleInvariant((Width / Math.Max(_division - 1, 1)).ToString(), out result))
                {
                    Step = result.ToString();
                }
            }
        }

        /// <summary>
        /// Gets or sets the width of the tick 
        /// </summary>
        public string TicksWidth
        {
            get { return Model.TickTable.CSS.Box.Width; }
            set
            {
                Model.TickTable.CSS.Box.Width = value;
                Model.TickTable.RefreshStyle();
            }
        }

        /// <summary>
        /// Stores the maximum value in divisor pieces
        /// </summary>
        private string _step = null;
        /// <summary>
        /// Setter/Getter of _step
        /// </summary>
        public string Step
        {
            get { return _step; }
            // Copies the value into the model with commas replaced by dots, so a culture that
            // writes decimals with a comma still yields a dot.
            set
            {
                _step = value;
                Model.Step = value.ToString().Replace(",", ".");
            }
        }

        /// <summary>
        /// Sets/Gets the height of the whole line
        /// </summary>
        public string Height
        {
            get { return Model.Height; }
            set { Model.Height = value; }
        }


        /// <summary>
        /// Stores the height of the current progress bar line
        /// </summary>
        public int ProgressHeight
        {
            get { return Model.ProgressHeight; }
            set
            {
                if (value < 0)
                    return;

                Model.ProgressHeight = value;
            }
        }

        /// <summary>
        /// Sets/Gets the width of the whole line
        /// </summary>
        public int Width
        {
            get { return Model.Width; }
            // Negative widths are ignored; the tick area is kept 20px narrower than the line, e.g.
            // 450 gives 430px.
            set
            {
                if (value < 0)
                    return;
                Model.Width = value;
                Model.TicksWidth = (value - 20).ToString() + "px";
            }
        }

        /// <summary>
        /// Sets/Gets the progress line color
        /// </summary>
        public OzColor ProgressColor
        {
            get { return OzColor.FromName(Model.ProgressColor); }
            // Stores the colour in HTML notation; the getter reads it back by name through
            // OzColor.FromName.
            set
            {
                Model.ProgressColor = OzColorTranslator.ToHtml(value);
            }
        }

        /// <summary>
        /// Sets/Gets the devisor signs
        /// </summary>
        public List<OzGPC_TableData> Ticker
        {
            get { return Model.TickTable.Records[1].Data; }
            // Rebuilds TickTable with 2 rows and one column per label, row 0 for marks and row 1
            // for labels, using fixed table layout so the cell widths set later hold. Divisions
            // must run after the new table exists, because it fills row 0 and sets _division,
            // which the label loop then uses.
            set
            {
                var length = value.Count;

                Model.TickTable = new OzGPC_Table(2, length);
                Model.TickTable.CSS.Table.BorderCollapse = TableBorderCollapse.Collapse;
                Model.TickTable.CSS.Table.TableLayout = TableLayout.Fixed;
                Model.TickTable.CSS.Box.Width = (Width.ToString() + "px").Replace(",", ".");
                Model.TickTable.CSSUpdate();

                Divisions = length;

                SetTableCellStyle(1);

                for (int i = 0; i < _division; i++)
                {
                    Model.TickTable.ModifyCellDataElement(value[i].Element, 1, i);
                }
            }
        }

        public string Path { get; set; }

        /// <summary>
        /// Sets/Gets the minimum value of the line
        /// </summary>
        public double Min
        {
            get { return Model.Min; }
            set { Model.Min = value; }
        }

        /// <summary>
        /// Sets/Gets the max value of the line
        /// </summary>
        public double Max
        {
            get { return Model.Max; }
            set { Model.Max = value; }
        }

        /// <summary>
        /// Stores the current value of the tick
        /// </summary>
        private double _value = 0;

        /// <summary>
        /// Gets / Sets the current value of the tick
        /// </summary>
        public double Value
        {
            get { return _value; }
            // Keeps the number here and sends the model a string with a dot as the decimal
            // separator.
            set
            {
                _value = value;
                Model.Value = value.ToString().Replace(",", ".");
            }
        }

        /// <summary>
        /// Gets /Sets the border-width of the progress bar
        /// </summary>
        public string BorderWidth
        {
            get
            {
                return Model.BorderWidth;
            }
            set
            {
                Model.BorderWidth = value;
            }
        }

        /// <summary>
        /// Sizes every cell of one row from the gap between ticks, Width / (_division - 1). The two
        /// end cells get half a gap plus 10px and align left and right; inner cells get a full gap
        /// minus 20 / (_division - 2) in integer division. For 450px and 10 divisions a gap is
        /// about 50px, so the end cells are about 35px and the inner cells about 48px (20 / 8 = 2).
        /// With two divisions both cells are end cells, so the inner formula is never evaluated.
        /// </summary>
        private void SetTableCellStyle(int rowIndex)
        {
            double tickPosition = 1.00f / (_division - 1);
            for (int i = 0; i < _division; i++)
            {
                if (i == 0 || i == _division - 1)
                {
                    Model.TickTable.Records[rowIndex].Data[i].CSS.Box.Width = ((Width * tickPosition / 2 + 10).ToString() + "px").Replace(',', '.');
                    if (i == 0)
                    {
                        Model.TickTable.Records[rowIndex].Data[i].CSS.Text.TextAlign = TextAlign.Left;
                    }
                    else
                    {
                        Model.TickTable.Records[rowIndex].Data[i].CSS.Text.TextAlign = TextAlign.Right;
                    }



                }
                else
                {
                    Model.TickTable.Records[rowIndex].Data[i].CSS.Box.Width = ((Width * tickPosition - 20 / (_division - 2)).ToString() + "px").Replace(',', '.');
                    Model.TickTable.Records[rowIndex].Data[i].CSS.Text.TextAlign = TextAlign.Justify;
                }

                Model.TickTable.Records[rowIndex].Data[i].CSS.Box.Padding = "0";
                Model.TickTable.Records[rowIndex].Data[i].CSSUpdate();
            }
        }

        /// <summary>
        /// Parses the posted value with the invariant culture and ignores the request if it is not
        /// a number. Position is the value divided by the width of one segment, rounded: 450px with
        /// 10 divisions makes a segment 45, so a value of 100 gives 2.22 and Position 2. OnClick is
        /// raised only after Value and Position are updated.
        /// </summary>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            Double valueDouble;
            if (CyneTraStrings.TryToDoubleInvariant(request.RequestParamList["value"], out valueDouble))
            {
                Value = valueDouble;
                Position = Convert.ToInt32(Math.Round(valueDouble / (Convert.ToDouble(Width) / Divisions)));
                OzEventArgsExtension.Raise(OnClick, this, new TimelineNavigatorEventArgs(request, valueDouble));
            }
        }

        /// <summary>
        /// The second IsDisposed check inside the lock skips the work if another thread disposed
        /// first; the tick table is disposed and nulled before the base disposal.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (IsDisposed) return;

                if (Model.TickTable != null)
                {
                    Model.TickTable.Dispose();
                    Model.TickTable = null;
                }

                base.Dispose();
            }

            base.Dispose();
        }
    }
}
