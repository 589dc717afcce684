namespace Models.Swagger
{
    /// <summary>
    /// Body of a response with data, as written by QueryResponse.handleQueryResponse.
    /// </summary>
    public class SwaggerDataResponse<T> : SwaggerErrorResponse
    {
        public T Data { get; set; }
    }
}
