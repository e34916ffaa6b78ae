/*
 * A base page for testing a connection: a subclass supplies the test input box, which is created
 * on the first render. Results are shown through a shared result container. CreateResultContainer
 * creates the container once, and on every call builds a new success row and error list. The Show
 * and Clear methods then swap which of these the container displays, and until
 * CreateResultContainer runs they have no effect.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public abstract class OzGPC_TestDevice : OzGPC_List
    {
        private OzGPC_Image _greenImg;
        private OzGPC_Image _redImg;
        OzC _device;
        protected OzGPC_Logviewer LogViewer { get; private set; }
        protected OzGPC_Container ResultContainer { get; set; }
        /// <summary>
        /// Holds the subclass's test input box and is added in the constructor as the first item of
        /// this list.
        /// </summary>
        protected OzGPC_Container TestComponentContainer;
        protected OzGPC_List SuccessList { get; set; }
        protected OzGPC_List ErrorList { get;  set; }
        protected OzGPC_Label ErrorLabel { get; set; }
        protected OzGPC_Label DateLabel { get; set; }

        protected override List<OzHtmlHead> HeadElements()
        {
            var headElements = base.HeadElements();
            headElements.Add(new OzHtmlHead_CSS("TestDevice.css"));

            return headElements;
        }

        public OzGPC_TestDevice(OzC device)
        {
            // Items stack vertically with no gap, and the page fills its parent at 100% width and
            // height.
            Orientation = OzListItemType.Vertical;
            ItemDistance = "0";
            _device = device;
            

            CSS.Box.Width = "100%";
            CSS.Box.Height = "100%";
            CSSUpdate();

            TestComponentContainer = new OzGPC_Container();
            Add(TestComponentContainer);
        }

        public override void IndexB(OzHttpRequestParams r = null)
        {
            // Created here rather than in the base constructor, so the abstract CreateTestInputBox
            // runs only after the subclass constructor has finished.
            if (TestComponentContainer.Content == null)
            {
                TestComponentContainer.Content = CreateTestInputBox();
                TestComponentContainer.Refresh();
            }
            base.IndexB(r);
        }

        protected abstract OzGPC CreateTestInputBox();

        protected void CreateResultContainer()
        {
            if (ResultContainer == null)
            {
                ResultContainer = new OzGPC_Container();
                ResultContainer.CSS.Box.MarginBottom = "18px";
                ResultContainer.CSSUpdate();
            }
            createSuccessLabel();
            createErrorLabel();
        }

        private void createSuccessLabel()
        {
            _greenImg = new OzGPC_Image("green_connected.png");
            _greenImg.Class += " ConnectedImageSize";
            DateLabel = new OzGPC_Label();
            OzGPC_Label connectSuccessLabel = new OzGPC_Label("Success. Your connection is working.");
            SuccessList = new OzGPC_List();
            SuccessList.Orientation = OzListItemType.Horizontal;
            SuccessList.ItemDistance = "10px";
            SuccessList.CSS.Box.MarginLeft = "20px";
            SuccessList.CSS.Box.AlignItems = BoxAlignItems.Center;
            SuccessList.CSSUpdate();
            // The success row reads left to right: green image, the time of the last success, then
            // the fixed success text.
            SuccessList.AddItems(_greenImg, DateLabel, connectSuccessLabel);
        }

        private void createErrorLabel()
        {
            _redImg = new OzGPC_Image("red_disconnected.png");
            _redImg.Class += " ConnectedImageSize";
            ErrorLabel = new OzGPC_Label("Error occured during test.");
            ErrorList = new OzGPC_List();
            ErrorList.Orientation = OzListItemType.Vertical;
            ErrorList.CSS.Box.MarginLeft = "20px";
            ErrorList.CSSUpdate();

            // The first row of ErrorList holds the red image and ErrorLabel; ShowError with a list
            // keeps this row and adds message labels below it.
            OzGPC_List firstErrorList = new OzGPC_List();
            firstErrorList.Orientation = OzListItemType.Horizontal;
            firstErrorList.CSS.Box.AlignItems = BoxAlignItems.Center;
            firstErrorList.CSSUpdate();
            firstErrorList.AddItems(_redImg, ErrorLabel);
            ErrorList.Add(firstErrorList);
        }

        public void ShowSuccess()
        {
            if (ErrorLabel != null)
            {
                // Resets the error text so that a later plain ShowError does not show the message
                // left by an earlier ShowError(string).
                ErrorLabel.Text = "Error occured during test.";
                ErrorLabel.Refresh();
            }

            if (ResultContainer == null)
            {
                return;
            }
            
            // DateLabel is set only when the container exists; CreateResultContainer creates it
            // together with SuccessList.
            DateLabel.Text = DateTime.Now.ToString();
            ResultContainer.Content = SuccessList;
            ResultContainer.Refresh();
        }

        public void ShowError()
        {
            if (ResultContainer == null)
            {
                return;
            }

            ResultContainer.Content = ErrorList;
            ResultContainer.Refresh();
        }

        public void ClearResult()
        {
            if (ResultContainer == null)
            {
                return;
            }

            // Setting Content to null empties the area, so neither the success row nor the error
            // list is shown.
            ResultContainer.Content = null;
            ResultContainer.Refresh();
        }

        public void ShowError(string err)
        {
            if (ErrorLabel != null)
            {
                // The message is appended right after the fixed text with no separator, giving for
                // example "Error occured during test.Timeout".
                ErrorLabel.Text = "Error occured during test." + err;
                ErrorLabel.Refresh();
            }
            // The error list is shown even when ErrorLabel is null.
            ShowError();
        }

        /// <summary>
        /// ErrorList must exist whenever errors is non-null, so CreateResultContainer must have run
        /// first; a null errors only shows the current error list.
        /// </summary>
        public void ShowError(IEnumerable<string> errors)
        {
            if (errors != null)
            {
                // Example: with the header row and two old messages (Count 3), RemoveRange(1, 2)
                // leaves only the header before the new messages are added.
                if (ErrorList.Count > 1) { ErrorList.RemoveRange(1, (ErrorList.Count - 1)); }
                foreach (string item in errors)
                {
                    ErrorList.Add(new OzGPC_Label(item));
                }
            }
            ShowError();
        }

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                // IsDisposed is checked again inside the lock so the components below are released
                // only once.
                if (IsDisposed)
                {
                    return;
                }

                if (LogViewer != null)
                {
                    LogViewer.Dispose();
                    LogViewer = null;
                }

                if (ResultContainer != null)
                {
                    ResultContainer.Dispose();
                    ResultContainer = null;
                }

                if (SuccessList != null)
                {
                    SuccessList.Dispose();
                    SuccessList = null;
                }

                if (ErrorList != null)
                {
                    ErrorList.Dispose();
                    ErrorList = null;
                }

                if (ErrorLabel != null)
                {
                    ErrorLabel.Dispose();
                    ErrorLabel = null;
                }

                if (_redImg != null)
                {
                    _redImg.Dispose();
                    _redImg = null;
                }

                if( _greenImg != null)
                {
                    _greenImg.Dispose();
                    _greenImg = null;
                }


                if (DateLabel != null)
                {
                    DateLabel.Dispose();
                    DateLabel = null;
                }

                if (TestComponentContainer != null)
                {
                    TestComponentContainer.Dispose();
                    TestComponentContainer = null;
                }


                base.Dispose();
            }
        }
    }
}
