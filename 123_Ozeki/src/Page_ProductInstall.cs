/*
 * Shows products in a strip of five containers: the main product, a neighbour on each side, and an
 * outer slot beyond each neighbour. A request carrying ProductID fills all five from the list a
 * subclass supplies and sets an onload call with the product's index and the list length. The
 * arrows and neighbour containers are wired to client-side click and hover functions. When the
 * client reports an OnPrevious or OnNext action, OzProductForGaleryStack slides every container's
 * content by one slot and a fresh page enters at one end. _displayedProduct is shared state: a
 * request for the product already shown is skipped, and each client action clears it so the next
 * request rebuilds the strip.
 */
using System;
using System.Collections.Generic;
using Ozeki.Common;
using Ozeki.Gui.PageGen;
using System.Web;
using System.Linq;
using Ozeki.Ext.Installer;
using Ozeki.Orih.Structures;
using Ozeki.Gui;
using Ozeki.Common.Canvas;


namespace Ozeki
{
    /// <summary>
    /// The base versions of GetItems and GetPage return an empty list and an empty OzGPC, so a
    /// subclass must override both for anything to appear.
    /// </summary>
    public class Page_ProductInstall : OzGPC_List
    {
        /// <summary>
        /// Name of the request parameter that carries the ID of the product to show.
        /// </summary>
        public const string ProductID = "ProductID";

        /// <summary>
        /// Holds the five containers in left-to-right order, so shifting contents along its array
        /// moves the whole strip by one place.
        /// </summary>
        private OzProductForGaleryStack _productStack;
        private OzManagedItem _displayedProduct;
        private OzGPC_Container _mainGpc;
        private OzGPC_Container _previousGpc;
        private OzGPC_Container _nextGpc;
        /// <summary>
        /// The outer slots hold the item two places from the main one; where that item does not
        /// exist, they hold another page of the displayed product.
        /// </summary>
        private OzGPC_Container _unPreviousGpc;
        private OzGPC_Container _unNextGpc;
        private OzGPC_Image _arrowLeft;
        private OzGPC_Image _arrowRight;

        /// <summary>
        /// Containers must exist before IDs are set, and the arrows must be built before
        /// initJSFunctions attaches click handlers to them, otherwise that step would hit null
        /// fields. Containers are added in the same left-to-right order that the stack receives.
        /// </summary>
        public Page_ProductInstall()
        {
            _mainGpc = new OzGPC_Container();
            _unPreviousGpc = new OzGPC_Container();
            _previousGpc = new OzGPC_Container();
            _unNextGpc = new OzGPC_Container();
            _nextGpc = new OzGPC_Container();

            initIDsAndClasses();
            initArrows();
            initJSFunctions();
            Add(OzGPC_InstallationDialog.CreateInstance());

            Add(_unPreviousGpc);
            Add(_previousGpc);
            Add(_mainGpc);            
            Add(_nextGpc);
            Add(_unNextGpc);
            Add(_arrowLeft);
            Add(_arrowRight);

            _productStack = new OzProductForGaleryStack(_unPreviousGpc, _previousGpc, _mainGpc, _nextGpc, _unNextGpc);
        }

        /// <summary>
        /// Fills the left outer slot after every content shifts one place right, which drops what
        /// the right outer slot held. With prIdx 5 the item at 3 enters; with prIdx 1 the index 1-2
        /// is negative, so the item at 1 itself is used. A prIdx outside the list makes ElementAt
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        private void AddFirstItem(int productIndex)
        {
            var items = GetItems();
            OzManagedItem unPrevious;
            if (productIndex - 2 >= 0)
            {
                unPrevious = items.ElementAt(productIndex - 2);
            }
            else
            {
                unPrevious = items.ElementAt(productIndex);
            }

            var unPreviousPage = GetPage(unPrevious);
            unPreviousPage.AddClass("unPrevious");
            // The returned container is the left outer one, so its ID is "unPrevious" and
            // setNeighbourVisiblity adds no class to it.
            OzGPC_Container container = _productStack.AddFistItem(unPreviousPage);
            setNeighbourVisiblity(container);
            container.Refresh();
        }

