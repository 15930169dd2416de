/*
 * Abstraction over a dependency container that resolves instances by type.
 */
namespace Slam
{
    public interface ITypeContainer
    {
        T Resolve<T>();
    }
}
