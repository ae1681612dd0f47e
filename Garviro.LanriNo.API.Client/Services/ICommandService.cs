/*
 * Sends a batch of commands under one set of credentials and returns the user state that the
 * implementation derives from the server's reply.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Garviro.LanriNo.WebApi.Library.Commands;
using Garviro.LanriNo.WebApi.Library.Models;
using Newtonsoft.Json;
using Garviro.LanriNo.WebApi.Library.Media;
using Garviro.LanriNo.WebApi.Library.V1.Xml;
using Garviro.LanriNo.API.Client.Models;
using System.Net.Http.Headers;

namespace Garviro.LanriNo.API.Client.Services 
{
    public interface ICommandService
    {
        Task<UserInfo> SendCommands(UserCredentials credentials, params CommandBase[] commands);
    }
}
