/*
 * Gives the description of type argument T by calling Create on each access.
 */
namespace Ozeki;

public class OzEntityDescription<T>
{
    public static OzEntityDescription Get => OzEntityDescription.Create(typeof(T));
    /// <summary>
    /// Returns a fork of the created description instead of the description itself.
    /// </summary>
    public static OzEntityDescription GetCopy => OzEntityDescription.Create(typeof(T)).Fork();
}
