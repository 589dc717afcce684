// Stand-in for Limilabs Mail.dll (not on NuGet): the members TelviMex.Mail calls, handing on to MailKit/MimeKit.
using MailKit.Net.Pop3;

namespace Limilabs.Client.POP3
{
    /// <summary>POP3; messages are addressed by their UIDL.</summary>
    public class Pop3 : ClientBase<Pop3Client>
    {
        private IList<string> uids;

        public Pop3() : base(new Pop3Client()) { }

        public List<string> GetAll() => (uids = Client.GetMessageUids()).ToList();

        public byte[] GetMessageByUID(string uid)
        {
            using var stream = new MemoryStream();
            Client.GetStream((uids ??= Client.GetMessageUids()).IndexOf(uid)).CopyTo(stream);
            return stream.ToArray();
        }
    }
}
