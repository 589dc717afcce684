using System.IO;
using System.Net;

namespace TelviMex.Mail
{
    public
        class CustomImageStreamProvider : DevExpress.Office.Services.IUriStreamProvider
    {
        Stream DevExpress.Office.Services.IUriStreamProvider.GetStream(string uri)
        {
            return IUriStreamProvider_GetStream(uri);
        }
        Stream IUriStreamProvider_GetStream(string uri)
        {
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.UserAgent = "RichEditDocument";
            using var response = request.GetResponse();
            using var serverStream = response.GetResponseStream();
            var ms = new MemoryStream(response.ContentLength > 0 ? (int)response.ContentLength : 0);
            serverStream.CopyTo(ms);
            ms.Seek(0, SeekOrigin.Begin);
            return ms;
        }
    }
}
