/*
 * Builds the help page of an API command by reflection over the attributes of its type. The page
 * gets a header, the description, the visible parameters, each code example in a read-only editor,
 * buttons for further examples and a Test button. The page does no navigation itself. Instead it
 * raises OnFurtherExampleClicked with the chosen type and OnTestButtonClicked with the click's
 * response object and the example request, and the host handles both.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;

namespace Ozeki
{
    /// <summary>
    /// The help page of one API command on the API Help tree: its description, parameters and
    /// examples, links to the further examples that use it and, where the command has an example
    /// request, a Test button that hands that request to the Test tab.
    /// </summary>
    public class OzGPC_Api_CommandHelp : OzGPC_List
    {
        public event EventHandler<OzEventArgs<Type>> OnFurtherExampleClicked;
        public event EventHandler<OzEventArgs<OzHttpResp, string>> OnTestButtonClicked;

        public OzGPC_Api_CommandHelp(Type commandType, List<Type> exampleTypes)
        {
            AddClass(nameof(OzGPC_Api_CommandHelp));
            Add(new OzGPC_Header(OzA_NiceTypeName.GetName(commandType), OzHeaderType.H2));

            var description = commandType.GetCustomAttribute<OzA_Description>();
            if (description != null)
            {
                // Both description texts go in as raw HTML, unlike the parameter texts, which are
                // encoded below.
                Add(new OzGPC_HtmlRaw("<p>" + description.Description + "</p><p>" + description.Description1000 + "</p>"));
            }

            var parameters = new List<string>();
            foreach (PropertyInfo property in commandType.GetProperties())
            {
                var param = property.GetCustomAttribute<OzA_Api_Param>();
                // Properties without OzA_Api_Param, and those marked hidden, are left off the
                // list.
                if (param != null && param.Visibility != OzVisibility.Hidden)
                {
                    parameters.Add("<li><b>" + WebUtility.HtmlEncode(param.Name) + "</b>" + (param.Mandatory ? " (mandatory)" : "") + ": " +
                                   WebUtility.HtmlEncode(param.Description) + " Example: <code>" + WebUtility.HtmlEncode(param.ExampleValue) + "</code></li>");
                }
            }
            // With no visible parameters, the Parameters section is left out entirely.
            if (parameters.Count > 0)
            {
                Add(new OzGPC_Header("Parameters", OzHeaderType.H3));
                Add(new OzGPC_HtmlRaw("<ul>" + string.Join("", parameters) + "</ul>"));
            }

            foreach (OzA_Example example in commandType.GetCustomAttributes<OzA_Example>())
            {
                Add(new OzGPC_Header(example.Title ?? "Example", OzHeaderType.H3));
                Add(new OzGPC_HtmlRaw("<p>" + example.Description + "</p>"));
                var code = new OzGPC_CodeEditor(SolvaVexSyntax.XML) { Value = example.ExampleCode, TextArea = { IsReadOnly = true } };
                code.CSS.Box.Width = "100%";
                code.CSSUpdate();
                Add(code);
            }

            // A null list leaves the section out, but an empty list still shows the header with no
            // buttons.
            if (exampleTypes != null)
            {
                Add(new OzGPC_Header("Further examples", OzHeaderType.H3));
                foreach (Type exampleType in exampleTypes)
                {
                    var link = new OzGPC_Button(OzA_NiceTypeName.GetName(exampleType));
                    // Each click handler captures its own exampleType, so every button reports the
                    // type it was built for.
                    link.JS.OnClick += (s, e) => OnFurtherExampleClicked.Raise(this, new OzEventArgs<Type>(exampleType));
                    Add(link);
                }
            }

            // The instance may be built through a non-public parameterless constructor. A type
            // that is not an OzApi_Command yields no request and so no Test button.
            string request = (Activator.CreateInstance(commandType, true) as OzApi_Command)?.GetExampleRequestHeader();
            if (!string.IsNullOrEmpty(request))
            {
                var test = new OzGPC_Button("Test");
                test.AddClass(OzGPC_Button.BlueControlButton);
                // The click's response object is passed on together with the example request text.
                test.JS.OnClick += (s, e) => OnTestButtonClicked.Raise(this, new OzEventArgs<OzHttpResp, string>(e.Response, request));
                Add(test);
            }
        }
    }
}
