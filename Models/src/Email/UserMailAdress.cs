/*
 * A Person with an added Email; the empty constructor leaves Email null.
 */
using Models.Super;
using Swashbuckle.AspNetCore.Annotations;

namespace Models.Email
{
    public class UserMailAdress: Person
    {
        [SwaggerSchema(description: @"E-Mail Adresse des Benutzers")]
        public string Email { get; set; }

        public UserMailAdress()
        {

        }

    }
}
