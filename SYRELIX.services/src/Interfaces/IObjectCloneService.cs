/*
 * Copies objects of any type through Clone or through DeepClone.
 */
namespace SYRELIX.services.Interfaces
{
    public interface IObjectCloneService
    {
        T Clone<T>(T source);
        T DeepClone<T>(T obj);
    }
}
