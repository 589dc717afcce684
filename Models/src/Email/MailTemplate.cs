/*
 * Mail template id, name and subject as a struct; the SwaggerSchema texts describe each field in
 * the API schema.
 */
using Swashbuckle.AspNetCore.Annotations;

namespace Models.Email
{
    public struct MailTemplate
    {
        [SwaggerSchema(description: @"Id des Templates")]
        public int Id { get; set; }
        [SwaggerSchema(description: @"Name des Templates")]
        public string Description { get; set; }
        [SwaggerSchema(description: @"Betreff des Templates")]
        public string Subject { get; set; }
    }
}
