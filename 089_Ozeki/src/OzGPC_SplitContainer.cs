/*
 * Builds a resizable split layout whose Contents list alternates pane wrappers and separator bars:
 * pane k (counting from 1) sits at index 2k-2 and separator k at 2k-1, so n separators give 2n+1
 * entries. The constructor fills that list and then calls ChangeOrientation, which gives every
 * child its orientation class so that later size setters take effect. Public setters reach panes
 * and separators through that index arithmetic and store sizes as CSS strings. IndexB registers a
 * client InitSplitters call, and OnClientActionReceived writes dragged percentages back. Contents,
 * Orientation and IsCustomRanges live on the model, not in fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Kiosztó komponens
    ///     - alapból 1 szelep és 2 kiosztó elem. Minden kiosztó elem között 1 kiosztó szelep.
    /// </summary>
    [OzA_Model(typeof(OzGPC_SplitContainer_Model), "SplitContainer")]
    public class OzGPC_SplitContainer : OzGPC
    {
        /// <summary>
        /// Modell példány
        /// </summary>
        public new OzGPC_SplitContainer_Model Model
        {
            get
            {
                // The 'as' cast yields null instead of throwing when the base model has another
                // type.
                return base.Model as OzGPC_SplitContainer_Model;
            }
        }

        /// <summary>
        /// Css, script elemek a head tagbe
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            // The page head gets the splitter stylesheet and the script file that goes with the
            // InitSplitters snippet built below.
            return new List<OzHtmlHead>
            {
                new OzHtmlHead_CSS("SplitContainer.css")
            ,
                new OzHtmlHead_Script("SplitContainer.js")
            };
        }

        /// <summary>
        /// Splitterek és elemek gyűjteménye
        /// </summary>
        public List<OzGPC> Contents
        {
            get
            {
                // Reads and writes go straight to the model, so the layout is whatever list the
                // model holds; after Dispose it is null.
                return Model.Contents;
            }
            private set
            {
                Model.Contents = value;
            }
        }

        /// <summary>
        /// Kiosztó irányultsága
        /// </summary>
        public OzOrientation Orientation
        {
            get
            {
                // An unset or empty model value reads as Vertical; otherwise the stored nice-name
                // string is turned back into the enum, the reverse of what the setter stores.
                return String.IsNullOrEmpty(Model.Orientation) ? OzOrientation.Vertical : OzA_NiceTypeName.GetEnumFromAttributeName<OzOrientation>(Model.Orientation);
            }
            private set
            {
                Model.Orientation = OzA_NiceTypeName.Get(value);
            }
        }

        /// <summary>
        /// Kiosztó szelep egyedi méretet vett fel más igazodására
        ///     IGy ha átméretezi az ablakot akkor nem fog változni a mérete.
        /// </summary>
        private bool IsCustomRanges
        {
            get
            {
                // InitSplitters passes this to the client as 'True' or 'False'. SetRange, both
                // SetRanges overloads, SetRangesInPixels and a client resize turn it on; only the
                // constructor sets it false.
                return Model.IsCustomRanges;
            }
            set
            {
                Model.IsCustomRanges = value;
            }
        }

        /// <summary>
        /// Szelepek számaa
        /// </summary>
        private int SepCount { get; set; }

        /// <summary>
        /// Vízszintes stílus beállítása
        ///     Megváltoztatja a szeleperk és a kiosztó elemek szélességi méretét
        /// </summary>
        private void SetHorizontalClass()
        {
            // Dispatches on runtime type because separators and panes each have their own
            // SetHorizontal; any other kind of entry is skipped.
            foreach (OzGPC item in Contents)
            {
                if (item is OzGPC_SplitterSeparator)
                    (item as OzGPC_SplitterSeparator).SetHorizontal();
                else if (item is OzGPC_SplitterContent)
                    (item as OzGPC_SplitterContent).SetHorizontal();
            }
        }

        /// <summary>
        /// Függőleges stílus beállítása
        ///     Megváltoztatja a szelepek és kiosztó elemek magassági méretét
        /// </summary>
        private void SetVerticalClass()
        {
            // Mirror of SetHorizontalClass: in vertical layout the children are sized by width
            // instead of height.
            foreach (OzGPC item in Contents)
            {
                if (item is OzGPC_SplitterSeparator)
                    (item as OzGPC_SplitterSeparator).SetVertical();
                else if (item is OzGPC_SplitterContent)
                    (item as OzGPC_SplitterContent).SetVertical();
            }
        }

        /// <summary>
        /// Splitter orientációjának beállítása.
        ///     Vízszintes vagy függőleges
        /// </summary>
        /// <param name="orientation">Splitter orientációja</param>
        public void ChangeOrientation(OzOrientation orientation)
        {
            // The model value is written first, so the Orientation getter and the next
            // InitSplitters call see the new direction.
            Orientation = orientation;
            string imgSource = String.Empty;
            // Horizontal stacks panes top to bottom, with children sized by height. Vertical
            // places them side by side, with children sized by width. For any other value
            // imgSource stays empty and the classes are left unchanged.
            switch (orientation)
            {
                case OzOrientation.Horizontal:
                    imgSource = "Images/splitHorizontal.png";
                    Class = "splitter splitter-horizontal";
                    SetHorizontalClass();
                    break;
                case OzOrientation.Vertical:
                    imgSource = "Images/splitVertical.png";
                    Class = "splitter";
                    SetVerticalClass();
                    break;
            }
            // Every separator gets this direction's grip image, which replaces any image set
            // earlier through SetSeparatorImage.
            foreach (OzGPC item in Contents)
            {
                OzGPC_SplitterSeparator separator = item as OzGPC_SplitterSeparator;
                if (separator != null)
                    separator.ImgSource = imgSource;
            }
        }


        /// <summary>
        /// Gpc elem hozzáadása
        /// </summary>
        /// <param name="index">Szelep index</param>
        /// <param name="content">Megjelenítendő elem</param>
        public void SetContent(int index, OzGPC content)
        {
            // Index is the 1-based pane number, and pane k is at entry 2k-2, so index 1 hits entry
            // 0 and index 3 hits entry 4. An index of 0 or less is ignored.
            if (Contents.Capacity > 2 * index - 2 && index > 0)
            {
                OzGPC_SplitterContent item = Contents[2 * index - 2] as OzGPC_SplitterContent;
                // The old content is disposed, under a lock on that object, only when it is a
                // different object; passing the current content again keeps it alive.
                if (item.Content != null && !ReferenceEquals(item.Content, content))
                {
                    lock (item.Content)
                    {
                        item.Content.Dispose();
                        item.Content = null;
                    }
                }
                // A null content leaves the pane empty once any old content has been disposed.
                item.Content = content;
            }
        }

        public OzGPC GetContent(int index)
        {
            // Returns null when the index fails the same guard that SetContent uses.
            if (Contents.Capacity > 2 * index - 2 && index > 0)
            {
                return ((OzGPC_SplitterContent)Contents[2 * index - 2]).Content;
            }
            return null;
        }

        /// <summary>
        /// FONTOS a.m. metódus felüldefiniálása
        /// Működéshez szükséges, hogy betöltődjön a webpageon
        /// </summary>
        /// <param name="r">Http kérelem</param>
        public override void IndexB(OzHttpRequestParams r)
        {
            // InitSplitters brings the OnLoad snippet up to date on each request before the base
            // handler runs.
            InitSplitters();
            base.IndexB(r);
        }

        /// <summary>
        /// Splitter azonosító és orientáció megadása, ezzel inicializálódik meg a splitter, mielőtt betöltődne a weboldal
        /// </summary>
        protected virtual void InitSplitters()
        {
            // Example: ID 'sp1', Vertical orientation and no custom ranges give
            // InitSplitters('sp1', <nice name of Vertical>, 'False'); the middle value is whatever
            // OzA_NiceTypeName returns for the enum.
            string script = " InitSplitters('" + ID + "', '" + OzA_NiceTypeName.Get(Orientation) + "', '" + IsCustomRanges.ToString() + "');";
            // The onload field remembers the snippet added last time. A changed snippet replaces
            // the old text inside OnLoad rather than piling up, and an unchanged one is not added
            // again.
            if (onload != script)
            {
                if (onload != null)
                    OnLoad = OnLoad.Replace(onload, script);
                else
                    OnLoad += script;
                onload = script;
            }
        }

        /// <summary>
        /// Kliens oldai akció reakció:
        ///     - Szelep milyen pozícióba lett mozgatva
        ///     - Ekkor a szepereknek inkrementálni/dekrementálni a méretét 
        /// </summary>
        /// <param name="request">Http kérelem</param>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            // Only the OnResize client action is handled; any other request is ignored.
            if (request.RequestParamList.ContainsKey("ca") && request.RequestParamList["ca"] == "OnResize")
            {
                // Each key of the form indexN carries the new percentage for one pane.
                IEnumerable<KeyValuePair<string, string>> indexes = request.RequestParamList.Where(r => r.Key.StartsWith("index"));
                try
                {
                    foreach (KeyValuePair<string, string> item in indexes)
                    {
                        int index;
                        // Removing the five characters of 'index' leaves N, which here counts
                        // panes from 0: index0 updates entry 0 and index2 updates entry 4.
                        // Example: index1=35 sets the second pane's Range to '35%'.
                        if (int.TryParse(item.Key.Remove(0, 5), out index))
                        {
                            ((OzGPC_SplitterContent)Contents[2 * index]).Range = item.Value + "%";
                        }
                    }
                    // This is reached only if no entry threw. The empty catch swallows a failing
                    // entry, so panes updated before it keep their values and IsCustomRanges is
                    // not set.
                    IsCustomRanges = true;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Méretarány beállítása
        /// </summary>
        /// <param name="index">Szelep pozíciója</param>
        /// <param name="range">Kiosztó elem méretaránya</param>
        public void SetRange(int index, string range)
        {
            ((OzGPC_SplitterContent)Contents[2 * index - 2]).Range = range;
            // The range string goes verbatim into the pane's height or width, for example '30%' or
            // '200px'.
            IsCustomRanges = true;
        }

        /// <summary>
        /// Méretarány beállítása
        /// </summary>
        /// <param name="index">Szelep pozíciója</param>
        /// <param name="range">Méretarány szám</param>
        public void SetRangeInPercent(int index, int range)
        {
            // Example: index 2 and range 40 give the second pane '40% !important'. Unlike
            // SetRange, this leaves IsCustomRanges untouched.
            if (Contents.Capacity > 2 * index - 2 && index > 0)
            {
                ((OzGPC_SplitterContent)Contents[2 * index - 2]).Range = range.ToString() + "% !important";
            }
        }

        /// <summary>
        /// Minimális méret beállítása
        /// </summary>
        /// <param name="index">Szelep pozíciója</param>
        /// <param name="minRange">Minimális méret</param>
        public void SetMinRange(int index, int minRange)
        {
            // The minimum becomes a px min-height or min-width, depending on the pane's current
            // orientation class.
            if (Contents.Capacity > 2 * index - 2 && index > 0)
            {
                ((OzGPC_SplitterContent)Contents[2 * index - 2]).MinRange = minRange;
            }
        }

        public bool SetRanges(int[] ranges, bool isRefresh = true)
        {
            // Requires exactly one value per pane, summing to 100; otherwise nothing changes and
            // false is returned. Example: with two separators, {20, 50, 30} become '20%', '50%'
            // and '30%' on entries 0, 2 and 4.
            if (ranges.Length != SepCount + 1 || ranges.Sum() != 100)
            {
                return false;
            }

            for (int i = 0; i < ranges.Length; i++)
            {
                int index = 2 * i;
                if (index < Contents.Count)
                {
                    ((OzGPC_SplitterContent)Contents[index]).Range = ranges[i] + "%";
                }
            }

            IsCustomRanges = true;

            // Passing isRefresh false lets a caller change several things and refresh once.
            if (isRefresh)
                Refresh();

            return true;
        }

        public bool SetRanges(params string[] ranges)
        {
            // Fewer values than panes are accepted, and only the first ranges.Length panes are
            // set, in order. Too many values return false with nothing changed.
            if (ranges.Length >= Contents.Count || ranges.Length > SepCount + 1)
            {
                return false;
            }
            bool wasChanged = false;
            for (int i = 0; i < ranges.Length; i++)
            {
                OzGPC_SplitterContent content = (OzGPC_SplitterContent)Contents[2 * i];
                // Refresh runs only when at least one Range string actually differed, but every
                // accepted call sets IsCustomRanges.
                if (content.Range != ranges[i])
                {
                    content.Range = ranges[i];
                    wasChanged = true;
                }
            }
            IsCustomRanges = true;
            if (wasChanged)
                Refresh();
           
            return true;
        }

        public bool SetRangesInPixels(params int[] ranges)
        {
            // Non-negative values fix a pane in pixels and are summed. Negative values, and panes
            // beyond the end of the array, share what is left equally.
            int minPixelsSum = 0;
            int minPixelsCount = 0;

            for (int i = 0; i < ranges.Length; i++)
            {
                if (ranges[i] >= 0)
                {
                    ((OzGPC_SplitterContent)Contents[2 * i]).RangeInPixels = ranges[i];
                    minPixelsSum += ranges[i];
                    minPixelsCount++;
                }
            }
            for (int i = 0; i < SepCount + 1; i++)
            {
                // Example: with one separator, {250} gives pane 1 '250px' and pane 2 'calc((100% -
                // 250px)/1);'; with {-1, 250} the two panes swap roles.
                if (i < ranges.Length && ranges[i] < 0 || i >= ranges.Length)
                {
                    ((OzGPC_SplitterContent)Contents[2 * i]).Range = "calc((100% - " + minPixelsSum.ToString() + "px)/" + (SepCount + 1 - minPixelsCount).ToString() + ");";
                }
            }

            IsCustomRanges = true;
            // Unlike the int[] SetRanges, this always refreshes and always returns true.
            Refresh();
            return true;
        }


        /// <summary>
        /// Splitter méretének megadása
        /// </summary>
        /// <param name="index">Splitter pozíció</param>
        /// <param name="size">Méret pixelben</param>
        public void SetSeparatorSize(int index, int size)
        {
            // Separator k is at entry 2k-1; the extra Count check returns early for an entry not
            // in the list.
            if (Contents.Capacity > 2 * index && index > 0)
            {
                int sep = 2 * index - 1;
                
                if (sep >= Contents.Count)
                {
                    return;
                }
                ((OzGPC_SplitterSeparator)Contents[sep]).SeparatorSize = size;
            }
        }

        /// <summary>
        /// Splitter színének beállítása
        /// </summary>
        /// <param name="index">Splitter pozíció</param>
        /// <param name="color">Szín</param>
        public void SetSeparatorColor(int index, OzLinearGradient color)
        {
            // Uses the same 1-based separator mapping; the gradient becomes the separator's CSS
            // background.
            if (Contents.Capacity > 2 * index && index > 0)
            {
                ((OzGPC_SplitterSeparator)Contents[2 * index - 1]).SeparatorColor = color;
            }
        }

        /// <summary>
        /// Takes a raw CSS background string instead of a gradient object.
        /// </summary>
        public void SetSeparatorColor(int index, string colorStr)
        {
            if (Contents.Capacity > 2 * index && index > 0)
            {
                ((OzGPC_SplitterSeparator)Contents[2 * index - 1]).SeparatorColorStr = colorStr;
            }
        }

        /// <summary>
        /// Splitter kép beállítása
        /// </summary>
        /// <param name="index">Gpc indexe</param>
        /// <param name="imgSource">Kép url-je</param>
        public void SetSeparatorImage(int index, string imgSource)
        {
            // A later ChangeOrientation replaces this image with the direction's default one.
            if (Contents.Capacity > 2 * index && index > 0)
            {
                ((OzGPC_SplitterSeparator)Contents[2 * index - 1]).ImgSource = imgSource;
            }
        }

        /// <summary>
        /// Splitter láthatóságának beállítása
        /// </summary>
        /// <param name="index">Splitter pozíciója</param>
        /// <param name="visibility">Láthatóság</param>
        public void SetSeparatorVisibility(int index, BoxVisibility visibility, bool isRefresh = false)
        {
            if (Contents.Capacity > 2 * index && index > 0)
            {
                OzGPC split = Contents[2 * index - 1];
                ((OzGPC_SplitterSeparator)split).SeparatorVisibility = visibility;
                // Without isRefresh the visibility is only stored in the CSS model; with it,
                // RefreshStyle is called on that one separator, not on the whole container.
                if (isRefresh)
                    split.RefreshStyle();
            }
        }

        /// <summary>
        /// Splitter lekérése
        /// </summary>
        /// <param name="index">Splitter indexe</param>
        /// <returns>Elem</returns>
        public OzGPC GetSeparator(int index)
        {
            // Returns separator k (entry 2k-1) as a plain OzGPC, or null when the guard fails.
            if (Contents.Capacity > 2 * index && index > 0)
            {
                return Contents[2 * index - 1];
            }
            return null;
        }

        /// <summary>
        /// Defaults to one separator and two panes, stacked top to bottom.
        /// </summary>
        public OzGPC_SplitContainer()
            : this(1, OzOrientation.Horizontal)
        {

        }

        /// <summary>
        /// Panes one above the other.
        /// </summary>
        public OzGPC_SplitContainer(int sepCount)
            : this(sepCount, OzOrientation.Horizontal)
        {
        }

        public OzGPC_SplitContainer(int sepCount, OzOrientation orientation)
        {
            IsCustomRanges = false;
            SepCount = sepCount;
            // Adds a pane, then one separator and one pane per sepCount, so sepCount 2 yields
            // pane, sep, pane, sep, pane.
            Contents = new List<OzGPC>(sepCount + 1)
            {
                new OzGPC_SplitterContent()
            };
            for (int i = 0; i < sepCount; i++)
            {
                Contents.Add(new OzGPC_SplitterSeparator());
                Contents.Add(new OzGPC_SplitterContent());
            }
            
            // The children have no orientation class yet, so their size setters have applied
            // nothing; this call gives each one its class and sizes.
            ChangeOrientation(orientation);
        }

        /// <summary>
        /// Felszabadítás
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;
            lock (SYNC)
            {
                // Checked again under SYNC so that two concurrent Dispose calls dispose the
                // children only once.
                if (IsDisposed)
                    return;
                if (Contents != null)
                {
                    foreach (var item in Contents)
                    {
                        item.Dispose();
                    }

                    // Children are disposed before the list is cleared, and Contents is left null
                    // afterwards.
                    Contents.Clear();
                    Contents = null;
                }
               
                
                base.Dispose();
            }
        }

        /// <summary>
        /// The InitSplitters snippet last added to OnLoad; null until the first render.
        /// </summary>
        string onload;
    }
}
