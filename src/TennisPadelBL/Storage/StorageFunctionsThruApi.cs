/*
 * Typed HTTP client for a storage API. Each public method calls one endpoint under BaseUrl, using
 * either a GET query string or a JSON POST body, and converts the response through ParseResult.
 * The constructor fixes the base address and adds default headers for the partition key and, when
 * given, the app id, so every request from the instance carries them. ParseResult applies one rule
 * to all results: a success response with non-empty JSON is returned, an empty or null body throws
 * ApiClientException with EmptyContent set, and any other status throws with the response text.
 * The pair methods need an app id supplied at construction.
 */
using Microsoft.Extensions.Logging;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using TennisPadelApi.Structures.Request;
using TennisPadelApi.Structures.Response;
using static TennisPadel_ClientServerShared.Constants.API;

namespace TennisPadelBL.Storage
{
    public class StorageFunctionsThruApi
    {
        private readonly HttpClient httpClient;
        private readonly ILogger<StorageFunctionsThruApi> logger;
        private readonly string? appId;

        public string PartitionKey { get; private set; }
        public string BaseUrl { get; private set; }

        public StorageFunctionsThruApi(string baseAddress, string partitionKey, string? appId, ILogger<StorageFunctionsThruApi> logger)
        {
            // Example: a base of "x" or "x/" both give "x/" followed by STORAGE_API, so exactly
            // one slash joins them.
            if (baseAddress.EndsWith('/'))
            {
                BaseUrl = baseAddress + STORAGE_API;
            }
            else
            {
                BaseUrl = baseAddress + "/" + STORAGE_API;
            }
            this.logger = logger;
            // A null partition key throws before any HttpClient is created.
            PartitionKey = partitionKey ?? throw new ArgumentNullException(nameof(partitionKey));
            // Relative names such as "CreateMatch" resolve against BaseAddress by standard URI
            // rules. Whether they land under STORAGE_API depends on whether BaseUrl ends with a
            // slash.
            httpClient = new HttpClient
            {
                BaseAddress = new Uri(BaseUrl)
            };

            // Set HTTP headers
            httpClient.DefaultRequestHeaders.Add(TP_HEADER, "Synevan");
            // Scopes every request of this instance to the partition key.
            httpClient.DefaultRequestHeaders.Add(TP_PARTITION_KEY_HEADER, partitionKey);
            // The app id is stored only when provided. UpsertPair, DeletePair and RetrievePairs
            // throw if it is null.
            if (appId != null)
            {
                httpClient.DefaultRequestHeaders.Add(TP_APP_ID_HEADER, appId);
                this.appId = appId;
            }
        }
        private async Task<T> ParseResult<T>(HttpResponseMessage? response)
        {
            if (response == null)
            {
                throw new ApiClientException("Empty response received from API", this);
            }
            var requestUri = response.RequestMessage?.RequestUri?.ToString() ?? "";
            // A non-success status skips to the error branches below.
            if (response.IsSuccessStatusCode && response.Content != null)
            {
                // Only an explicit length of 0 is caught here. An unknown length goes on to
                // deserialization.
                if (response.Content.Headers.ContentLength == 0)
                {
                    throw new ApiClientException("Empty content in response for Api call " + requestUri, this)
                    {
                        EmptyContent = true
                    };
                }

                var result = await response.Content.ReadFromJsonAsync<T>();
                // A JSON null body for a reference type such as a list ends up here.
                if (result == null)
                {
                    throw new ApiClientException("Empty content in response for Api call " + requestUri, this)
                    {
                        EmptyContent = true
                    };
                }

                return result;
            }

            if (response.Content != null)
            {
                // The server's error text is added to the exception message.
                var err = await response.Content.ReadAsStringAsync();
                throw new ApiClientException("Empty calling API " + requestUri + ", message " + err, this);
            }
            throw new ApiClientException("Empty calling API " + requestUri, this);
        }
        public async Task<bool> CopyMatchWithScores(CopyScores copyScores)
        {
            var response = await httpClient.PostAsJsonAsync("CopyMatchWithScores", copyScores);
            return await ParseResult<bool>(response);
        }

