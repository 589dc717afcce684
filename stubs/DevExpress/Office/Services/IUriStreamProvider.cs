// Stand-in for DevExpress Office File API (not on NuGet): the members TelviMex.Mail/TelviMex.Core call, handing on to AngleSharp/RtfPipe/PreMailer.Net.
namespace DevExpress.Office.Services
{
    public interface IUriStreamProvider
    {
        Stream GetStream(string uri);
    }
}
