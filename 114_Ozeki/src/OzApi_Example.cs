/*
 * Base for API usage examples: a derived type supplies a description, the example text and the
 * command types it shows, and GetHelp turns the description and text into help content.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzApi_Example
    {
        public virtual string Description { get; }
        public virtual string Example { get; }
        public virtual List<Type> CommandTypes { get; }

        /// <summary>
        /// Builds the help content from the description and the example code.
        /// </summary>
        public virtual OzGPC GetHelp()
        {
            // The list always holds two items, the description first and then the editor; an empty
            // description still yields an empty HTML element.
            OzGPC_List list = new OzGPC_List();
            OzGPC descriptions = getDescription(Description);
            OzGPC codeEditors = getCodeEditor(Example);

            list.Add(descriptions);
            list.Add(codeEditors);

            return list;
        }

        private OzGPC getDescription(string description)
        {
            if (string.IsNullOrEmpty(description))
            {
                return new OzGPC_HtmlRaw();
            }

            return new OzGPC_HtmlRaw("<p>" + description + "</p>");
        }

        private OzGPC getCodeEditor(string code)
        {
            // The example text is shown with XML highlighting in a read-only editor sized to fill
            // its container.
            OzGPC_CodeEditor editor = new OzGPC_CodeEditor(SolvaVexSyntax.XML)
            {
                Value = code,
                TextArea =
                 {
                     IsReadOnly = true
                 },
                CSS =
                 {
                     Box =
                     {
                         Width = "100%",
                         Height = "100%",
                     }
                 }
            };

            editor.CSSUpdate();
            return editor;
        }
    }
}
