/*
 * Event data describing a selected status hint by its main text, sub text and image path, all
 * fixed at construction.
 */
using Ozeki.Libs.Ajax;
using System;

namespace Ozeki
{
    public class OzStatusHintSelectedEventArgs : EventArgs
    {
        public string Text { get; private set; }
        public string SubText { get; private set; }
        public string ImgPath { get; private set; }

        public OzStatusHintSelectedEventArgs(string text, string subtext, string imgPath)
        {
            Text = text;
            SubText = subtext;
            ImgPath = imgPath;
        }
    }
}
