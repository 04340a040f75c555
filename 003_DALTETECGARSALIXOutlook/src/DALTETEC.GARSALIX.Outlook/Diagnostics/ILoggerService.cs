/*
 * Declares a logging service with a single parameterless Run call.
 */
namespace DALTETEC.GARSALIX.Outlook.Diagnostics
{
    public interface ILoggerService
    {
        void Run();
    }
}
