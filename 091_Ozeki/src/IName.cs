/*
 * Declares a readable and writable Name, which IInput inherits.
 */
namespace Ozeki
{
    public interface IName
    {
        string Name { get; set; }
    }
}
