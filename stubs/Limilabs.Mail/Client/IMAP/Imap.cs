// Stand-in for Limilabs Mail.dll (not on NuGet): the members TelviMex.Mail calls, handing on to MailKit/MimeKit.
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MimeKit;

namespace Limilabs.Client.IMAP
{
    /// <summary>IMAP on the inbox; message numbers are UIDs.</summary>
    public class Imap : ClientBase<ImapClient>
    {
        public Imap() : base(new ImapClient()) { }

        public void SelectInbox() => Client.Inbox.Open(FolderAccess.ReadWrite);

        public List<long> GetAll() => Uids(SearchQuery.All);

        public ImapSearch Search() => new(this);

        public byte[] GetMessageByUID(long uid)
        {
            using var stream = new MemoryStream();
            Client.Inbox.GetStream(new UniqueId((uint)uid)).CopyTo(stream);
            return stream.ToArray();
        }

        public BodyStructure GetBodyStructureByUID(long uid)
        {
            var summary = Client.Inbox.Fetch(new[] { new UniqueId((uint)uid) }, new FetchRequest(MessageSummaryItems.BodyStructure))[0];
            return new BodyStructure(MimeStructure.Of(summary.UniqueId, summary.HtmlBody), MimeStructure.Of(summary.UniqueId, summary.TextBody));
        }

        public string GetTextByUID(MimeStructure part) => ((TextPart)Client.Inbox.GetBodyPart(part.Uid, part.Part)).Text;

        /// <summary>The full names of the personal folders.</summary>
        public List<string> GetFolders() => Client.GetFolders(Client.PersonalNamespaces[0]).Select(f => f.FullName).ToList();

        internal List<long> Uids(SearchQuery query) => Client.Inbox.Search(query).Select(u => (long)u.Id).ToList();
    }

    public class ImapSearch
    {
        private readonly Imap imap;

        internal ImapSearch(Imap imap) => this.imap = imap;

        /// <summary>The UIDs in the inbox that match.</summary>
        public List<long> Where(ICriterion criterion) => imap.Uids(criterion.Query);
    }
}
