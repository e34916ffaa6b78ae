/*
 * Shows a friend's connection status as a coloured LED. The constructor subscribes to availability
 * updates, starts the LED red, then scans the stored availabilities that match the friend. After
 * that, each matching update recolours it. setIcon maps the status text first and falls back to
 * the enum state, and both colour changers do nothing once disposed. Dispose unsubscribes, so the
 * singleton availability manager stops referencing this LED.
 */
using System.Linq;

namespace Ozeki
{
	public class OzGPC_FriendStatusIndicationLed : OzGPC_Led
	{
		private OzFriend _friend;

		public OzGPC_FriendStatusIndicationLed(OzFriend friend)
		{
			_friend = friend;
			OzAvailabilityManagerOfClient.Instance.OnAvailabilityUpdated += Instance_OnAvailabilityUpdated;
			setInitialState();
		}

		/// <summary>
		/// Only Connected entries change the colour. The loop stops at the first entry whose text
		/// is "Connected"; otherwise the last connected entry wins. Example: a lone Connected entry
		/// with text "Away" leaves white with a green border.
		/// </summary>
		private void setInitialState()
		{
			setIcon(null, OzConnectionState.Disconnected);
			var source = OzAvailabilityManagerOfClient.Instance.Select().Where(x => x.Matches(_friend));
			var list = source.Query();
			if (list.Count == 0)
			{
				return;
			}

			foreach (OzAvailability item in list)
			{
				if (item.ConnectionState != OzConnectionState.Connected)
				{
					continue;
				}

				setIcon(item.ConnectionStateInfo, item.ConnectionState);
				if (item.ConnectionStateInfo == "Connected")
				{
					break;
				}
			}
		}

		private void Instance_OnAvailabilityUpdated(object sender, OzEventArgs<OzAvailability> e)
		{
			var item = e.Item;
			if (!item.Matches(_friend))
			{
				return;
			}

			setIcon(item.ConnectionStateInfo, item.ConnectionState);
		}

		public void SetConnected()
		{
			setIcon(null, OzConnectionState.Connected);
		}

		public void SetDisconnected()
		{
			setIcon(null, OzConnectionState.Disconnected);
		}

		/// <summary>
		/// A known status text overrides the state: text "Away" gives white with a green border
		/// even when the state is Connected. A null or unknown text falls back to the state, and an
		/// unlisted state leaves the colour unchanged.
		/// </summary>
		private void setIcon(string statusText, OzConnectionState state)
		{
			switch (statusText)
			{
				case "Connected":
					ChangeColor(OzColor.Green, refresh: true);
					break;
				case "Disconnected":
					ChangeColor(OzColor.Red, refresh: true);
					break;
				case "Connecting":
				case "Disconnecting":
					ChangeColor(OzColor.Yellow, refresh: true);
					break;
				case "Away":
					ChangeColorAndBorder(OzColor.White, OzColor.Green, refresh: true);
					break;
				default:
					switch (state)
					{
						case OzConnectionState.Connected:
							ChangeColor(OzColor.Green, refresh: true);
							break;
						case OzConnectionState.Disconnected:
							ChangeColor(OzColor.Red, refresh: true);
							break;
						case OzConnectionState.Away:
						case OzConnectionState.Busy:
							ChangeColor(OzColor.Yellow, refresh: true);
							break;
					}

					break;
			}
		}

		/// <summary>
		/// Clearing the border colour removes a green border left by an earlier "Away".
		/// </summary>
		private void ChangeColor(OzColor color, bool refresh)
		{
			if (base.IsDisposed)
			{
				return;
			}

			lock (SYNC)
			{
				if (base.IsDisposed)
				{
					return;
				}

				base.CSS.Border.RemoveCSS(BorderPropertiesEnum.Color);
				base.Color = color;
				if (refresh)
				{
					Refresh();
				}
			}
		}

		private void ChangeColorAndBorder(OzColor color, OzColor border, bool refresh)
		{
			if (base.IsDisposed)
			{
				return;
			}

			lock (SYNC)
			{
				if (base.IsDisposed)
				{
					return;
				}

				base.CSS.Border.Color = border;
				base.Color = color;
				if (refresh)
				{
					Refresh();
				}
			}
		}

		/// <summary>
		/// Checking again under the lock means only one caller unsubscribes and disposes.
		/// </summary>
		public override void Dispose()
		{
			if (base.IsDisposed)
			{
				return;
			}

			lock (SYNC)
			{
				if (!base.IsDisposed)
				{
					Unsubscribe();
					base.Dispose();
				}
			}
		}

		private void Unsubscribe()
		{
			OzAvailabilityManagerOfClient.Instance.OnAvailabilityUpdated -= Instance_OnAvailabilityUpdated;
			_friend = null;
		}
	}
}
