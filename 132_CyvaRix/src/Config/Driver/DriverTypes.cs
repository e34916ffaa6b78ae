/*
 * Names the driver kinds accepted by DriverCreate and used as the values of the DriverGetInstalled
 * dictionary.
 */
namespace CyvaRix.Config.Driver
{
    public enum DriverTypes
    {
        Eaif,
        Egg,
        HttpClient,
        MadarWs,
        Mm7,
        O2M2M,
        Pannon,
        Smtp,
        SonofonDenmark,
        TdcCps,
        TmobileCroatia,
        Vip,
        Voip,
        Cimd2,
        GsmModem,
        HttpServer,
        Loopback,
        Smpp,
        Ucp
    }
}
