/*
 * Declares one parameterless Unload method for implementing types to provide.
 */
namespace TORRADOR.GARVARO.Lite
{
    public interface IUnloadable
    {
        void Unload();
    }
}
