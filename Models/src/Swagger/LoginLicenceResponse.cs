using Swashbuckle.AspNetCore.Annotations;

namespace Models.Swagger
{
    /// <summary>
    /// Body of a login refused for licence reasons.
    /// </summary>
    public class LoginLicenceResponse : SwaggerErrorResponse
    {
        [SwaggerSchema(description: @"listType: ""license"" oder ""devices"" (dann devices: die verknüpften Geräte)")]
        public object Data { get; set; }
    }
}
