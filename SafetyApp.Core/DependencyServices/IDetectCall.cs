/*
 * Platform service with an Init step and a resource release step.
 */
namespace SafetyApp.Core.DependencyServices
{
    public interface IDetectCall
    {
        void Init();

        void ReleaseResources();
    }
}
