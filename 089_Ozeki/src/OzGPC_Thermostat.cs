/*
 * Draws a thermostat dial whose temperature is held between Min and Max and mapped to a needle
 * angle. Temperature and angle are kept as doubles and copied into the model as invariant-culture
 * strings for the page. Each temperature change pushes a setNeedle script to all browsers, and the
 * Ajax helpers also send it in the current response. Values the client posts back as "deg" or
 * "temp" update this state and raise OnTemperatureChanged.
 */
using System;
using Ozeki;
using System.Collections.Generic;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_Thermostat_Model), "Thermostat.html")]
    public class OzGPC_Thermostat : OzGPC
	{
		private bool	_userChange;
		private double	_scale, _temperature, _degree;

		public OzGPC_Thermostat_Model Model { get { return base.Model as OzGPC_Thermostat_Model; } }

		public OzGPC_Thermostat(int min, int max, double initValue)
		{
			// Must exist before Temperature is set, because that setter sets Degree, which writes
			// this label's text.
			Model.DegreeLabel			= new OzGPC_Label();
			// Min and Max come before Temperature so the initial value is clamped to the right
			// range.
			Min							= min;
			Max							= max;
			Temperature					= initValue;

			Model.BackgroundImage		= "Thermostat/Images/conical.png";
            Model.DegreeLabel.Visibility = OzVisibility.Hidden;
            Model.DegreeLabel.ID		= ID + "Degree";
			UserCanChange				= true;

			Model.Scale					= "1.0";
            this.Class                  = "half-circle";
		}



		public bool UserCanChange
		{
			get { return _userChange; }

			set
			{
				if (value)
				{
					Model.UserCanChange = "true";
					_userChange = true;
				}
				else
				{
					Model.UserCanChange = "false";
					_userChange = false;
				}
			}

		}

		public double Scale
		{
			get { return _scale; }

			set
			{
				// An unchanged value is skipped, so the model string is rebuilt only on a real
				// change.
				if (_scale == value) return;

				_scale = value;
				Model.Scale = _scale.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(",", ".");
			}

		}



        public double Temperature
        {
            get { return _temperature; }

            set
            {
                // An out-of-range value is pulled to the nearest bound, so 35 with Max 30 becomes
                // 30.
                if (value < Min) value = Min;

                if (value > Max) value = Max;

                _temperature = value;

                Model.Temperature = value.ToString("n1", System.Globalization.CultureInfo.InvariantCulture).Replace(",", ".");

                // The 280-degree arc is centred on zero. With Min 10 and Max 30, the middle is 20
                // and one degree is 20/280 of a unit, so 30 maps to 140 and 10 maps to 360 - 140 =
                // 220. Values below the middle wrap round from 360.
                double middle = (Min + Max) / 2d;

                if (_temperature >= middle)
                    Degree = (_temperature - middle) / ((Max - Min) / 280d);
                else
                    Degree = (360 - (middle - _temperature) / ((Max - Min) / 280d));

                ExecuteInAllBrowsers(ThermoJS());
            }
        }
	


		public int Min
		{
			get { return Model.Min; }
			set { Model.Min = value; }
		}

		public int Max
		{
			get { return Model.Max; }
			set { Model.Max = value; }
		}

		public OzGPC BottomItem
		{
			get { return Model.BottomItem; }
			set { Model.BottomItem = value; }
		}

	

		public double Degree
		{
			get { return _degree; }

			set
			{
				if (_degree == value) return;

				_degree							= value;
				Model.Degree					= Convert.ToString(_degree, System.Globalization.CultureInfo.InvariantCulture).Replace(",", ".");
				Model.DegreeLabel.Text			= Convert.ToString(_degree, System.Globalization.CultureInfo.InvariantCulture).Replace(",", ".");
			}
		}

        public void Decrease(OzAjaxUpdateArgs e, double quantity = 1)
        {
            Temperature -= quantity;
            e.Response.ExecuteInCurrentResponse(ThermoJS());
        }

		public void Increase(OzAjaxUpdateArgs e, double quantity = 1)
        {
            Temperature += quantity;
			e.Response.ExecuteInCurrentResponse(ThermoJS());
		}

        public void SetTemperature(OzAjaxUpdateArgs e, double celsius)
        {
            this.Temperature = celsius;
            e.Response.ExecuteInCurrentResponse(ThermoJS());
        }

        public void SetTemperature(double celsius)
        {
            this.Temperature = celsius;
        }



		public override void OnClientActionReceived(OzHttpRequestParams request)
		{
			double angle;
					
			// The angle is applied first; a posted "temp" then recomputes Degree from the
			// temperature, so it wins when both are sent.
			if (request.RequestParamList.ContainsKey("deg") && CyneTraStrings.TryToDoubleInvariant(request.RequestParamList["deg"], out angle))
				Degree = angle;

			double temperature;

			if (request.RequestParamList.ContainsKey("temp") && CyneTraStrings.TryToDoubleInvariant(request.RequestParamList["temp"], out temperature))
				Temperature = temperature;
			

			// Raised whenever either key was sent, even if its text did not parse, and reports the
			// current clamped Temperature.
			if (request.RequestParamList.ContainsKey("temp") || request.RequestParamList.ContainsKey("deg"))
				CallOnTemperatureChanged(Temperature);
		}

		public event EventHandler<ThermostatEventArgs> OnTemperatureChanged;

		private void CallOnTemperatureChanged(double value)
		{
			OzEventArgsExtension.Raise<ThermostatEventArgs>(OnTemperatureChanged, this, new ThermostatEventArgs(value), null);
		}

		protected override List<OzHtmlHead> HeadElements()  
		{
            List<OzHtmlHead>			head = new List<OzHtmlHead>();

			head.Add(new OzHtmlHead_Script("Thermostat/Thermostat.js"));
            head.Add(new OzHtmlHead_CSS("Thermostat/Thermostat.css"));

			return head;
		}

        private string ThermoJS()
        {
            // The temperature is left unquoted, so it reaches the script as a number.
            return "setNeedle('" + ID + "', '" + Degree.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(",", ".") + "', " + Model.Temperature.ToString().Replace(",", ".") + ");";
        }

		public override void IndexB(OzHttpRequestParams r)
		{
            // Sets the load script that draws the dial with the current angle and range.
            OnLoad = "InitThermostat('" + ID + "', '" + Degree.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(",", ".") + "', " + Min.ToString() + ", " + Max.ToString() + ");";
		}

		public override void Dispose()
		{
			if (IsDisposed) return;
			lock (SYNC) {
				if (IsDisposed) return;

				// The child controls live on the model and are disposed and cleared under the
				// lock.
				if (Model.DegreeLabel != null)
				{
					Model.DegreeLabel.Dispose();
					Model.DegreeLabel = null;
				}
				if (Model.BottomItem != null)
				{
					Model.BottomItem.Dispose();
					Model.BottomItem = null;
				}

				base.Dispose();
			}
		}
	}



    public class OzGPC_Thermostat_Model : OzGPC_Model
	{
        public string	Temperature { get; set; }
		public string	Degree		{ get; set; }

		public OzGPC_Label DegreeLabel { get; set; }

		public int Min { get; set; }
		public int Max { get; set; }
        public string BackgroundImage { get; set; }
        public OzGPC BottomItem { get; set; }
        public string UserCanChange { get; set; }
		public string Scale { get; set; }

		public override bool IndexChildren(Func<OzGPC, bool> function)
        {
			
			// Walks the degree label first and stops there if the callback returns true.
			if (IndexChildren(DegreeLabel, function))
                return true;

			return IndexChildren(BottomItem, function);
        }
    }

}
