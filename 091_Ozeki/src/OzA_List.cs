/*
 * Two display attributes for lists. OzA_List describes one column: width, label, collapse
 * behaviour, popup, search exclusion and visibility, with its defaults set in initProps.
 * OzA_ListHeader extends it with table-wide settings such as which buttons and rows show, page
 * size, multi-selection, sorting and row click behaviour. Both header constructors call the name
 * constructor of OzA_List, so every header gets the column defaults, a Label equal to its name and
 * VisibleOnCondition for Visible.
 */
using System;
using System.Collections.Generic;


namespace Ozeki
{
    [Serializable]
    public class OzA_List : OzA_AttributeDisplay
    {
        public string Width { get; set; }
        public string Label { get; set; }
        public OzCollapse Collapse { get; set; }
        public string  Popup { get; set; }
        public bool     SearchIgnore {get;set;}
        public OzVisibility     Visible {get;set;}

        /// <summary>
        /// initProps runs before Label is set, so the name becomes the label, e.g.
        /// OzA_List("Status") has Label "Status".
        /// </summary>
        public OzA_List(string name) : base(name)
        {
            initProps();
            Label = name;
        }

        public OzA_List()
        {
            initProps();
        }

        /// <summary>
        /// Columns start visible only on condition rather than always, and without collapse.
        /// </summary>
        private void initProps()
        {
            Type = null;
            Collapse = OzCollapse.None;
            Popup = null;
            Visible = OzVisibility.VisibleOnCondition;
        }

        /// <summary>
        /// Chains to the name constructor, so Label equals the name; Type and Order then replace
        /// the base defaults of null and zero.
        /// </summary>
        public OzA_List(string   name,
                        Type     t,
                        int      order) : this (name)
        {
            Type                   = t;
            Order = order;
        }

        public enum OzCollapse : byte { MobilePhone, None }
   }

   [Serializable]
   public class OzA_ListHeader : OzA_List
   {
      public OzVisibility      CheckBoxVisible;
      public OzVisibility      AddButtonVisible;
      public OzVisibility      DeleteButtonVisible;
      public OzVisibility      IndexVisible;
      public OzVisibility      HeadVisible;
      public OzVisibility      RemoveVisible;
      public OzVisibility      SelectionCountVisible;
      public OzVisibility      EmptyRowVisible;
      /// <summary>
      /// Page size; both constructors set it, the short one to 100.
      /// </summary>
      public int               ItemsPerPage;
      public bool              MultiSelect;
      public bool             RemoveEmptyColumns;

      /// <summary>
      /// OrderColumn, SortMode, PreviewType and DetailsAppPrefix are set by neither constructor and
      /// keep their type defaults unless given as named arguments.
      /// </summary>
      public bool             OrderColumn;

      public OzSortMode       SortMode;
      public string           TableNewButtonCaption;
      public Type             PreviewType; 
      public OzEnum_RowClickBehaviour RowClickBehaviour;
      public string           DetailsAppPrefix;


      /// <summary>
      /// Uses "List" as the name, which through OzA_List also becomes the label.
      /// </summary>
      public OzA_ListHeader() : this("List")
      {
      }

      /// <summary>
      /// Turns on every visibility flag, multi-selection and empty column removal, uses 100 items
      /// per page and sets row click behaviour to Form.
      /// </summary>
      public OzA_ListHeader(string name) : base(name)
      {
         CheckBoxVisible              = OzVisibility.Visible;
         AddButtonVisible            = OzVisibility.Visible;
         DeleteButtonVisible         = OzVisibility.Visible;
        ItemsPerPage                = 100;
        MultiSelect = true;
        HeadVisible                 = OzVisibility.Visible;
        IndexVisible                = OzVisibility.Visible;
        RemoveVisible               = OzVisibility.Visible;
        SelectionCountVisible       = OzVisibility.Visible;
        EmptyRowVisible             = OzVisibility.Visible;
        TableNewButtonCaption       = null;
         RemoveEmptyColumns = true;
         RowClickBehaviour = OzEnum_RowClickBehaviour.Form;
      }

      /// <summary>
      /// Every table setting comes from the arguments; TableNewButtonCaption is still set to null.
      /// </summary>
      public OzA_ListHeader(string         name, 
                            OzVisibility   checkBoxVisible, 
                            OzVisibility   addButtonVisible, 
                            OzVisibility   deleteButtonVisible,
                            OzVisibility   indexVisible,
                            OzVisibility   headVisible,
                            OzVisibility   removeVisible,
                            OzVisibility   selectionCountVisible,
                            OzVisibility   emptyRowVisible,
                            int          itemsPerPage,
                            bool         multiSelect,
                            bool         removeEmptyColumns,
                            OzEnum_RowClickBehaviour rowClickBehaviour) : base(name)
      {
         CheckBoxVisible              = checkBoxVisible;
         AddButtonVisible            = addButtonVisible;
         DeleteButtonVisible         = deleteButtonVisible;
         HeadVisible                 = headVisible;
         IndexVisible                = indexVisible;
         RemoveVisible               = removeVisible;
        SelectionCountVisible       = selectionCountVisible;
        EmptyRowVisible             = emptyRowVisible;
        ItemsPerPage                = itemsPerPage;
        MultiSelect                 = multiSelect;
        TableNewButtonCaption       = null;
        RemoveEmptyColumns          = removeEmptyColumns;
         RowClickBehaviour = rowClickBehaviour;
      }
   }
}
