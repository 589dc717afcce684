/*
 * Holds one public flag, SchnellBeenden, that other code sets and reads; it starts false.
 */
namespace TelviMex.Mail
{
    public class mPublic
    {
        public bool SchnellBeenden;
    }

}