        public async Task<bool> CreateMatch(CreateMatch createMatch)
        {
            logger.LogInformation("Create match");

            var response = await httpClient.PostAsJsonAsync("CreateMatch", createMatch);
            return await ParseResult<bool>(response);
        }

        public async Task<bool> DeleteMatch(string matchId)
        {
            // The id is appended to the query string without URL encoding.
            var response = await httpClient.GetAsync("DeleteMatch?matchId=" + matchId);
            return await ParseResult<bool>(response);
        }

        public async Task<bool> EndMatch(string matchId)
        {
            var response = await httpClient.GetAsync("EndMatch?matchId=" + matchId);
            return await ParseResult<bool>(response);
        }

        public async Task<bool> HasWritePermissions(string appId)
        {
            var response = await httpClient.GetAsync("HasWritePermissions?appId=" + appId);
            return await ParseResult<bool>(response);
        }

        public class EmptyResponseException : Exception
        {
            public EmptyResponseException() : base() { }
        }

        public async Task<List<Score>> RetrieveAllScores(SkipTakeRequest skipTakeRequest)
        {
            // Paging parameters travel in the POST body rather than the query string.
            var response = await httpClient.PostAsJsonAsync("RetrieveAllScores", skipTakeRequest);
            return await ParseResult<List<Score>>(response);
        }

        public async Task<RetrieveMatch> RetrieveMatch(string matchId)
        {
            var response = await httpClient.GetAsync("RetrieveMatch?matchId=" + matchId);
            return await ParseResult<RetrieveMatch>(response);
        }

        public async Task<List<RetrieveMatch>> RetrieveMatches(SkipTakeRequest skipTakeRequest)
        {
            var response = await httpClient.PostAsJsonAsync("RetrieveMatches", skipTakeRequest);
            return await ParseResult<List<RetrieveMatch>>(response);
        }

        public async Task<bool> UndoScore(string pointId)
        {
            var response = await httpClient.GetAsync("UndoScore?pointId=" + pointId);
            return await ParseResult<bool>(response);
        }

        public async Task<bool> UpdateMatchSettings(UpdateMatch updateMatch)
        {
            var response = await httpClient.PostAsJsonAsync("UpdateMatchSettings", updateMatch);
            return await ParseResult<bool>(response);
        }

        public async Task<bool> WriteScore(WriteScore writeScore)
        {
            var response = await httpClient.PostAsJsonAsync("WriteScore", writeScore);
            return await ParseResult<bool>(response);
        }

        public async Task<bool> AddWritePermissions(string appId)
        {
            var response = await httpClient.GetAsync("AddWritePermissions?appId=" + appId);
            return await ParseResult<bool>(response);
        }

        public async Task<List<Score>> RetrieveMatchScores(string matchId)
        {
            var response = await httpClient.GetAsync("RetrieveMatchScores?matchId=" + matchId);
            return await ParseResult<List<Score>>(response);
        }

        public async Task<bool> UpsertPair(UpsertPair upsertPair)
        {
            // Throws ArgumentNullException before any request when there is no app id or a
            // required field is null. The app id itself travels in the default header.
            ArgumentNullException.ThrowIfNull(appId);
            ArgumentNullException.ThrowIfNull(upsertPair.PairName);
            ArgumentNullException.ThrowIfNull(upsertPair.PairPlayerId);
            var response = await httpClient.PostAsJsonAsync("UpsertPair", upsertPair);
            return await ParseResult<bool>(response);
        }

        public async Task<bool> DeletePair(DeletePair deletePair)
        {
            ArgumentNullException.ThrowIfNull(appId);
            ArgumentNullException.ThrowIfNull(deletePair.PairPlayerId);
            var response = await httpClient.PostAsJsonAsync("DeletePair", deletePair);
            return await ParseResult<bool>(response);
        }

        public async Task<List<RetrievePairs>> RetrievePairs()
        {
            ArgumentNullException.ThrowIfNull(appId);
            // This call has no parameters, so the pairs returned depend only on the default
            // headers.
            var response = await httpClient.GetAsync("RetrievePairs");
            return await ParseResult<List<RetrievePairs>>(response);
        }
    }
}