        /// <summary>
        /// Mirror of AddFirstItem: contents shift one place left and the item two places after
        /// productIndex enters the right outer slot. With 5 items and prIdx 3, 3+2 is not below 5,
        /// so the item at 3 is used instead.
        /// </summary>
        private void AddLastItem(int productIndex)
        {
            var items = GetItems();

            OzManagedItem unNext;
            if (productIndex + 2 < items.Count)
            {
                unNext = items.ElementAt(productIndex + 2);
            }
            else
            {
                unNext = items.ElementAt(productIndex);
            }
            var unNextPage = GetPage(unNext);
            unNextPage.AddClass("unNext");
            OzGPC_Container container = _productStack.AddLastItem(unNextPage);
            setNeighbourVisiblity(container);
            container.Refresh();
        }

        /// <summary>
        /// IsDisposed is tested once without the lock for a cheap early return and again under
        /// SYNC, so two concurrent callers cannot both dispose the containers. The fields are
        /// nulled before base.Dispose runs.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                if (_mainGpc != null)
                {
                    _mainGpc.Dispose();
                    _mainGpc = null;
                }

                if (_previousGpc != null)
                {
                    _previousGpc.Dispose();
                    _previousGpc = null;
                }

                if (_nextGpc != null)
                {
                    _nextGpc.Dispose();
                    _nextGpc = null;
                }

                if (_unPreviousGpc != null)
                {
                    _unPreviousGpc.Dispose();
                    _unPreviousGpc = null;
                }

                if (_unNextGpc != null)
                {
                    _unNextGpc.Dispose();
                    _unNextGpc = null;
                }

