/*
 * Hosts a form built by OzFormFactory for a configuration object and republishes form edits as
 * OnConfigUpdated events. Each event carries a value converted to the configuration's type.
 * Setting Value clears the control and builds a new form for the new object.
 */
using System;

namespace Ozeki
{
    public class OzGPC_Config : OzGPC_List
    {
        private object _value;
        private OzGForm_Style _formStyle;
        private OzValueUpdater valueUpdater;

        public object Configuration { get; set; }
        public object Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                Clear(false);
                Init(value);
            }
        }

        public TabsMode TabMode { get; set; }

        public event EventHandler<OzAjaxUpdateArgs_WithItem> OnConfigUpdated;

        public OzGPC_Config() : base()
        {
            valueUpdater = new OzValueUpdater();
            TabMode = TabsMode.Merge;
        }

        public OzGPC_Config(OzGForm_Style style) : this()
        {
            _formStyle = style;
        }

        /// <summary>
        /// Chains through the style constructor to the default one, so the value updater and the
        /// Merge tab mode are set before Init builds the form.
        /// </summary>
        public OzGPC_Config(object conf, OzGForm_Style style = null) : this(style)
        {
            Init(conf);
        }

        public OzGPC_GForm Form { get; private set; }

        /// <summary>
        /// If the factory throws, the error is logged and no form is added, leaving Form as it was.
        /// </summary>
        private void Init(object conf)
        {

            
            Configuration = conf; 
            try
            {
                OzFormFactory ff = new OzFormFactory();
                Form = ff.Create(conf, _formStyle);
                Form.OnModify += Form_OnModify;
                Add(Form);
            }
            catch (Exception ex)
            {
                
                OzLogger.Log(OzFramework.LogSource, LogLevel.Error, "Form factory could not create form from type " + conf.GetType().Name + ". " + ex.Message);
            }
        }


        private void Form_OnModify(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            try
            {


                // Convert.ChangeType returns the item unchanged when it already has the
                // configuration's type; otherwise it needs an IConvertible conversion. A failed
                // conversion lands in the catch below and no event is raised.
                Type t = Configuration.GetType();
                object value = Convert.ChangeType(e.Item, t);
                if (value != null)
                {
                    OnConfigUpdated.Raise(this, new OzAjaxUpdateArgs_WithItem(e, value));
                }
            }
            catch(Exception ex)
            {
                OzLogger.Log(OzFramework.LogSource, LogLevel.Error, "Error while processing event OnConfigUpdated in " + Configuration.GetType().Name + ". "+ ex.Message);
            }          
        }

        public override void Dispose()
        {
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (Form != null)
                {
                    Form.OnModify -= Form_OnModify;
                    Form.Dispose();
                    Form = null;
                }
                base.Dispose();
            }
        }
    }
}
