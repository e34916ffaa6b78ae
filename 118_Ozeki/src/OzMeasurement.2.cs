/*
 * Base measurement holding a raw double, a State flag and a Unit; assigning Value also marks the
 * measurement Specified. Fork clones the runtime type through its parameterless constructor and
 * CopyTo. A type without one, such as OzSpeedPwm, is logged and returned as a plain OzMeasurement
 * copy.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzMeasurement", Namespace = "Ozeki")]
    [Serializable]
    public class OzMeasurement
    {
        public enum Status : byte
        {
            /// <summary>
            /// Zero, so a fresh measurement starts Unspecified until Value is assigned.
            /// </summary>
            Unspecified = 0,
            Specified = 1,
            Default = 2,
            Max  = 3,
            Min = 4

        }

        [DataMember]
        public Status State { get; set; }
        protected double _val;
        /// <summary>
        /// Set the value with setter method if you want to also set the state.
        /// Set the state manually before/after the value assignment if you want to avoid it.
        /// </summary>
        [DataMember]
        [OzA_Form("MeasurementValue", Label="Value:")]
        public virtual double Value { get { return _val; } set { State = Status.Specified; _val = value; } }
        [DataMember]
        public OzUnit Unit { get; set; }
        /// <summary>
        /// Set the value
        /// </summary>
        public void Set(double value)
        {
            Value = value;
        }
        public virtual void CopyTo(OzMeasurement newSet)
        {
            // Value goes first because its setter forces Specified; the State line after it
            // restores the source's real state.
            newSet.Value = Value;
            newSet.State = State;
            newSet.Unit = Unit;
        }
        public virtual OzMeasurement Fork()
        {
            Type t = GetType();
            try
            {
                OzMeasurement newSet = (OzMeasurement)Activator.CreateInstance(t);
                CopyTo(newSet);
                return newSet;
            }
            catch (Exception e)
            {
                OzLogger.Log(XDMath.LogSource, LogLevel.Error, "Could not fork " + t.Name + "'. "  + e.Message);
            }
            OzMeasurement f = new OzMeasurement();
            CopyTo(f);
            return f;
        }
        public  bool IsZero()
        {
            // Anything within a millionth of zero counts, so both 5e-7 and -5e-7 report true.
            if(Math.Abs(Value) < 0.000001)
            {
                return true;
            }
            return false;
        }
    }
}
