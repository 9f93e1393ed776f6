/*
 * An exception for storage API failures that can record the client's base URL and partition key
 * and whether the response content was empty.
 */
namespace TennisPadelBL.Storage
{
    public class ApiClientException : Exception
    {
        public ApiClientException(string message) : base(message) { }

        public ApiClientException(string message, StorageFunctionsThruApi? apiClient, Exception? innerException = null)
            : base(message, innerException)
        {
            Endpoint = apiClient?.BaseUrl;
            PartitionKey = apiClient?.PartitionKey;
        }

        /// <summary>
        /// StorageFunctions.RetrieveMatch reads this to decide whether to return null instead of
        /// rethrowing.
        /// </summary>
        public bool EmptyContent { get; set; }
        public string? Endpoint { get; set; }
        public string? PartitionKey { get; set; }
    }
}
