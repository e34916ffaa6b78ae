/*
 * Progress event data for GetFolderContent: IsEnd is false for timer updates and true for the
 * final count.
 */
using System;

namespace Ozeki
{
    public class OzFileSystemFolderContentArgs : EventArgs
    {
        public OzFolderContent Content { get; private set; }
        public bool IsEnd { get; private set; }

        public OzFileSystemFolderContentArgs(OzFolderContent content, bool isEnd)
        {
            Content = content;
            IsEnd = isEnd;
        }
    }
}
