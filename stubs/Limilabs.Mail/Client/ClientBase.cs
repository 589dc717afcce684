// Stand-in for Limilabs Mail.dll (not on NuGet): the members TelviMex.Mail calls, handing on to MailKit/MimeKit.
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using MailKit;
using MailKit.Security;

namespace Limilabs.Client
{
    /// <summary>Connect, TLS and login of Imap, Pop3 and Smtp. A port of 0 is the protocol's default port.</summary>
    public abstract class ClientBase<T> : IDisposable where T : MailService
    {
        private string host;
        private int port;

        protected ClientBase(T client)
        {
            Client = client;
            Client.ServerCertificateValidationCallback = (_, certificate, chain, errors) =>
            {
                var e = new ServerCertificateValidateEventArgs(certificate, errors);
                ServerCertificateValidate?.Invoke(this, e);
                return e.IsValid;
            };
        }

        public event EventHandler<ServerCertificateValidateEventArgs> ServerCertificateValidate;

        public bool Connected => Client.IsConnected;

        protected T Client { get; }

        public void Connect(string host, int port = 0) => Open(host, port, SecureSocketOptions.None);

        public void ConnectSSL(string host, int port = 0) => Open(host, port, SecureSocketOptions.SslOnConnect);

        /// <summary>MailKit negotiates STARTTLS only while connecting, so this connects again with it.</summary>
        public void StartTLS()
        {
            Client.Disconnect(true);
            Open(host, port, SecureSocketOptions.StartTls);
        }

        /// <summary>Logs in with the strongest mechanism the server offers.</summary>
        public void UseBestLogin(string user, string password) => Client.Authenticate(user, password);

        public void LoginOAUTH2(string user, string accessToken) => Client.Authenticate(new SaslMechanismOAuth2(user, accessToken));

        public void Close() => Client.Disconnect(true);

        public void Dispose() => Client.Dispose();

        private void Open(string host, int port, SecureSocketOptions options)
        {
            this.host = host;
            this.port = port;
            Client.Connect(host, port, options);
        }
    }

    public class ServerCertificateValidateEventArgs : EventArgs
    {
        public ServerCertificateValidateEventArgs(X509Certificate certificate, SslPolicyErrors sslPolicyErrors)
        {
            Certificate = certificate;
            SslPolicyErrors = sslPolicyErrors;
            IsValid = sslPolicyErrors == SslPolicyErrors.None;
        }

        public X509Certificate Certificate { get; }

        public SslPolicyErrors SslPolicyErrors { get; }

        /// <summary>Whether to accept the certificate; starts as "no policy errors".</summary>
        public bool IsValid { get; set; }
    }
}
