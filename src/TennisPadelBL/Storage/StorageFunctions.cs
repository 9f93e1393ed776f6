/*
 * Wraps a StorageFunctionsThruApi client behind IStorageFunctions, turning plain method arguments
 * into the request objects the client takes (CreateMatch, UpdateMatch, CopyScores,
 * SkipTakeRequest, DeletePair, UpsertPair) and returning the client's results. The class keeps
 * only the client and the player and app ids, all set once at construction and handed to the
 * client. Most calls just forward. RetrieveMatch also turns an empty-content API error into a null
 * result when the caller asks for that.
 */
using TennisPadel_ClientServerShared;
using TennisPadelApi.Structures.Request;
using TennisPadelApi.Structures.Response;
using Microsoft.Extensions.Logging;

namespace TennisPadelBL.Storage
{
    public class StorageFunctions : IStorageFunctions
    {
        private readonly StorageFunctionsThruApi apiClient;
        public string PlayerId { get; private set; }
        public string AppId { get; private set; }

        /// <summary>
        /// With this constructor PlayerId and AppId are empty strings rather than null, so the
        /// AppId null checks below pass and requests still go to the client.
        /// </summary>
        public StorageFunctions(string apiUrl, ILoggerFactory loggerFactory)
        {
            PlayerId = string.Empty;
            AppId = string.Empty;

            apiClient = new StorageFunctionsThruApi(apiUrl, PlayerId, AppId, loggerFactory.CreateLogger<StorageFunctionsThruApi>());
        }

        /// <summary>
        /// A blank partition key (null, empty or whitespace) is rejected, but only a null or empty
        /// app id; a whitespace-only app id is accepted. Both cases throw ArgumentNullException.
        /// The partition key becomes PlayerId and is passed to the client along with the app id.
        /// </summary>
        public StorageFunctions(string apiUrl, string partitionKey, string appId, ILoggerFactory loggerFactory)
        {
            if (string.IsNullOrWhiteSpace(partitionKey))
            {
                throw new ArgumentNullException(nameof(partitionKey));
            }
            if (string.IsNullOrEmpty(appId))
            {
                throw new ArgumentNullException(nameof(appId));
            }

            PlayerId = partitionKey;
            AppId = appId;

            apiClient = new StorageFunctionsThruApi(apiUrl, PlayerId, AppId, loggerFactory.CreateLogger<StorageFunctionsThruApi>());
        }

        public async Task<bool> AddWritePermissions(string appIdToAdd)
        {
            // Returns false without an API call when AppId is null. The other match-management
            // methods use the same guard, while the pair methods throw instead.
            if (AppId == null)
            {
                return false;
            }

            return await apiClient.AddWritePermissions(appIdToAdd);
        }

        public async Task<bool> HasWritePermissions(string appId)
        {
            if (AppId == null)
            {
                return false;
            }

            return await apiClient.HasWritePermissions(appId);
        }

        public async Task<bool> CopyMatchWithScores(string sourceMatchId, string targetMatchId, string sourcePlayerId)
        {
            if (AppId == null)
            {
                return false;
            }

            // Packs the three ids into the single request object the client's copy call expects.
            var copyScores = new CopyScores
            {
                SourceMatchId = sourceMatchId,
                TargetMatchId = targetMatchId,
                SourcePlayerId = sourcePlayerId
            };

            return await apiClient.CopyMatchWithScores(copyScores);
        }

        public async Task<bool> CreateMatch(string matchId, string? matchType,
            Dictionary<Players, Team> players,
            bool winDirectlyOn50, bool sets, bool tieBreak,
            DateTimeOffset? startTime)
        {
            if (AppId == null)
            {
                return false;
            }

            // Both Players.Player1 and Players.Player2 must be keys in players, or the dictionary
            // indexer throws KeyNotFoundException before any request is sent. A null startTime
            // falls back to the local current time, which DateTime converts implicitly to
            // DateTimeOffset.
            return await apiClient.CreateMatch(new CreateMatch
            {
                MatchId = matchId,
                MatchType = matchType,
                Player1_1 = players[Players.Player1].Name1,
                Player1_2 = players[Players.Player1].Name2,
                Player2_1 = players[Players.Player2].Name1,
                Player2_2 = players[Players.Player2].Name2,
                Sets = sets,
                StartTime = startTime ?? DateTime.Now,
                TieBreak = tieBreak,
                WinDirectlyOn50 = winDirectlyOn50
            });
        }

