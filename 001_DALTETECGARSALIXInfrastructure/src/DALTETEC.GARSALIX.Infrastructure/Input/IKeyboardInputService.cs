namespace DALTETEC.GARSALIX.Infrastructure.Input
{
    /// <summary>
    /// Hands the host's keyboard input to the add-in's windows while one of them is active.
    /// </summary>
    public interface IKeyboardInputService
    {
        bool PreProcessKeyboardInput { get; set; }

        void Run();

        void Shutdown();
    }
}
