/*
 * Supplies DevExpress with image streams by downloading each URI over HTTP and handing back an
 * in-memory copy. The explicit interface member forwards to a private method that returns an empty
 * MemoryStream, never null, whenever creating or fetching the request fails.
 */
using DevExpress.Office.Services;
using System;
using System.IO;
using System.Net;


namespace TelviMex.Core
{


    /// <summary>
    /// Custom Image Loader
    /// </summary>
    public class CustomImageStreamProvider : IUriStreamProvider
    {
        Stream IUriStreamProvider.GetStream(string uri) => IUriStreamProvider_GetStream(uri);




        private Stream IUriStreamProvider_GetStream(string uri)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(uri);
                // Timeout is in milliseconds, so a slow server gives up after one second and
                // yields an empty stream.
                request.Timeout = 1000;
                request.UserAgent = "RichEditDocument";

                try
                {
                    using WebResponse response = request.GetResponse();
                    using Stream stream = response.GetResponseStream();
                    MemoryStream miStream = response.ContentLength > 0 ? new MemoryStream((int)response.ContentLength) : new MemoryStream();
                    stream.CopyTo(miStream);
                    // Rewinds so the caller reads from the start; the response streams are
                    // disposed on return, but the copy is not.
                    miStream.Seek(0, SeekOrigin.Begin);
                    return miStream;
                }
                catch (Exception ex)
                {
                    request.Abort();

                    return new MemoryStream();// If we had an error retrieving the resource return an empty
                }
            }
            catch (Exception ex)
            {
                return new MemoryStream();// If we had an error retrieving the resource return an empty
            }

        }
    }


}
