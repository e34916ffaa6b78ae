/*
 * Lets callers read and replace an object's keep-alive timer configuration.
 */
namespace Ozeki
{
    public interface IOzConfKeepAlive
    {
        OzConf_KeepAliveTimer TimerConfig { get; set; }
    }
}
