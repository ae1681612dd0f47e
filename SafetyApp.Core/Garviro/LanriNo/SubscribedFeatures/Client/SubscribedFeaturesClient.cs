/*
 * Fetches one company's subscribed features over HTTP and maps the JSON answer onto Features. The
 * caller supplies the HttpClient, and BaseUrl must be set before the first call, since it is
 * trimmed with no null check.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Garviro.LanriNo.SubscribedFeatures.Client
{
    public interface ISubscribedFeaturesClient
    {
        Task<Features> GetFeatures2Async(int companyId);
    }

    /// <summary>
    /// Client of the subscribed-features API: GET {BaseUrl}/{companyId} answers the company's
    /// features as JSON.
    /// </summary>
    public class SubscribedFeaturesClient : ISubscribedFeaturesClient
    {
        private readonly HttpClient _httpClient;

        public SubscribedFeaturesClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public string BaseUrl { get; set; }

        /// <summary>
        /// Throws HttpRequestException when the server does not answer with success.
        /// </summary>
        public async Task<Features> GetFeatures2Async(int companyId)
        {
            // The trailing slash is trimmed so BaseUrl "api/features/" and company 42 give
            // "api/features/42", not a double slash; the response is disposed once the body is
            // read.
            using (var response = await _httpClient.GetAsync($"{BaseUrl.TrimEnd('/')}/{companyId}"))
            {
                response.EnsureSuccessStatusCode();
                // Properties absent from the JSON stay false, and a body of "null" yields null.
                return JsonConvert.DeserializeObject<Features>(await response.Content.ReadAsStringAsync());
            }
        }
    }

    public class Features
    {
        public bool MobileApps { get; set; }

        public bool FallDetection { get; set; }

        public bool NoMotionDetection { get; set; }

        public bool ShakeForEmergency { get; set; }

        public bool PanicButton { get; set; }
    }
}
