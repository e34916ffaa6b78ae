// A namespace that the SMS Sunrise connection names in a using line but that holds no type here
// (the ASP.NET web services of the .NET Framework, which .NET 10 does not have; its SOAP client is
// Ozeki.SendSmsService). Declaring it lets that using line compile.
namespace System.Web.Services { }
