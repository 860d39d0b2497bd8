/*
 * Starts USB detection with separate add and remove handler switches; Stop ends it.
 */
namespace SYRELIX.services.Interfaces
{
    public interface IUSBDetectorService
    {
        void Start(bool enableAddHandler, bool enableRemoveHandler);
        void Stop();
    }
}
