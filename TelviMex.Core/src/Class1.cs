/*
 * Declares an empty public class Class1 with no members.
 */
namespace TelviMex.Core
{
    public class Class1
    {

    }
}
