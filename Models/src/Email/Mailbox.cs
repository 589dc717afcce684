/*
 * Mailbox id and name as a struct, plus TemplateId, the id of the template the mailbox uses by
 * default.
 */
using Swashbuckle.AspNetCore.Annotations;

namespace Models.Email
{
    public struct Mailbox
    {
        [SwaggerSchema(description: @"Id des Postfachs")]
        public int Id { get; set; }
        [SwaggerSchema(description: @"Name des Postfachs")]
        public string Description { get; set; }
        [SwaggerSchema(description: @"Id des standard Templates")]
        public int TemplateId { get; set; }
    }
}
