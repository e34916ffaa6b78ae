/*
 * Shows either a grid of installed connections assignable to T or, when there are none, an install
 * list fed by the given type selector. The constructor counts matching items in the connection
 * manager and subscribes to its count changes. Content is rebuilt only when the count crosses
 * between zero and nonzero. Dispose unsubscribes and disposes the selector.
 */
using System;
using System.Linq;
using Ozeki;

namespace Ozeki
{
	public class OzGPC_PbxComponentContainer<T> : OzGPC_Container
	{
		/// <summary>
		/// Last observed number of connections assignable to T; only whether it is zero decides the
		/// content.
		/// </summary>
		private int _installedItemCount;
		private OzTypeSelectorWithIcon _typeSelector;

		public OzGPC_PbxComponentContainer(OzTypeSelectorWithIcon typeSelector)
		{
			CSS.Box.Width = "100%";
			CSS.Box.Display = BoxDisplay.Grid;
			CSSUpdate();

			_typeSelector = typeSelector;

			_installedItemCount = OzConnectionManager.Instance.Select().Count(x => x is T);
			OzConnectionManager.Instance.OnItemCountChanged += Instance_OnItemCountChanged;
			init();
		}

		private void init()
		{
			if (_installedItemCount > 0)
			{
				var hiddenColumns = new OzList<string>() { "Details", "Type" };

				var listPage = new OzGPC_ItemManagerView<OzC>(OzConnectionManager.Instance, x => x is T, _typeSelector.GetType(), null, OzAdminType.Grid);
				if (listPage.Count != 0)
				{
					listPage.RemoveAt(0);
				}
				listPage.Grid.FilterManager.CheckBoxesVisible = OzVisibility.Hidden;
				listPage.Grid.Display.HeadVisibility = OzVisibility.Hidden;
				listPage.Grid.Display.IgnoreProperties = hiddenColumns;
				listPage.Grid.Display.CheckboxColumnVisible = OzVisibility.Hidden;
				listPage.Grid.Model.IsFooterHidden = true;
				listPage.Grid.DisposeSearchAndRefresh();

				Content = listPage;
			}
			else
			{
				var installList = new OzGPC_PbxComponentInstallList(OzListItemType.Vertical);
				installList.RegisterTypeSelector(_typeSelector, false);

				Content = installList;
			}
		}

		private void Instance_OnItemCountChanged(object sender, EventArgs e)
		{
			int count = OzConnectionManager.Instance.Select().Count(x => x is T);

			// Example: going from 2 to 3 items keeps the grid, 0 to 0 keeps the install list; only
			// 0 to 1 or 3 to 0 rebuild.
			if (_installedItemCount != 0 && count != 0)
			{
				return;
			}

			if (_installedItemCount == 0 && count == 0)
			{
				return;
			}

			_installedItemCount = count;

			init();
			Refresh();
		}

		public override void Dispose()
		{
			if (IsDisposed)
			{
				return;
			}

			lock (SYNC)
			{
				// Second IsDisposed test under SYNC so concurrent Dispose calls unsubscribe and
				// dispose the selector once.
				if (IsDisposed)
				{
					return;
				}

				OzConnectionManager.Instance.OnItemCountChanged -= Instance_OnItemCountChanged;
				_typeSelector?.Dispose();
				base.Dispose();
			}
		}
	}
}