        public async Task<bool> DeleteMatch(string matchId)
        {
            if (AppId == null)
            {
                return false;
            }

            return await apiClient.DeleteMatch(matchId);
        }

        public async Task<bool> EndMatch(string matchId)
        {
            if (AppId == null)
            {
                return false;
            }

            return await apiClient.EndMatch(matchId);
        }

        public async Task<List<Score>> RetrieveAllScores(int skip = 0, int take = int.MaxValue)
        {
            // Skip and take go straight into the request. The defaults of 0 and int.MaxValue ask
            // for every score starting from the first.
            return await apiClient.RetrieveAllScores(new SkipTakeRequest { Skip = skip, Take = take });
        }

        /// <summary>
        /// Only ApiClientException is caught. Example: with exceptionOnEmptyContent false and an
        /// exception whose EmptyContent is true, the result is null. If exceptionOnEmptyContent is
        /// true, or EmptyContent is false, the bare throw rethrows it with its original stack.
        /// Other exception types pass through untouched.
        /// </summary>
        public async Task<RetrieveMatch?> RetrieveMatch(string matchId, bool exceptionOnEmptyContent)
        {
            try
            {
                return await apiClient.RetrieveMatch(matchId);
            }
            catch (ApiClientException ex)
            {
                if (exceptionOnEmptyContent || !ex.EmptyContent)
                {
                    throw;
                }
                return null;
            }
        }

        public async Task<List<Score>> RetrieveMatchScores(string matchId)
        {
            return await apiClient.RetrieveMatchScores(matchId);
        }

        public async Task<List<RetrieveMatch>> RetrieveMatches(int skip = 0, int take = int.MaxValue)
        {
            return await apiClient.RetrieveMatches(new SkipTakeRequest { Skip = skip, Take = take });
        }

        public async Task<bool> UpdateMatchSettings(string matchId, bool winDirectlyOn50, bool sets, bool tieBreak,
            string sideChangeRule)
        {
            if (AppId == null)
            {
                return false;
            }

            return await apiClient.UpdateMatchSettings(new UpdateMatch
            {
                MatchId = matchId,
                WinDirectlyOn50 = winDirectlyOn50,
                Sets = sets,
                TieBreak = tieBreak,
                SideChangeRule = sideChangeRule
            });
        }

        public async Task<bool> UndoScore(string pointId)
        {
            // Unlike the match-management calls, score writes and undo have no AppId guard and go
            // straight to the client.
            return await apiClient.UndoScore(pointId);
        }

        public async Task<bool> WriteScore(WriteScore writeScore)
        {
            return await apiClient.WriteScore(writeScore);
        }

        public async Task<bool> DeletePair(string pairPlayerId, string otherAppId)
        {
            if (AppId == null)
            {
                // Pair operations treat a missing AppId as an error rather than returning false.
                // They throw an ApiClientException that carries the client's endpoint and
                // partition key.
                throw new ApiClientException("Called Retrieve pairs without AppId", apiClient, null);
            }

            return await apiClient.DeletePair(new DeletePair { 
                PairPlayerId = pairPlayerId, 
                OtherAppId = otherAppId });
        }

        public async Task<bool> UpsertPair(string pairPlayerId, string pairName, string otherAppId)
        {
            if (AppId == null)
            {
                throw new ApiClientException("Called Retrieve pairs without AppId", apiClient, null);
            }

            return await apiClient.UpsertPair(new UpsertPair { 
                PairPlayerId = pairPlayerId, 
                PairName = pairName, 
                OtherAppId = otherAppId });
        }

        public async Task<List<RetrievePairs>> RetrievePairs()
        {
            if (AppId == null)
            {
                throw new ApiClientException("Called Retrieve pairs without AppId", apiClient, null);
            }

            return await apiClient.RetrievePairs();
        }
    }
}
