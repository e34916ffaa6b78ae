/*
 * Turns a raw view string into an OzMessageView and maps Unspecified to a default. A blank input
 * parses successfully as Unspecified, and ResolveEffectiveView then turns it into Basic. Unknown
 * text fails the parse, so parsing and then resolving yields Basic only for a missing value.
 */
using System;

namespace Ozeki.HttpApiV2.Domain
{
    public static class OzMessageViewExtensions
    {
        public const OzMessageView DefaultView = OzMessageView.Basic;

        public static bool TryParseView(string raw, out OzMessageView view)
        {
            // Blank or null input means no view was given, so the parse succeeds instead of
            // failing.
            if (string.IsNullOrWhiteSpace(raw))
            {
                view = OzMessageView.Unspecified;
                return true;
            }

            // Matching ignores case and surrounding spaces, so " FULL " parses to Full.
            switch (raw.Trim().ToLowerInvariant())
            {
                case "basic":
                    {
                        view = OzMessageView.Basic;
                        return true;
                    }

                case "status_only":
                    {
                        view = OzMessageView.StatusOnly;
                        return true;
                    }

                case "full":
                    {
                        view = OzMessageView.Full;
                        return true;
                    }

                // The out parameter must still be assigned on failure.
                default:
                    {
                        view = OzMessageView.Unspecified;
                        return false;
                    }
            }
        }


        public static OzMessageView ResolveEffectiveView(this OzMessageView view)
            => view == OzMessageView.Unspecified
                ? DefaultView
                : view;
    }
}
