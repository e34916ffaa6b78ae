/*
 * Display attribute adding a label, a section, label visibility and popup text on top of
 * OzA_AttributeDisplay.
 */
using System;


namespace Ozeki
{
   [Serializable]
   public class OzA_Details_ControlTable  : OzA_AttributeDisplay
   {
      public string         Label { get; set; }
      public string         Section { get; set; }
      public OzVisibility   LabelVisibility { get; set; }
      public string         Popup { get; set; }

      /// <summary>
      /// The base constructor has already set Name and run its own init; this class's private init
      /// then sets LabelVisibility to Visible and clears Section and Popup.
      /// </summary>
      public OzA_Details_ControlTable(string name) : base(name)
      {
         Name = name;
         init();
      }

      public OzA_Details_ControlTable()
      {
         init();
      }

      private void init()
      {
         Type             = null;
         Section          = null;
         LabelVisibility = OzVisibility.Visible;
         Popup           = null;
      }
   }
}
