/*
 * Posts commands to one endpoint as a form field that carries base64 XML. It then parses the XML
 * reply and turns each user-info result into the status, name and report timer of one UserInfo,
 * which it keeps for its whole lifetime. SendCommands builds the body through GetPostStringContent
 * and posts it. A success goes through ProcessResponseCommandResults, a 401 gives INVALID_LOGIN,
 * and any other status or a parse failure gives UNKNOWN. Each call returns that same UserInfo
 * object, so a reference a caller keeps changes with later calls.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Linq;
using Garviro.LanriNo.WebApi.Library.Commands;
using Garviro.LanriNo.WebApi.Library.Helpers;
using Garviro.LanriNo.WebApi.Library.Media;
using Garviro.LanriNo.WebApi.Library.Models;
using Garviro.LanriNo.WebApi.Library.V1.Xml;
using Newtonsoft.Json;
using Garviro.LanriNo.API.Client.Models;
using Garviro.LanriNo.API.Client.Services;
using System.Text;
using Garviro.LanriNo.WebApi.Client.Models;

namespace Garviro.LanriNo.API.Client.V1.Services
{
    class CommandService : ICommandService
    {
        /// <summary>
        /// Becomes the HttpClient timeout in the constructor; a request that runs longer than two
        /// minutes throws from PostAsync.
        /// </summary>
        public const int TimeoutMinutes = 2;

        private readonly string _apiUrl;
        private readonly HttpClient _httpClient;
        private const string PostContentType = "application/x-www-form-urlencoded";

        /// <summary>
        /// Shared by every call. On failure, fields that a call does not touch, such as
        /// UniqueUserId and UserInfoDto, keep the values from an earlier call.
        /// </summary>
        private UserInfo CurrentUserInfo { get; set; }

        public CommandService(string endPoint)
        {
            CurrentUserInfo = new UserInfo();
            _apiUrl = endPoint;
            var httpClientHandler = new HttpClientHandler();
            // Decompression is turned on only where the handler supports it; the handler then asks
            // for gzip or deflate replies and unpacks them itself.
            if (httpClientHandler.SupportsAutomaticDecompression)
            {
                httpClientHandler.AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip;
            }

            _httpClient = new HttpClient(httpClientHandler)
            { 
                Timeout = TimeSpan.FromMinutes(TimeoutMinutes)
            };
        }

        /// <summary>
        /// Gives an encoded copy, so the caller's credentials keep their values for the next
        /// request.
        /// </summary>
        private UserCredentials HtmlEncodeCredentials(UserCredentials credentials)
        {
            return new UserCredentials(WebUtility.HtmlEncode(credentials.CompanyId),
                WebUtility.HtmlEncode(credentials.UserId),
                WebUtility.HtmlEncode(credentials.Password));
        }

        /// <summary>
        /// Exceptions from PostAsync, such as a timeout or a network failure, are outside the try
        /// and reach the caller; only reading and parsing the reply are caught.
        /// </summary>
        public async Task<UserInfo> SendCommands(UserCredentials credentials, params CommandBase[] commands)
        {
            StringContent postStringContent = GetPostStringContent(credentials, commands);
            var response = await _httpClient.PostAsync(_apiUrl, postStringContent);
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    string xmlResult = await response.Content.ReadAsStringAsync();
                    xmlResult = WebUtility.HtmlDecode(xmlResult);
                    XmlParser parser = new XmlParser();
                    XmlResponse xmlResponse = parser.ParseXmlResponse(xmlResult);
                    ProcessResponseCommandResults(xmlResponse);
                }
                catch
                {
                    // Any failure while reading, parsing or deserializing lands here; position and
                    // user id are left as they were.
                    CurrentUserInfo.UserStatus = UserStatus.UNKNOWN;
                    ClearCurrentUserNameAndNextReport();
                }
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                // Only 401 is told apart; statuses such as 403 or 500 fall to the branch below.
                CurrentUserInfo.UserStatus = UserStatus.INVALID_LOGIN;
                ClearCurrentUserNameAndNextReport();
            }
            else
            {
                CurrentUserInfo.UserStatus = UserStatus.UNKNOWN;
                ClearCurrentUserNameAndNextReport();
            }
            return CurrentUserInfo;
        }

        private void ProcessResponseCommandResults(XmlResponse response)
        {
            // Results of other command types are ignored. With several user-info results, the last
            // non-blank one wins; with none, CurrentUserInfo keeps its previous state.
            foreach (var userInfoCommand in response.LanriNoCommandResults.Where(cmd => cmd is GetUserInfoCommand))
            {
                // A blank result is skipped and changes nothing. A result that deserializes to
                // null, such as the JSON "null", resets status, name and timer instead.
                if(!String.IsNullOrWhiteSpace(userInfoCommand.CommandResult))
                { 
                    var userInfoDto = JsonConvert.DeserializeObject<UserInfoDto>(WebUtility.HtmlDecode(userInfoCommand.CommandResult));
                    if(userInfoDto != null)
                    {
                        CurrentUserInfo.UniqueUserId = userInfoDto.UniqueUserId;
                        CurrentUserInfo.UserInfoDto = userInfoDto;
                        // A missing NextReportInSeconds gives zero; 90 seconds gives 00:01:30.
                        CurrentUserInfo.NextReport = userInfoDto.NextReportInSeconds.HasValue ? TimeSpan.FromSeconds(userInfoDto.NextReportInSeconds.Value) : TimeSpan.Zero;
                        CurrentUserInfo.UserName = userInfoDto.GetFullName();
                        // A null Status makes the switch value null, which falls to default and
                        // gives UNKNOWN; the app's own states from 6 on are never set here.
                        switch(userInfoDto.Status?.State)
                        {
                            case WebApi.Library.Enums.UserState.Ok :
                                CurrentUserInfo.UserStatus = UserStatus.OK;
                                break;
                            case WebApi.Library.Enums.UserState.NotSystemMonitored :
                                CurrentUserInfo.UserStatus = UserStatus.NOT_MONITORED;
                                break;
                            case WebApi.Library.Enums.UserState.UnconfirmedEmergency:
                                CurrentUserInfo.UserStatus = UserStatus.UNCONFIRMED_EMERGENCY;
                                break;
                            case WebApi.Library.Enums.UserState.PanicEmergency:
                                CurrentUserInfo.UserStatus = UserStatus.PANIC_EMERGENCY;
                                break;
                            default :
                                CurrentUserInfo.UserStatus = UserStatus.UNKNOWN;
                                break;
                        }
                    }
                    else
                    {
                        CurrentUserInfo.UserStatus = UserStatus.UNKNOWN;
                        ClearCurrentUserNameAndNextReport();
                    }
                }
            }
        }

        private StringContent GetPostStringContent(UserCredentials credentials, params CommandBase[] commands)
        {
            // The credentials are HTML-encoded into a copy before they go into the XML; the
            // commands are passed as they are.
            string xmlRequestString = XmlGenerator.GenerateRequestXml(HtmlEncodeCredentials(credentials), commands);
            // The payload is ASCII: every other character goes as an XML character reference,
            // which the server's parser reads back whatever encoding it reads the bytes in. For
            // example, "abc" becomes "YWJj".
            string xmlRequestStringBase64 = Convert.ToBase64String(Encoding.ASCII.GetBytes(string.Concat(xmlRequestString.EnumerateRunes().Select(r => r.IsAscii ? r.ToString() : $"&#{r.Value};"))));
            // Base64 output can contain '+', '/' and '=', which UrlEncode escapes so the form
            // field decodes intact; the body is "data=" followed by that string.
            return new StringContent(@"data=" + WebUtility.UrlEncode(xmlRequestStringBase64)) { Headers = { ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(PostContentType) } };
        }

        private void ClearCurrentUserNameAndNextReport()
        {
            // Only the name and the timer are cleared; each caller of this method sets the status
            // itself.
            CurrentUserInfo.UserName = String.Empty;
            CurrentUserInfo.NextReport = TimeSpan.Zero;
        }
    }
}
