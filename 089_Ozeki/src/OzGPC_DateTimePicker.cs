/*
 * Date, time or date-time input built from a text box and a calendar addon span placed side by
 * side in a list the model renders. The chosen DateTimeType sets the string written into the text
 * box, the pattern and bounds passed to the client InitDateTimePicket call through OnLoad, and the
 * format of explicit bounds. Client OnChange actions send the typed date back, where it is parsed,
 * stored as Value and announced through CallOnInputValueChange.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    [OzA_NiceTypeName("DateTime")]
    [OzA_SelectableInput(typeof(DateTime))]
    [OzA_Model(typeof(OzGPC_DateTimePicker_Model), "DateTimePicker")]
    public class OzGPC_DateTimePicker : OzGPC_Input<DateTime>
    {

        /// <summary>
        /// The as cast yields null unless the base model is the OzGPC_DateTimePicker_Model named in
        /// the OzA_Model attribute, and the constructor writes Model.Main through it.
        /// </summary>
        public OzGPC_DateTimePicker_Model Model => base.Model as OzGPC_DateTimePicker_Model;

        public override DateTime Value 
        { 
            get => base.Value;
            set 
            {   
                base.Value = value;
                // Every assignment also rewrites the text box, so the stored DateTime and the
                // displayed string stay in step.
                DateBox.Value = ToHtmlString(value);
            } 
        }
        /// <summary>
        /// Before DateBox exists, as during construction, the name goes to the control itself.
        /// After that, both reads and writes use the text box's name.
        /// </summary>
        public override string Name 
        { 
            get => DateBox.Name; 
            set
            {
                if (DateBox != null) { DateBox.Name = value; }
                else
                {
                    base.Name = value;
                }
            } 
        }
        /// <summary>
        /// Type holds the client pattern, for example YYYY-MM-DD HH:mm in DateTime mode. MinValue
        /// and MaxValue hold bounds already formatted as strings.
        /// </summary>
        public string Type { get; set; }
        public string MinValue { get; set; }
        public string MaxValue { get; set; }
        public DateTimeType DateTimeType { get; set; }
        public OzGPC_TextBox DateBox { get; private set; }

        /// <summary>
        /// Produces the text box string: 14:30 in Time mode gives 14:30, DateTime mode joins date
        /// and time with a T, and an unknown type gives an empty string.
        /// </summary>
        public override string ToHtmlString(DateTime value)
        {
            string dtStr = string.Empty;
            switch (DateTimeType) 
            {
                case Ozeki.DateTimeType.Date:
                    dtStr = value.ToString("yyyy-MM-dd");
                    break;
                case Ozeki.DateTimeType.Time:
                    dtStr = value.ToString("HH:mm");
                    break;
                case Ozeki.DateTimeType.DateTime:
                    dtStr = value.ToString("yyyy-MM-ddTHH:mm");
                    break;
                default:
                    break;
            }
           
            return dtStr;
        }

        /// <summary>
        /// The request and sender are not used, and parsing goes through DateTime.TryParse with the
        /// current culture. On failure it returns false, with to holding a boxed default(DateTime).
        /// </summary>
        public override bool TryParse(OzHttpRequestParams request, object sender, string value, out object to)
        {
            bool succes = DateTime.TryParse(value, out DateTime dt);
            to = dt;
            return succes;
        }
        /// <summary>
        /// Adds the moment and bootstrap datetimepicker scripts and stylesheet to whatever the base
        /// control needs.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> head = base.HeadElements();
            head.Add(new OzHtmlHead_Script("moment-with-locales.js"));
            head.Add(new OzHtmlHead_Script("bootstrap-datetimepicker.js"));
            head.Add(new OzHtmlHead_CSS("bootstrap-datetimepicker.css"));
            return head;
        }

        public OzGPC_DateTimePicker() : this(DateTimeType.DateTime)
        {
            
        }
        /// <summary>
        /// Runs after the chained constructor has built the controls and set the default pattern.
        /// It then overwrites the bounds with the given values and rebuilds OnLoad so the script
        /// receives them.
        /// </summary>
        public OzGPC_DateTimePicker(DateTime min, DateTime max, DateTimeType type) : this(type)
        {
            string format = string.Empty;
            switch (DateTimeType)
            {
                case Ozeki.DateTimeType.Date:
                    format = "yyyy-MM-dd";
                    break;
                case Ozeki.DateTimeType.Time:
                    format = "HH:mm";
                    break;
                case Ozeki.DateTimeType.DateTime:
                    // Uses a space here, unlike the T in ToHtmlString, matching the YYYY-MM-DD
                    // HH:mm pattern sent to the script.
                    format = "yyyy-MM-dd HH:mm";
                    break;
                default:
                    break;
            }
            MinValue = min.ToString(format);
            MaxValue=max.ToString(format);
            OnLoad = "InitDateTimePicket('" + ID + "', '"
                                                       + Type + "', '"
                                                       + MinValue + "', '"
                                                       + MaxValue + "', '"
                                                       + DateBox.ID + "');";

        }
        public OzGPC_DateTimePicker(DateTimeType type = DateTimeType.DateTime)
        {
            DateTimeType = type;

            OzGPC_List content = new OzGPC_List();
            content.CSS.Box.FlexDirection = BoxFlexDirection.Row;
            content.CSSUpdate();
            
            DateBox = new OzGPC_TextBox();
            DateBox.Class = "form-control";
            DateBox.CSS.Box.Width = "100%";
            DateBox.CSSUpdate();

            OzGPC_Span span = new OzGPC_Span();
            span.Class = "glyphicon glyphicon-calendar";
            OzGPC_Span button = new OzGPC_Span();
            button.Class = "input-group-addon";
            button.CSS.Box.Width = "15px";
            button.CSS.Box.Height = "20px";
            button.CSS.Box.MarginTop= "0px";
            button.CSSUpdate();
            button.Content = span;

            content.Add(DateBox);
            content.Add(button);

            // The model holds this list, so the picker's model renders and indexes it and Dispose
            // releases it.
            Model.Main = content;

            CSS.Box.Display = BoxDisplay.Block;
            CSSUpdate();

            Class = "input-group date";
            switch (type)
            {
                case Ozeki.DateTimeType.Date:
                    Type = "YYYY-MM-DD";
                    MinValue = "1901-01-01";
                    MaxValue = "9999-12-31";
                    break;
                case Ozeki.DateTimeType.Time:
                    Type = "HH:mm";
                    MinValue = "00:00";
                    MaxValue = "24:00";
                    break;
                case Ozeki.DateTimeType.DateTime:
                    Type = "YYYY-MM-DD HH:mm";
                    MinValue = "1901-01-01 00:00";
                    MaxValue = "9999-12-31 23:59";
                    break;
                default:
                    break;
            }
            // The script call gets the control id, pattern, bounds and text box id, each placed
            // inside single-quoted JavaScript strings.
            OnLoad =
"InitDateTimePicket('" + ID + "', '"
                       + Type + "', '"
                       + MinValue + "', '"
                       + MaxValue + "', '"
                       + DateBox.ID + "');";

        }

        /// <summary>
        /// Acts only on an OnChange action that includes a Date parameter. An unparsable date
        /// leaves Value unchanged and raises no change notification.
        /// </summary>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            if (request.RequestParamList.ContainsKey("ca") && request.RequestParamList["ca"] == "OnChange")
            {
                if (request.RequestParamList.ContainsKey("Date"))
                {
                    object to = null;
                    string date = request.RequestParamList["Date"];
                    if (TryParse(request, this, date, out to))
                    {
                        // Setting Value refreshes the text box before listeners are told of the
                        // new value.
                        Value=(DateTime)to;
                        OzAjaxUpdateArgs args = new OzAjaxUpdateArgs(request);
                        CallOnInputValueChange(args);
                    }
                }
            }
        }

        public override void SetValue(object value)
        {
            if(value is DateTime dt)
            {
                Value = dt;
            }
        }

        public override void Dispose()
        {
            if (IsDisposed) { return; }
            lock (SYNC)
            {
                // IsDisposed is checked again under SYNC so only one caller disposes the list
                // holding DateBox and the addon before the base teardown.
                if (IsDisposed) { return; }
                if (Model.Main != null)
                {
                    Model.Main.Dispose();
                    Model.Main = null;
                }
                base.Dispose();
            }
        }
    }
}
