using System;

namespace Ozeki
{
    /// <summary>
    /// Form provider for a type with several concrete kinds: an insert first shows the type
    /// selector (TypeSelectorType) and, once a kind is chosen, the generated form of that kind
    /// in its place. A concrete type without a selector gets its form at once.
    /// </summary>
    public class OzGWF_FormProvider4GeneratedFormMultiType : OzGFormProvider
    {
        private readonly Type _baseType;
        private OzGPC_Container _container;
        private OzTypeSelector _selector;

        public OzGWF_FormProvider4GeneratedFormMultiType(Type baseType)
        {
            _baseType = baseType;
        }

        public override OzGPC GetFormForInsert(OzHttpRequestParams request, Type t, bool isrefresh = true)
        {
            Type type = t ?? _baseType;
            // A kind already chosen (a type other than the base one) gets its form at once; an
            // interface or abstract type (IOzSerialPort) is no kind, its selector offers them.
            if (TypeSelectorType == null || (type != _baseType && !type.IsAbstract))
                return base.GetFormForInsert(request, type, isrefresh);

            disposeSelector();
            _selector = Activator.CreateInstance(TypeSelectorType) as OzTypeSelector;
            if (_selector == null)
                return base.GetFormForInsert(request, type, isrefresh);

            _selector.InitGPC();
            _selector.OnTypeSelected += selector_OnTypeSelected;
            _container = new OzGPC_Container(_selector);
            return _container;
        }

        private void selector_OnTypeSelected(object sender, OzTypeArgs e)
        {
            if (e?.T == null || _container == null)
                return;
            // Listeners may take the choice themselves; otherwise the form of the chosen kind
            // replaces the selector.
            if (CallOnAtomicTypeSelected(e))
                return;
            // A kind with kinds of its own (Messaging connection, SMS service provider
            // connection ...) shows its own selector next.
            OzTypeSelector nested = createNestedSelector(e.T);
            if (nested != null)
            {
                OzTypeSelector previous = _selector;
                previous.OnTypeSelected -= selector_OnTypeSelected;
                _selector = nested;
                _selector.InitGPC();
                _selector.OnTypeSelected += selector_OnTypeSelected;
                _container.Change(_selector);
                previous.Dispose();
                return;
            }
            OzGPC form = base.GetFormForInsert(e.Request, e.T, true);
            _container.Change(form);
        }

        private static OzTypeSelector createNestedSelector(Type t)
        {
            Type selectorType = OzEntityDescription.Create(t).TypeSelector;
            if (selectorType == null)
                return null;
            var selector = Activator.CreateInstance(selectorType) as OzTypeSelector;
            if (selector != null && selector.GetRegisteredTypeCount() > 1)
                return selector;
            selector?.Dispose();
            return null;
        }

        private void disposeSelector()
        {
            if (_selector == null)
                return;
            _selector.OnTypeSelected -= selector_OnTypeSelected;
            _selector.Dispose();
            _selector = null;
        }

        public override void Dispose()
        {
            disposeSelector();
            base.Dispose();
        }
    }
}
