/*
 * Builds a table of check boxes, one per value taken from an enumeration's members, any collection
 * or an inclusive integer range, laid out `columns` to a row, optionally topped by a "Select all"
 * box. As a form input it moves a list of type T to and from the boxes: SetValue ticks the boxes
 * whose names match the list's entries, while SetValueOfObject and TryParse rebuild a list from
 * the ticked boxes, turning each name into an element through AddParam. The subclasses fix the
 * values for days of month and week, hours, minutes and months, and return each box's name
 * unchanged, so their lists hold strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ozeki;

namespace Ozeki
{
    public class OzGPC_GeneratedCheckBox<T, U> : OzGPC_Table, IOzInputCollection, IName
                where T : IList<U>
            {
                /// <summary>
                /// Number of ticked boxes; only CheckBoxAll and SetValue write it, so ticking a
                /// single box does not change it.
                /// </summary>
                int checkCount = 0;

                /// <summary>
                /// Boxes per table row; Init starts a new row whenever the running index is a
                /// multiple of it, so it must be above zero whenever there is at least one value.
                /// </summary>
                readonly int columns;


                readonly bool isallCheckBox;

                /// <summary>
                /// Null unless the constructor asked for a select-all box; SetValue and Dispose
                /// check for that.
                /// </summary>
                OzGPC_CheckBox allCheckBox;

                /// <summary>
                /// The value boxes in the order of the source values; Dispose leaves it null.
                /// </summary>
                List<OzGPC_CheckBox> checkboxes;

                public string Name
                {
                    get;
                    set;
                }

                /// <summary>
                /// Uses each member of the enumeration as a value, so the boxes carry member names
                /// such as those of DayOfWeek; a non-enum type throws before anything is built.
                /// </summary>
                public OzGPC_GeneratedCheckBox(Type type, int columns = 1, bool isallcheckbox = false)
                {
                    if (!type.IsEnum)
                        throw new ArgumentException("The given type is not an enumeration.");


                    Array values = type.GetEnumValues();

                    this.columns = columns;
                    isallCheckBox = isallcheckbox;
                    Init(values);
                }


                public OzGPC_GeneratedCheckBox(ICollection list, int columns = 1, bool isallcheckbox = false)
                {

                    this.columns = columns;
                    isallCheckBox = isallcheckbox;

                    Init(list);
                }



                /// <summary>
                /// Both ends are included: start 1 and end 31 give 31 values. An end below start -
                /// 1 makes the count negative, which Enumerable.Range rejects.
                /// </summary>
                public OzGPC_GeneratedCheckBox(int start, int end, int columns = 1, bool isallcheckbox = false)
                {

                    int[] values = Enumerable.Range(start, end + 1 - start).ToArray();

                    this.columns = columns;
                    isallCheckBox = isallcheckbox;

                    Init(values);
                }





                /// <summary>
                /// Builds the select-all row, which Init adds before any value row so it stays at
                /// the top, followed by a 20px spacer and a horizontal rule across the columns.
                /// </summary>
                private void AllCheckBox()
                {
                    OzGPC_TableRow row = new OzGPC_TableRow();

                    OzGPC_Label alllabel = new OzGPC_Label("Select all");
                    alllabel.CSS.Box.Margin = "auto auto auto 5px";
                    alllabel.CSSUpdate();

                    allCheckBox = new OzGPC_CheckBox();

                    OzGPC_List list = new OzGPC_List()
                    {
                        Orientation = OzListItemType.Horizontal,
                        ItemDistance = "5px",
                    };
                    list.CSS.Box.Margin = "auto 8px 5px auto";
                    list.CSSUpdate();


                    list.AddItems(allCheckBox, alllabel);


                    row.AddTableData(list, columns);
                    AddRow(row);

                    AddEmptyRow("20px");
                    AddItem_HR(columns);

                    // Dispose removes this handler before it disposes the box.
                    allCheckBox.OnInputValueChanged += AllCheckBox_OnChanged;


                }


                /// <summary>
                /// Copies the select-all box's state onto every value box and refreshes each one,
                /// so the change shows without rebuilding the table.
                /// </summary>
                private void AllCheckBox_OnChanged(object sender, EventArgs e)
                {
                    OzGPC_CheckBox noCheckBox = sender as OzGPC_CheckBox;
                    if (noCheckBox != null)
                    {
                        if (noCheckBox.Checked)
                            CheckBoxAll(true, true);
                        else
                            CheckBoxAll(false, true);
                    }
                }


                private void Init(ICollection values)
                {

                    if (isallCheckBox)
                        AllCheckBox();

                    checkboxes = new List<OzGPC_CheckBox>(values.Count);

                    int i = 0;
                    OzGPC_TableRow row = null;
                    foreach (var item in values)
                    {

                        OzGPC_Label label = new OzGPC_Label(item.ToString());
                        label.CSS.Box.Margin = "auto auto auto 5px";
                        label.CSSUpdate();

                        var checkbox = new OzGPC_CheckBox(item.ToString());
                        checkboxes.Add(checkbox);


                        OzGPC_List list = new OzGPC_List()
                        {
                            Orientation = OzListItemType.Horizontal,
                            ItemDistance = "5px",
                        };


                        list.AddItems(checkbox, label);
                        list.CSS.Box.Margin = "auto 8px 5px auto";
                        list.CSSUpdate();


                        // With 6 columns and 31 values, rows start at indexes 0, 6, 12, 18, 24 and
                        // 30, so the last row holds only the value 31.
                        if (i % columns == 0)
                        {
                            row = new OzGPC_TableRow();
                            AddRow(row);

                        }

                        row.Add(list);
                        i++;

                    }
                }


                /// <summary>
                /// Sets every box and sets checkCount to the full count or to zero. The refresh is
                /// requested only by the select-all handler; SetValue leaves it off.
                /// </summary>
                private void CheckBoxAll(bool ischecked = false, bool reflesh = false)
                {
                    if (checkboxes == null)
                        return;

                    foreach (var item in checkboxes)
                    {
                        item.Checked = ischecked;
                        if (reflesh)
                            item.Refresh();
                    }


                    checkCount = ischecked ? checkboxes.Count : 0;




                }



                /// <summary>
                /// Clears all boxes first, so a null or mismatched value leaves everything
                /// unticked. The select-all box is ticked when the list has as many entries as
                /// there are boxes. Each entry then ticks the box whose Name equals its ToString,
                /// and entries with no matching box are skipped.
                /// </summary>
                public void SetValue(object item, OzPropertyTreeItem ex)
                {
                    CheckBoxAll(false);

                      if (item != null)
                      {
                          T check;
                          if (!(item is T))
                              return;

                          check = (T)item;

                          checkCount = check.Count;

                          if (allCheckBox != null && checkboxes != null)
                              allCheckBox.Checked = checkCount == checkboxes.Count;


                          foreach (U checkboxname in check)
                          {
                              OzGPC_CheckBox redmao = checkboxes.Find(x => x.Name == checkboxname.ToString());

                              if (redmao == null)
                                  continue;
                              redmao.Checked = true;
                          }
                      }
                }



                /// <summary>
                /// Writes the ticked boxes into the existing list: the list is cleared, then each
                /// ticked box's name goes through AddParam, in box order. Anything that is not a T
                /// is left untouched.
                /// </summary>
                public void SetValueOfObject(Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection)
                {
                    T o;
                    if (!(obj is T))
                        return;

                    o = (T)obj;

                    o.Clear();

                    foreach (OzGPC_CheckBox checkbox in checkboxes)
                        if (checkbox.Checked)
                            o.Add(AddParam(checkbox.Name));
                }





                /// <summary>
                /// Works like SetValueOfObject but fills a new T made by its parameterless
                /// constructor. It returns true in every case and adds nothing to invalidValues.
                /// </summary>
                public bool TryParse(OzHttpRequestParams request, object sender, Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection, out object to, List<OzInvalidValue> invalidValues)
                {
                    to = (T)Activator.CreateInstance(typeof(T));

                    foreach (OzGPC_CheckBox checkbox in checkboxes)
                        if (checkbox.Checked)
                            ((T)to).Add(AddParam(checkbox.Name));

                    return true;
                }

                /// <summary>
                /// Turns a box name into a list element; this version yields default(U), and each
                /// shown subclass overrides it to return the name itself.
                /// </summary>
                public virtual U AddParam(string cbName)
                {
                    return default(U);
                }

                /// <summary>
                /// Checks IsDisposed before the lock and again inside it, so two callers cannot
                /// both release the boxes; the base class is disposed last, still inside the lock.
                /// </summary>
                public override void Dispose()
                {
                    if (IsDisposed)
                        return;


                    lock (SYNC)
                    {
                        if (IsDisposed)
                            return;

                        if (allCheckBox != null)
                        {
                            allCheckBox.OnInputValueChanged -= AllCheckBox_OnChanged;
                            allCheckBox.Dispose();
                            allCheckBox = null;
                        }

                        if (checkboxes != null)
                            if (checkboxes.Count != 0)
                            {
                                for (int i = 0; i < checkboxes.Count; i++)
                                    if (checkboxes[i] != null)
                                    {
                                        checkboxes[i].Dispose();
                                        checkboxes[i] = null;
                                    }
                                checkboxes.Clear();
                                checkboxes = null;
                            }
                        

                        


                        base.Dispose();
                    }
                }
            }





            /// <summary>
            /// Days 1 to 31 in six columns; the select-all box is off unless the caller asks for
            /// it.
            /// </summary>
            public class OzGPC_GeneratedCheckBox_DayOfMonth : OzGPC_GeneratedCheckBox<OzCheckBoxList, string>
            {
                public OzGPC_GeneratedCheckBox_DayOfMonth()
                    : this(false)
                {
                }

                public OzGPC_GeneratedCheckBox_DayOfMonth(bool allcheck)
                    : base(1, 31, 6, allcheck)
                {
                }


                public override string AddParam(string cbName)
                {
                    return cbName;
                }


            }




            /// <summary>
            /// The seven DayOfWeek names in one column, with no select-all box.
            /// </summary>
            public class OzGPC_GeneratedCheckBox_DayOfWeek : OzGPC_GeneratedCheckBox<OzCheckBoxList, string>
            {
                public override string AddParam(string cbName)
                {
                    return cbName;
                }
                public OzGPC_GeneratedCheckBox_DayOfWeek()
                    : base(typeof(DayOfWeek), 1, false)
                {

                }
            }



            /// <summary>
            /// Hours 0 to 23: 24 boxes filling four rows of six.
            /// </summary>
            public class OzGPC_GeneratedCheckBox_Hours : OzGPC_GeneratedCheckBox<OzCheckBoxList, string>
            {

                public override string AddParam(string cbName)
                {
                    return cbName;
                }

                public OzGPC_GeneratedCheckBox_Hours()
                    : this(false)
                {
                }

                public OzGPC_GeneratedCheckBox_Hours(bool allcheck)
                    : base(0, 23, 6, allcheck)
                {
                }

            }





            /// <summary>
            /// Minutes 0 to 59 in ten rows of six; unlike the others, its parameterless constructor
            /// turns the select-all box on.
            /// </summary>
            public class OzGPC_GeneratedCheckBox_Minutes : OzGPC_GeneratedCheckBox<OzCheckBoxList, string>
            {
                public override string AddParam(string cbName)
                {
                    return cbName;
                }

                public OzGPC_GeneratedCheckBox_Minutes()
                    : this(true)
                {
                }
                public OzGPC_GeneratedCheckBox_Minutes(bool allcheck)
                    : base(0, 59, 6, allcheck)
                {


                }
            }



            /// <summary>
            /// Months as the numbers 1 to 12 in two rows of six, with no select-all option.
            /// </summary>
            public class OzGPC_GeneratedCheckBox_Months : OzGPC_GeneratedCheckBox<OzCheckBoxList, string>
            {
                public override string AddParam(string cbName)
                {
                    return cbName;
                }
                public OzGPC_GeneratedCheckBox_Months()
                    : base(1, 12, 6, false)
                {
                }
            }
        }
