/*
 * Builds a toolbar block that floats left, stacks its items vertically, is hidden on small
 * screens, and shows the station ID in small gray text. Helper builders make a large device-number
 * label and a password row. Double-clicking the number label toggles the station ID label between
 * shown and hidden.
 */
namespace Ozeki{public class OzGPC_StationID_DisplayForToolbar: OzGPC_List{    private OzGPC_Label stationIDLabel;public OzGPC_StationID_DisplayForToolbar(){Orientation=OzListItemType.Vertical; ItemDistance="3px"; Class+=" HideIfScreenSmall"; CSS.Box.Float=BoxFloat.Left;CSS.Text.TextAlign=TextAlign.Center;CSS.Box.MarginRight = "10px"; CSS.Box.MarginTop = "-16px";CSSUpdate();Add(createStationID(OzFeatureMyComputer.StationID));
}
private OzGPC createNiceID(string deviceNumber){ 
    //for Render
    OzGPC_List niceIdBox=new OzGPC_List(){ Orientation = OzListItemType.Horizontal, ItemDistance="3px", CSS = { Box = { MarginLeft = "auto" } } }; 
    // Each control here calls CSSUpdate after its style is set, including styles set in an object
    // initializer.
    niceIdBox.CSSUpdate();

    //Nice ID
    string sid = CyneTraStrings.ToThousandGroups(deviceNumber, "-");
    // If grouping yields nothing, the label shows the fixed text instead of staying blank.
    if(string.IsNullOrEmpty(sid)){sid = "OZEKI";}
    
    var niceID=new OzGPC_Label(sid);
    niceID.CSS.Add("font-stretch", "expanded");
    niceID.CSS.Text.FontSize = "32px";
    niceID.CSS.Text.FontWeight = OzFontWeight.Bolder;
    niceID.CSS.Color.ColorStr = "#185e8f";
    // The client-side double-click hook is set up first, so the event reaches JS_OnDoubleClick on
    // the server.
    niceID.JS.InitScript(OzScriptType.OnDoubleClick, null);
    niceID.JS.OnDoubleClick += JS_OnDoubleClick;
    niceID.CSSUpdate();

    niceIdBox.Add(niceID);

    return niceIdBox;
}
private OzGPC createPassword(string devicePass){ 
    OzGPC_List passwordBox=new OzGPC_List(){ Orientation = OzListItemType.Horizontal, ItemDistance="14px", CSS = { Box = { MarginLeft = "auto" } } }; 
    passwordBox.CSSUpdate();

    //Password Text
    var passwordText= new OzGPC_Label("My password: ");
    passwordText.CSS.Add("font-stretch", "expanded");
    passwordText.CSS.Text.FontSize = "15px";
    passwordText.CSS.Box.MarginTop = "5px";
    passwordText.CSS.Color.ColorStr = "darkgray";
    passwordText.CSSUpdate();
    passwordBox.Add(passwordText);

    //Password
    var pwd=new OzGPC_Label(devicePass);
    pwd.CSS.Add("font-stretch", "expanded");
    pwd.CSS.Text.FontSize = "20px";
    pwd.CSS.Text.FontWeight = OzFontWeight.Bolder;
    pwd.CSS.Color.ColorStr = "#185e8f";
    pwd.CSSUpdate();

    passwordBox.Add(pwd);

    return passwordBox;
}
private OzGPC createStationID(string str){ 
    // Kept in a field because JS_OnDoubleClick changes it later. The constructor creates it, so it
    // is set before any double-click can arrive.
    stationIDLabel = new OzGPC_Label(str); 
    stationIDLabel.CSS.Add("font-stretch", "expanded");
    stationIDLabel.CSS.Box.MarginLeft = "auto";
    stationIDLabel.CSS.Box.Display = BoxDisplay.Block;
    stationIDLabel.CSS.Text.FontSize = "10px";
    stationIDLabel.CSS.Color.ColorStr = "darkgray";
    stationIDLabel.CSSUpdate();

    return stationIDLabel;
}

private void JS_OnDoubleClick(object sender, OzAjaxUpdateArgs e){

    // Flips Display between None and Block. Each branch calls CSSUpdate and then Refresh, so the
    // new style reaches the page that is already shown.
    if(stationIDLabel.CSS.Box.Display == BoxDisplay.None){
        stationIDLabel.CSS.Box.Display =BoxDisplay.Block;  
        stationIDLabel.CSSUpdate();
        stationIDLabel.Refresh();   
    }else{
        stationIDLabel.CSS.Box.Display = BoxDisplay.None; 
        stationIDLabel.CSSUpdate();
        stationIDLabel.Refresh();   
    }
}
}
}
