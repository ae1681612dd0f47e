using Garviro.LanriNo.API.Client.V1.Models;

namespace Garviro.LanriNo.WebApi.Client.Xamarin
{
    public interface IWorkerClient
    {
        Worker Worker { get; }
    }

    public interface IWorkerClientFactory
    {
        IWorkerClient CreateClient();
    }

    /// <summary>
    /// A worker client holding the Worker it was made with.
    /// </summary>
    public class ManagedWorkerClient : IWorkerClient
    {
        public ManagedWorkerClient(Worker worker)
        {
            Worker = worker;
        }

        public Worker Worker { get; }
    }
}
