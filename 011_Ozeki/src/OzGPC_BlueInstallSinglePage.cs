/*
 * Builds an install page that holds one blue box filling its container, with an install list as
 * the box body. Subclasses choose the list by overriding CreateInstallList, and
 * RegisterTypeSelector passes type selectors into that list. Dispose releases the list first, then
 * the box, then the base container.
 */
using System;
using Ozeki.PBX;
using Ozeki.SDRS;

namespace Ozeki
{
    public class OzGPC_BlueInstallSinglePage : OzGPC_Container
	{
		protected OzGPC_BlueBox BlueBox;
		private OzGPC_BlueInstallList _connectionList;

		public OzGPC_BlueInstallSinglePage(string captionLeft, string captionRight, string footer)
			: this(new OzGPC_BlueCaptionWithIcon(captionLeft), new OzGPC_Label(captionRight), new OzGPC_Label(footer))
		{
		}

		public OzGPC_BlueInstallSinglePage(OzGPC captionLeft, OzGPC captionRight, OzGPC footer)
		{
			_connectionList = CreateInstallList();
			BlueBox = new OzGPC_BlueBox(captionLeft, captionRight, _connectionList, footer);
			// The box takes the full height of this container, and flex 1 lets the container grow
			// inside a flex parent.
			BlueBox.CSS.Box.Height = "100%";
			BlueBox.CSSUpdate();
			Content = BlueBox;

			CSS.Box.Flex = "1";
			CSSUpdate();
		}

		/// <summary>
		/// Called from the base constructor, so an override runs before the subclass's own
		/// constructor body and must not rely on the subclass's fields.
		/// </summary>
		protected virtual OzGPC_BlueInstallList CreateInstallList() { return new OzGPC_BlueInstallList(); }

		public void RegisterTypeSelector(OzTypeSelectorWithIcon typeSelector, bool useTypeSelectorTitle = false)
		{
			// Once Dispose has run, the list is null, so a later registration is silently ignored.
			if (_connectionList == null)
				return;

			_connectionList.RegisterTypeSelector(typeSelector, useTypeSelectorTitle);
		}

		#region IDisposable Members
		public override void Dispose()
		{
			if (IsDisposed)
				return;

			lock (SYNC)
			{
				// The second check inside the lock stops two concurrent Dispose calls from both
				// releasing the children.
				if (IsDisposed)
					return;

				if (_connectionList != null)
				{
					_connectionList.Dispose();
					_connectionList = null;
				}

				if (BlueBox != null)
				{
					BlueBox.Dispose();
					BlueBox = null;
				}

				base.Dispose();
			}
		}
		#endregion IDisposable Members
	}
}
