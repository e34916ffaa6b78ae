using System;

namespace Ozeki
{	/// <summary>
	/// Container thats contents are left, center and right panels.
	/// </summary>
	public class Page3Panels : OzGPC_List
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Page3Panels"/> class.
		/// </summary>
		public Page3Panels()
		{
			// Calling a virtual method from the constructor runs subclass overrides before their
			// own constructors finish, so overrides must not rely on subclass fields.
			Init();
		}
		/// <summary>
		/// Initializes this instance.
		/// </summary>
		protected virtual void Init()
		{
			Orientation = OzListItemType.Vertical;
			ItemDistance = "0";
			IsResponsive = true;
			CSS.Box.Overflow = BoxOverflow.Auto;

			// Styles are applied before the panels are added, so the column layout is in place
			// when the children are attached.
			CSSUpdate();

			// The order of Add calls fixes the column order: left, center, right.
			OzGPC panelleft = createLeft();
			Add(panelleft);
			
			OzGPC panelCenter = createCenter();
			Add(panelCenter);
			
			OzGPC panelRight = createRight();
			Add(panelRight);
		}


		/// <summary>
		/// Gets the container.
		/// </summary>
		/// <param name="content">The content.</param>
		/// <returns></returns>
		private OzGPC_Container GetContainer(OzGPC content)
		{
			// Not called by the three create methods, which build their own containers without the
			// background colour.
			OzGPC_Container pc = new OzGPC_Container() { Content = content,
				CSS = { Background = { Background = "#cad5fe" },
					Box = { Width="100%", Display=BoxDisplay.Flex, Flex="1" }
				}
			};
			pc.CSSUpdate();
			return pc;
		}
		
		/// <summary>
		/// Creates the left.
		/// </summary>
		/// <returns></returns>
		private OzGPC createLeft() {
			// A failing panel factory is replaced by a label carrying the exception message, so
			// one bad panel does not prevent the page from being built.
			try {
				OzGPC_Container pc = new OzGPC_Container() { Content = getLeftPanel(),
					CSS = {
						Box = { Display=BoxDisplay.Flex, Flex="1" } }
				};
				pc.CSSUpdate();

				return pc;
			}
			catch(Exception ex) {
				return new OzGPC_Label("Cannot create left panel. " + ex.Message);
			}
		}


		/// <summary>
		/// Only the center panel gets full width as well as flex 1, so it takes the remaining
		/// space.
		/// </summary>
		private OzGPC createCenter() {
			try {
				OzGPC_Container pc = new OzGPC_Container() { Content = getCenterPanel(),
					CSS = {
						Box = { Display=BoxDisplay.Flex, Flex="1", Width="100%" }
					}
				
				};
				pc.CSSUpdate();
				
				return pc;
			}
			catch(Exception ex) {
				return new OzGPC_Label("Cannot create center panel. " + ex.Message);
			}
		}
		
		/// <summary>
		/// Creates the right.
		/// </summary>
		/// <returns></returns>
		private OzGPC createRight() {
			try {
				OzGPC_Container pc = new OzGPC_Container() { 
					Content = getRightPanel(),
					CSS = {
						Box = { Display=BoxDisplay.Flex, Flex="1" }
					}

				};
				pc.CSSUpdate();
				
				return pc;
			}
			catch(Exception ex) {
				return new OzGPC_Label("Cannot create right panel. " + ex.Message);
			}
		}
		/// <summary>
		/// Gets the left panel.
		/// </summary>
		/// <returns></returns>
		protected virtual OzGPC getLeftPanel() { return new OzGPC_Label("Left panel"); }
		/// <summary>
		/// Gets the center panel.
		/// </summary>
		/// <returns></returns>
		protected virtual OzGPC getCenterPanel() { return new OzGPC_Label("Center panel"); }
		/// <summary>
		/// Gets the right panel.
		/// </summary>
		/// <returns></returns>
		protected virtual OzGPC getRightPanel() { return new OzGPC_Label("Right panel"); }
	}
}
