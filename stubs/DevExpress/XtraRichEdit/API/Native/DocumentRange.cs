// Stand-in for DevExpress Office File API (not on NuGet): the members TelviMex.Mail/TelviMex.Core call, handing on to AngleSharp/RtfPipe/PreMailer.Net.
namespace DevExpress.XtraRichEdit.API.Native
{
    /// <summary>An offset into the document's text.</summary>
    public class DocumentPosition
    {
        internal DocumentPosition(int offset) => Offset = offset;

        internal int Offset { get; }
    }

    public class DocumentRange
    {
        internal DocumentRange(int start, int length)
        {
            Start = new DocumentPosition(start);
            End = start + length;
        }

        public DocumentPosition Start { get; }

        internal int End { get; }
    }
}
