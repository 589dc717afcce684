// Stand-in for Limilabs Mail.dll (not on NuGet): the members TelviMex.Mail calls, handing on to MailKit/MimeKit.
using MailKit;
using MailKit.Search;

namespace Limilabs.Client.IMAP
{
    public static class Expression
    {
        public static ICriterion SentSince(DateTime date) => new Criterion(SearchQuery.SentSince(date));

        public static ICriterion UID(Range range) => new Criterion(SearchQuery.Uids(new UniqueIdRange(new UniqueId((uint)range.First), UniqueId.MaxValue)));

        private sealed class Criterion(SearchQuery query) : ICriterion
        {
            SearchQuery ICriterion.Query => query;
        }
    }

    /// <summary>A search condition, built by Expression.</summary>
    public interface ICriterion
    {
        internal SearchQuery Query { get; }
    }

    /// <summary>A UID range open at the top.</summary>
    public sealed class Range
    {
        private Range(long first) => First = first;

        internal long First { get; }

        public static Range From(long first) => new(first);
    }
}
