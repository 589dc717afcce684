namespace Models.Swagger
{
    /// <summary>
    /// Body of a response without data, as written by QueryResponse.handleQueryResponse.
    /// </summary>
    public class SwaggerErrorResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string ResponseType { get; set; }
    }
}
