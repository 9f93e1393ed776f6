namespace TennisPadelBL.Storage
{
    public class ApiClientException : Exception
    {
        public bool EmptyContent { get; set; }
        public string? Endpoint { get; set; }
        public string? PartitionKey { get; set; }
    }
}
