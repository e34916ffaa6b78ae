/*
 * Fills an HTML template from a model object. GetTemplateKeys scans the HTML for ${Name} tokens
 * and keeps those that name a public property of the model, base-class properties first. The
 * caller stores the HTML in BodyTemplate and the keys in TemplateKeys. GenerateBody then replaces
 * each key's token with the property value: IOzEvaluate values are evaluated against the request,
 * lists are concatenated, and other values are appended as text. An exception while evaluating a
 * key puts a label of exception type names in place of the token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using System.Reflection.Emit;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Net;

namespace Ozeki
{
    public class OzHTMLTemplate
    {
        /// <summary>
        /// Gets directly HTML with tags. The template keys will be replaced by the Model properties if property exists. 
        /// The template keys are written as ${property}.
        /// </summary>
        public string BodyTemplate;

        /// <summary>
        /// Gets the model's template keys.
        /// </summary>
        public List<OzHTMLTemplateKey> TemplateKeys; 

        // --- Constructor

        public OzHTMLTemplate()
        {
        }

        public override string ToString()
        {
            return BodyTemplate;
        }

        /// <summary>
        /// Returns null for an empty template. TemplateKeys must be assigned before a non-empty
        /// template is used, because the loop reads it without a null check. Keys are replaced one
        /// after another in the same string, so a value inserted by an earlier key that contains a
        /// later key's token is replaced as well.
        /// </summary>
        public string GenerateBody(object model, OzHttpRequestParams req = null)
        {
            string body = BodyTemplate;
            if (string.IsNullOrEmpty(body))
                return (null);

            foreach (OzHTMLTemplateKey item in TemplateKeys)
            {
                evalTemplateKey(item, ref body, model, req);
            }         
            return body;
        }

        private void evalTemplateKey(OzHTMLTemplateKey templateKey, ref string Body, object model, OzHttpRequestParams req = null)
        {
            try
            {
                // --- Get and replace template names with values in HTML body
                string templateValue = Evaulate_TemplateKey(templateKey, req, model);
                // String.Replace substitutes every occurrence of the token. When the value is
                // null, the occurrences are removed.
                Body = Body.Replace(templateKey.TemplateName, templateValue);
            }
            catch (Exception ex)
            {
                // For example, an InvalidOperationException wrapping an ArgumentException puts
                // "<label>InvalidOperationException<br /> Inner exception is
                // ArgumentException</label>" in place of the token.
                string exceptionAsText = convertExceptionToText(ex);
                Body = Body.Replace(templateKey.TemplateName, exceptionAsText);
            }
        }

        /// <summary>
        /// Builds a label containing the HTML-encoded type name of the exception and of
        /// every inner exception, outermost first.
        /// </summary>
        private static string convertExceptionToText(Exception ex)
        {
            string result = "<label>";
            result = result + WebUtility.HtmlEncode(ex.GetType().Name);

            Exception innerException = ex.InnerException;
            while (innerException != null)
            {
                result = result + "<br /> Inner exception is " +
                    WebUtility.HtmlEncode(innerException.GetType().Name);
                innerException = innerException.InnerException;
            }
            result = result + "</label>";
            return result;
        }

        private string Evaulate_TemplateKey(OzHTMLTemplateKey templateKey, OzHttpRequestParams req, object model)
        {
            // A null result makes the caller remove the token from the body.
            if (String.IsNullOrEmpty(templateKey.PropName))
                return (null);


            object prop;
            // The boolean result is ignored. A missing property, a throwing getter and a null
            // property value all leave prop null, so the token is removed.
            templateKey.TryGetValue(model, out prop);
            if (prop == null)
                return (null);

            // --- Ha IOzEvaluate, akkor visonylag fejfajas nelkul lekerjuk a stringet a requestbol
            var replace = new StringBuilder();
            // IOzEvaluate is tested before IList, so an object that is both is evaluated rather
            // than enumerated.
            IOzEvaluate evaluate = prop as IOzEvaluate;
            if (evaluate != null)
            {
                Evaluate_GPC(evaluate, req, replace);
            }
            else
            {
                var list = prop as IList;
                if (list != null)
                {
                    Evaluate_List(list, req, replace);
                }
                else
                {
                    // StringBuilder.Append(object) writes the value's ToString text.
                    replace.Append(prop);
                }
            }
            return replace.ToString();
        }

        /// <summary>
        /// Items are concatenated with no separator. An item that throws contributes only what it
        /// appended before the throw, and the remaining items are still processed.
        /// </summary>
        private void Evaluate_List(IList list, OzHttpRequestParams req, StringBuilder replace)
        {
            try
            {
                for (int i = 0, j = list.Count; i < j; i++)
                {
                    // j holds the count taken at the start; this check stops the loop if the list
                    // has shrunk since then.
                    if (i >= list.Count)
                        break;
                    try
                    {
                        var item = list[i];
                        var evaluate = item as IOzEvaluate;
                        if (evaluate != null)
                        {
                            Evaluate_GPC(evaluate, req, replace);
                        }
                        else
                        {
                            replace.Append(item);
                        }
                    }
                    catch
                    {
                    }

                }
            }
            catch { }
        }

        private void Evaluate_GPC(IOzEvaluate evaluate, OzHttpRequestParams req, StringBuilder replace)
        {
            // req is null when GenerateBody was called without a request, and the evaluator
            // receives it as is.
            string ret = evaluate.EvaluteToString(req);
            replace.Append(ret);
        }

        /// <summary>
        /// Matches "${" followed by one or more word characters and "}", so a token such as
        /// "${first-name}" is never found.
        /// </summary>
        private static Regex _templateKeyRegex = new Regex(@"\$\{\w+\}");

        /// <summary>
        /// Produces one key for each model property named in the HTML, however often its token
        /// appears. Names with no matching property produce no key, and their tokens stay in the
        /// output literally. model must be non-null when html is non-empty.
        /// </summary>
        public List<OzHTMLTemplateKey> GetTemplateKeys(object model, string html)
        {
            var templateKeys = new List<OzHTMLTemplateKey>();
            if (string.IsNullOrEmpty(html))
                return (templateKeys);

            // --- Find template keys in html with regex
            var tempList = new List<string>();
            findKeysInTemplateHTML(html, tempList);

            // --- Reorder model's properties
            var orderedModelProps = model.GetType().GetProperties();

            var lookup = new Dictionary<Type, int>();
            Type t = model.GetType();

            int counter = 0;
            // The model's own type gets depth 0 and each base type one more. For C : B : object
            // that gives C = 0, B = 1, object = 2.
            lookup[t] = counter++;
            for (Type baseType = t.BaseType; baseType != null; baseType = baseType.BaseType)
            {
                lookup[baseType] = counter;
                counter++;
            }

            // Descending depth puts properties declared in the most distant base first, which
            // fixes the order in which GenerateBody replaces the tokens.
            orderedModelProps = orderedModelProps.OrderByDescending(x => lookup[x.DeclaringType]).ToArray();
            for (int i = 0; i < orderedModelProps.Length; i++)
            {
                if (tempList.Contains(orderedModelProps[i].Name))
                {
                    templateKeys.Add(new OzHTMLTemplateKey(orderedModelProps[i].Name));
                }
            }
            return (templateKeys);
        }

        private void findKeysInTemplateHTML(string html, List<string> tempList)
        {
            MatchCollection templateMatches = _templateKeyRegex.Matches(html);

            string modelKey = string.Empty;
            foreach (object match in templateMatches)
            {
                // Strips the leading "${" and the trailing "}": "${Name}" has length 7, so
                // Substring(2, 4) gives "Name".
                modelKey = match.ToString().Substring(2, match.ToString().Length - 3);
                tempList.Add(modelKey);
            }
        }
    }

    /// <summary>
    /// Evaluations the model properties in an HTML template. 
    /// </summary>
    public struct OzHTMLTemplateKey
    {
        public string PropName;
        public string TemplateName;

        public OzHTMLTemplateKey(string key)
        {
            PropName = key;
            // The token searched for in the body, for example key "Title" gives "${Title}".
            TemplateName = "${" + key + "}";
        }

        private const BindingFlags Binding = BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance;

        /// <summary>
        /// Walks from the given type up through its bases with DeclaredOnly, so the most derived
        /// public instance declaration of the name is returned. This avoids the
        /// AmbiguousMatchException that a hidden property of the same name can cause. Returns null
        /// if no type declares it.
        /// </summary>
        private static PropertyInfo GetPropertyInfo(
                Type type,
                string name)
        {
            while (type != null)
            {
                var propertyInfo = type.GetProperty(
                    name,
                    Binding);

                if (propertyInfo != null)
                    return propertyInfo;

                type = type.BaseType;
            }

            return null;
        }

        /// <summary>
        /// Returns false with a null value when the model is null, when no property has the name
        /// (prop is null, so GetValue throws and the catch handles it), or when the getter throws.
        /// </summary>
        public bool TryGetValue(object model, out object value)
        {
            if (model == null)
            {
                value = null;
                return false;
            }

            var prop = GetPropertyInfo(model.GetType(), PropName);

            try
            {
                value = prop.GetValue(model);
                return true;
            }
            catch
            {
                value = null;
                return false;
            }
        }

        public override string ToString()
        {
            return TemplateName;
        }
    }
}
