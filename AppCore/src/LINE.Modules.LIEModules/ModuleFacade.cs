/*
 * Holds one process-wide logging switch, which DBManager reads before writing its debug line.
 */
namespace LINE.Modules.LIEModules
{
    public sealed class ModuleFacade
    {
        public static ModuleFacade Instance { get; } = new ModuleFacade();

        public bool IsLoggingEnabled { get; private set; }

        public void EnableLogging(bool enable) => IsLoggingEnabled = enable;
    }
}
