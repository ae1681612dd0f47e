namespace SafetyApp.Core.DependencyServices
{
    /// <summary>
    /// Periodic user-info refresh run by the platform.
    /// </summary>
    public interface IUpdateInfoThread
    {
        void Start();

        void Stop();
    }
}