                base.Dispose();
            }
        }

        /// <summary>
        /// The request needs both "ca" and an integer "prIdx"; if either is missing or does not
        /// parse, nothing changes and no script is sent.
        /// </summary>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            var requestList = request.RequestParamList;
            if (!requestList.TryGetValue("ca", out string action))
            {
                return;
            }
            if (!requestList.TryGetValue("prIdx", out string prIdx))
            {
                return;
            }
            if (!int.TryParse(prIdx, out int productIndex))
            {
                return;
            }
            // Clearing this makes the next IndexB call with the same ProductID rebuild every
            // container instead of skipping as a repeat. It is cleared for unrecognised actions
            // too.
            _displayedProduct = null;
            switch (action)
            {
                case "OnPrevious":
                    AddFirstItem(productIndex);
                    break;
                case "OnNext":
                    AddLastItem(productIndex);
                    break;
            }
            // Queued whatever the action was, including one the switch ignored; the browser runs
            // repeatTransitionIfDoubleClicked on its next animation frame.
            request.Response.ExecuteInCurrentResponse("requestAnimationFrame(repeatTransitionIfDoubleClicked);");
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            // The page's stylesheets and scripts are appended after the entries the base list
            // already holds.
            List<OzHtmlHead> elements = base.HeadElements();
            elements.Add(new OzHtmlHead_CSS("Animation.css"));
            elements.Add(new OzHtmlHead_CSS("ProductInstall.css"));

            elements.Add(new OzHtmlHead_Script("AnimationAction.js"));
            elements.Add(new OzHtmlHead_Script("AnimationAction__ClickEvents.js"));
            elements.Add(new OzHtmlHead_Script("AnimationAction__AnimatePages.js"));
            elements.Add(new OzHtmlHead_Script("AnimationAction__MoveContents.js"));
            elements.Add(new OzHtmlHead_Script("AnimationAction__RestorePages.js"));
            elements.Add(new OzHtmlHead_Script("HoverAction.js"));

            return elements;
        }

        /// <summary>
        /// The onload call and the class removal are set before base.IndexB runs. If ProductID
        /// names no item in the list, loading still reports success with index -1, giving for
        /// example DistortActionOnload(-1,7) for seven items.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            if(tryLoadContent(r, out int productIndex, out int productsCount))
            {
                OnLoad = $"DistortActionOnload({productIndex},{productsCount});";
                RemoveClass("onload");
            }
            base.IndexB(r);
        }

        /// <summary>
        /// Returns false, leaving both outputs at -1, when the request has no ProductID or asks for
        /// the product already displayed. Otherwise the outputs come from selectProduct.
        /// </summary>
        private bool tryLoadContent(OzHttpRequestParams r, out int productIndex, out int productsCount)
        {
            productIndex = -1;
            productsCount = -1;
            if(!r.RequestParamList.ContainsKey(ProductID))
            {
                return false;
            }
            string productID = r.RequestParamList[ProductID];
            if (_displayedProduct != null && _displayedProduct.ID == productID)
            {
                return false;
            }
            selectProduct(productID, out productIndex, out productsCount);
            return true;
        }

        private void setNextContent(OzManagedItem product, string cssClass)
        {
            setContent(_nextGpc, product, cssClass);
        }

        private void setUnNextContent(OzManagedItem product, string cssClass)
        {
            setContent(_unNextGpc, product, cssClass);
        }

        private void setPreviousContent(OzManagedItem product, string cssClass)
        {
            setContent(_previousGpc, product, cssClass);
        }

        private void setUnPreviousContent(OzManagedItem product, string cssClass)
        {
            setContent(_unPreviousGpc, product, cssClass);
        }

        /// <summary>
        /// If GetPage returns null, the container keeps its old content. Otherwise the old content
        /// is disposed before it is replaced. Every GetPage shown here builds a new page, so a
        /// product shown in several containers has a separate page in each, and disposing one page
        /// leaves the others intact.
        /// </summary>
        private void setContent(OzGPC_Container container, OzManagedItem product, string contentCssClass)
        {
            var page = GetPage(product);
            if(page == null)
            {
                return;
            }
            disposeContentIfNotNull(container);
            container.Content = page;
            setNeighbourVisiblity(container);
            container.Content.AddClass(contentCssClass);
            container.Refresh();
        }

        /// <summary>
        /// CSSUpdate pushes the changed style after the value is set. The arrows get 0.1 at an end
        /// of the list and 0.5 otherwise.
        /// </summary>
        private void setOpacity(OzGPC gpc, double opacity)
        {
            gpc.CSS.Color.Opacity = opacity;
            gpc.CSSUpdate();
        }

        /// <summary>
        /// Disposes the content but leaves it assigned; every caller assigns new content straight
        /// afterwards.
        /// </summary>
        private void disposeContentIfNotNull(OzGPC_Container container)
        {
            if(container == null || container.Content == null)
            {
                return;
            }
            container.Content.Dispose();
        }

        /// <summary>
        /// The two outer containers are recognised by the IDs set in initIDsAndClasses, so those
        /// strings must stay in step with this check.
        /// </summary>
        private void setNeighbourVisiblity(OzGPC_Container container)
        {
            if(container.ID == "unPrevious" || container.ID == "unNext")
            {
                return;
            }
            container.Content.AddClass("neighbour");
            container.AddClass("neighbour");
        }

        /// <summary>
        /// Reads the list fresh on each call. Find takes the first item with a matching ID. When
        /// nothing matches, the index is -1, _displayedProduct becomes null and the containers keep
        /// their old contents.
        /// </summary>
        private void selectProduct(string productID, out int productIndex, out int productsCount)
        {
            var items = GetItems();
            productsCount = items.Count;
            _displayedProduct = items.Find(x => x.ID == productID);
            productIndex = items.IndexOf(_displayedProduct);
            if(_displayedProduct == null)
            {
                return;
            }
            setMainContent(_displayedProduct);

            setNeightbourContents(productIndex, items);          
        }

        /// <summary>
        /// Unlike setContent, this assigns whatever GetPage returns without checking for null.
        /// </summary>
        private void setMainContent(OzManagedItem item)
        {
            disposeContentIfNotNull(_mainGpc);
            _mainGpc.Content = GetPage(item);
            _mainGpc.Refresh();
        }

        private void setNeightbourContents(int displayedItemIndex, List<OzManagedItem> items)
        {
            setPreviousProduct(displayedItemIndex, items);
            setNextProduct(displayedItemIndex, items);
        }

        /// <summary>
        /// Example with items A, B, C, D. At index 0, both left containers show A, the previous one
        /// under "leftInvisible", and the left arrow drops to 0.1. At index 1, previous shows A and
        /// the outer slot shows B, because 1-2 is negative. At index 3, previous shows C and the
        /// outer slot shows B.
        /// </summary>
        private void setPreviousProduct(int displayedItemIndex, List<OzManagedItem> items)
        {
            if(displayedItemIndex == 0)
            {
                setPreviousContent(_displayedProduct, "leftInvisible");
                setUnPreviousContent(_displayedProduct, "unPrevious");
                setOpacity(_arrowLeft, 0.1);
                return;
            }           
            var previousItem = items.ElementAt(displayedItemIndex - 1);
            setPreviousContent(previousItem, "leftProduct");
            setOpacity(_arrowLeft, 0.5);

            if (displayedItemIndex - 2 >= 0)
            {
                var unPreviousItem = items.ElementAt(displayedItemIndex - 2);
                setUnPreviousContent(unPreviousItem, "unPrevious");
            }
            else
            {
                setUnPreviousContent(_displayedProduct, "unPrevious");
            }
        }

        /// <summary>
        /// Example with items A, B, C, D. At index 3, the last item, both right containers show D
        /// and the right arrow drops to 0.1. At index 2, next shows D and the outer slot shows C,
        /// because 2+2 exceeds 3. With a single item, both this method and setPreviousProduct take
        /// their end branch.
        /// </summary>
        private void setNextProduct(int displayedItemIndex, List<OzManagedItem> items)
        {
            if (displayedItemIndex == items.Count - 1)
            {
                setNextContent(_displayedProduct, "rightInvisible");
                setUnNextContent(_displayedProduct, "unNext");
                setOpacity(_arrowRight, 0.1);
                return;
            }

            var nextItem = items.ElementAt(displayedItemIndex + 1);
            setNextContent(nextItem, "rightProduct");
            setOpacity(_arrowRight, 0.5);
            if (displayedItemIndex + 2 <= items.Count - 1)
            {
                var unNextItem = items.ElementAt(displayedItemIndex + 2);
                setUnNextContent(unNextItem, "unNext");
            }
            else
            {
                setUnNextContent(_displayedProduct, "unNext");
            }
        }

        protected virtual List<OzManagedItem> GetItems()
        {
            return new List<OzManagedItem>();
        }

        protected virtual OzGPC GetPage(OzManagedItem item)
        {
            return new OzGPC();
        }

        /// <summary>
        /// Arrows are embedded PNGs inlined as base64 data URIs; an arrow whose PNG is not
        /// embedded is named by its file, as the program's other images are.
        /// </summary>
        private void initArrows()
        {
            OzEmbeddedResource resourceLeft;
            OzEmbeddedResourceManager.Instance.TryGetResource("OzArrowLeft.png", out resourceLeft);
            byte[] imageBytesLeft = resourceLeft?.Decompress();
            // When the resource is missing or does not decompress to bytes, resourceLeft or the
            // decompressed array is null, so the plain file name is used.
            _arrowLeft = new OzGPC_Image(imageBytesLeft == null ? "OzArrowLeft.png" : "data:image/png;base64, " + Convert.ToBase64String(imageBytesLeft));

            _arrowLeft.ID = "arrowLeft";
            _arrowLeft.AddClass("arrowLeft");

            OzEmbeddedResource resourceRight;
            OzEmbeddedResourceManager.Instance.TryGetResource("OzArrowRight.png", out resourceRight);
            byte[] imageBytesRight = resourceRight?.Decompress();
            _arrowRight = new OzGPC_Image(imageBytesRight == null ? "OzArrowRight.png" : "data:image/png;base64, " + Convert.ToBase64String(imageBytesRight));

            _arrowRight.ID = "arrowRight";
            _arrowRight.AddClass("arrowRight");
        }

        /// <summary>
        /// The "onload" class added here is removed by IndexB once a product has been loaded.
        /// </summary>
        private void initIDsAndClasses()
        {
            _unPreviousGpc.ID = "unPrevious";
            _previousGpc.ID = "previous";
            _unNextGpc.ID = "unNext";
            _nextGpc.ID = "next";
            
            _mainGpc.ID = "container";            
            _mainGpc.AddClass("containerMain");

            Orientation = OzListItemType.Vertical;
            this.ID = "productsPage";
            AddClass("ProductsPage");
            AddClass("onload");
        }

        /// <summary>
        /// A click anywhere on the page runs checkDoubleClick. The main container's OnLoad is
        /// appended to with +=, so any script it already held is kept.
        /// </summary>
        private void initJSFunctions()
        {
            initPreviousScripts();

            initNextScripts();

            initArrowLeftScripts();

            initArrowRightScripts();

            JS.Script.InitScript(OzScriptType.OnClick);
            JS.Script.OnClick.Function = new OzJSFunction("checkDoubleClick()");

            _mainGpc.OnLoad += "setContainerDeatilsVisible();";
        }

        /// <summary>
        /// The left arrow's click handler calls the same function, so clicking the previous
        /// container and clicking the arrow behave alike.
        /// </summary>
        private void initPreviousScripts()
        {
            _previousGpc.JS.Script.InitScript(OzScriptType.OnClick);
            _previousGpc.JS.Script.OnClick.Function = new OzJSFunction("clickPreviousDistortAction();");
            _previousGpc.JS.Script.InitScript(OzScriptType.OnMouseEnter);
            _previousGpc.JS.Script.OnMouseEnter.Function = new OzJSFunction("hoverPrevious()");
            _previousGpc.JS.Script.InitScript(OzScriptType.OnMouseLeave);
            _previousGpc.JS.Script.OnMouseLeave.Function = new OzJSFunction("removeHoverPrevious()");
        }

        private void initNextScripts()
        {
            _nextGpc.JS.Script.InitScript(OzScriptType.OnClick);
            _nextGpc.JS.Script.OnClick.Function = new OzJSFunction("clickNextDistortAction();");
            _nextGpc.JS.Script.InitScript(OzScriptType.OnMouseEnter);
            _nextGpc.JS.Script.OnMouseEnter.Function = new OzJSFunction("hoverNext()");
            _nextGpc.JS.Script.InitScript(OzScriptType.OnMouseLeave);
            _nextGpc.JS.Script.OnMouseLeave.Function = new OzJSFunction("removeHoverNext()");
        }

        private void initArrowLeftScripts()
        {
            _arrowLeft.JS.Script.InitScript(OzScriptType.OnClick);
            _arrowLeft.JS.Script.OnClick.Function = new OzJSFunction("clickPreviousDistortAction();");
        }

        private void initArrowRightScripts()
        {
            _arrowRight.JS.Script.InitScript(OzScriptType.OnClick);
            _arrowRight.JS.Script.OnClick.Function = new OzJSFunction("clickNextDistortAction();");
        }
    }

    /// <summary>
    /// Only moves Content references between containers; each container keeps its own ID and
    /// classes, while classes added to a page travel with that page.
    /// </summary>
    public class OzProductForGaleryStack
    {
        private OzGPC_Container[] _containers;

        public OzProductForGaleryStack(params OzGPC_Container[] containers)
        {
            _containers = containers;
        }

        /// <summary>
        /// Goes forward so each slot reads its right neighbour before that neighbour is
        /// overwritten: [a,b,c,d,e] plus f becomes [b,c,d,e,f]. An empty array makes the final
        /// index -1 and throws IndexOutOfRangeException.
        /// </summary>
        public OzGPC_Container AddLastItem(OzGPC content)
        {
            int length = _containers.Length;
            for (int i = 0; i < length - 1; i++)
            {
                _containers[i].Content = _containers[i + 1].Content;
            }

            _containers[length - 1].Content = content;
            return _containers[length - 1];
        }

        /// <summary>
        /// Goes backward for the same reason: [a,b,c,d,e] plus x becomes [x,a,b,c,d], and e is no
        /// longer held by any slot.
        /// </summary>
        public OzGPC_Container AddFistItem(OzGPC content)
        {
            for (int i = _containers.Length - 1; i > 0; i--)
            {
                _containers[i].Content = _containers[i - 1].Content;
            }

            _containers[0].Content = content;
            return _containers[0];
        }
    }

    public class Page_ProductInstallV1 : Page_ProductInstall
    {
        public const string PageName = "ProductInstall";

        protected override List<OzManagedItem> GetItems()
        {
            // Hidden products are left out, so indexes sent to and from the client count only
            // visible products.
            return OzStoreClientManager.Instance.GetProducts().Where(x => !x.ProductHeader.IsHidden).Cast<OzManagedItem>().ToList();
        }

        protected override OzGPC GetPage(OzManagedItem item)
        {
            var product = item as OzProduct;
            if (product == null)
            {
                return new OzGPC();
            }
            return getProductInstallPage(product);
        }

        /// <summary>
        /// A product without an InstallPageURL, whether null or empty, gets the V1 page; any other
        /// product gets V2.
        /// </summary>
        private OzGPC getProductInstallPage(OzProduct product)
        {
            if(string.IsNullOrEmpty(product.ProductHeader.InstallPageURL))
            {
                return new OzGPC_ProductInstallPageV1(product);
            }
            return new OzGPC_ProductInstallPageV2(product);
        }
    }

    public class Page_ProductInstallV2 : Page_ProductInstall
    {
        public const string PageName = "ProductOnStoreServer";

        protected override List<OzManagedItem> GetItems()
        {
            // Keeps the order GetProductInfosOrdered returns and drops items whose Name is exactly
            // "OzekiInstaller". Cast throws InvalidCastException if an element is not an
            // OzManagedItem.
            return OzStoreClientManager.Instance.GetProductInfosOrdered().Where(x => x.Name != "OzekiInstaller").Cast<OzManagedItem>().ToList();
        }

        protected override OzGPC GetPage(OzManagedItem item)
        {
            var product = item as OzProductInfoOnStoreServer;
            if(product == null)
            {
                return new OzGPC();
            }
            return new OzGPC_ProductInstallPageV2(product);
        }
    }
}
