using System;

namespace Ozeki
{
    /// <summary>
    /// This standalone html resource is a web page that is shown when remote access is not granted.
    /// In this case, the integrated webserver automatically presents a "Not Available" page to denote the failure of establishing any connection.
    /// </summary>
    public class Page_NotAvailable : OzGPC_HtmlRaw
    {
        public Page_NotAvailable()
        {
            // Remote access is refused, so this page only points to the password setup help.
            this.Html =@"
<!DOCTYPE html>
<head>
<title=""Ozeki"">
<style>
body {
  display: grid;
  height: 100vh;
  margin: 0;
  place-items: center center;
  text-align:center;
}
</style>

<link type=""text/css"" href=""/Master.css"" rel=""stylesheet"">
<script>
function makeRandomString(length) {
   var result           = '';
   var characters       = 'ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789';
   var charactersLength = characters.length;
   for ( var i = 0; i < length; i++ ) {
      result += characters.charAt(Math.floor(Math.random() * charactersLength));
   }
   return result;
}
</script>
</head>
<html>
<body>
<center>
    <img src=""LoginForm_cube.png""><BR>
    <h1>Remote Access is Not Allowed.</h1>
    <a href=""https://docs.product.example/index.php?owpn=1090"" target=""_blank"">Please setup a password to enable remote access!</a>
    <BR><BR>
    <button class=""OzBlueControlButton OzControlButton ChatSendButton"" onclick=""window.location='/?a=Home&refreshrequest='+ makeRandomString(8);""> Try again</button>
    <BR><BR><BR>
    <a href=""https://www.product.example"">(Learn more about <B>Ozeki</B> at www.product.example)</a>
</center>
<body>
</body>
</html>
            ";

        }
    }

}
