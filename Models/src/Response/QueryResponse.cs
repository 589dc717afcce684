using Microsoft.AspNetCore.Mvc;

namespace Models.Response
{
    /// <summary>
    /// Result of a query or action: success, message, kind of result and data. Without a kind,
    /// success counts as OK and failure as ServerError.
    /// </summary>
    public class QueryResponse<T>
    {
        public QueryResponse(bool success, string message, ResponseType responseType, T data)
        {
            Success = success;
            Message = message;
            ResponseType = responseType;
            Data = data;
        }

        public QueryResponse(bool success, string message = null) : this(success, message, success ? ResponseType.OK : ResponseType.ServerError, default)
        {
        }

        public QueryResponse(bool success, ResponseType responseType, string message = null) : this(success, message, responseType, default)
        {
        }

        public QueryResponse(bool success, T data) : this(success, null, success ? ResponseType.OK : ResponseType.ServerError, data)
        {
        }

        public QueryResponse(ResponseType responseType, T data = default) : this(true, null, responseType, data)
        {
        }

        public bool Success { get; }
        public string Message { get; }
        public T Data { get; set; }
        public ResponseType ResponseType { get; set; }

        /// <summary>
        /// The status code follows ResponseType; the body carries success, message, the name of
        /// the ResponseType and data. A failure with ifFailedReturnExceptionMessage false sends
        /// neither message nor data.
        /// </summary>
        public IActionResult handleQueryResponse(bool ifFailedReturnExceptionMessage = true)
        {
            bool hide = !Success && !ifFailedReturnExceptionMessage;
            int statusCode = ResponseType switch
            {
                ResponseType.OK or ResponseType.Ok or ResponseType.success or ResponseType.Success or ResponseType.info => 200,
                ResponseType.Created or ResponseType.insertedId => 201,
                ResponseType.BadRequest or ResponseType.notEnoughData or ResponseType.ValidationError or ResponseType.Warning or ResponseType.parmeterError or ResponseType.viewError or ResponseType.ModelStateError => 400,
                ResponseType.Unauthorized or ResponseType.notAuthorized => 401,
                ResponseType.Forbidden or ResponseType.licenseLimit or ResponseType.misc => 403,
                ResponseType.NotFound or ResponseType.notFound or ResponseType.NoContent or ResponseType.loginError => 404,
                ResponseType.Conflict or ResponseType.NoManagerConnection => 409,
                _ => 500
            };
            return new ObjectResult(new
            {
                success = Success,
                message = hide ? null : Message,
                responseType = ResponseType.ToString(),
                data = hide ? null : (object)Data
            })
            { StatusCode = statusCode };
        }
    }
}
