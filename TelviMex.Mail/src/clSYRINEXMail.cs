using TelviMex.Mail;
using System;

namespace TelviMex.Mail
{
    public class clSYRINEXMail
    {
        public event WorkEventsEventHandler WorkEvents;

        public delegate void WorkEventsEventHandler(string Info);

        clPostfachManager PostfachManager = new clPostfachManager();
        clMailsEmpfangen MailsEmpfangen;
        clMailsSenden MailsSenden = new clMailsSenden();

        public clSYRINEXMail()
        {
            MailsEmpfangen = new clMailsEmpfangen();
            try
            {
                var Pfad = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MailLicense.xml");
                if (System.IO.File.Exists(Pfad))
                {
                    System.IO.File.Delete(Pfad);
                }
                System.IO.File.WriteAllText(Pfad, @"<?xml version=""1.0"" encoding=""utf-8""?>
<License>
  <Id>LICENSE_ID_PLACEHOLDER</Id>
  <ProductName>Mail.dll</ProductName>
  <SubscriptionUntil>2026-06-14</SubscriptionUntil>
  <RegisteredTo>Jane Example</RegisteredTo>
  <LicenseType>single developer + 2 years support</LicenseType>
  <BuyerName>Contoso Ltd</BuyerName>
  <Signature xmlns=""http://www.w3.org/2000/09/xmldsig#"">
    <SignedInfo>
      <CanonicalizationMethod Algorithm=""http://www.w3.org/TR/2001/REC-xml-c14n-20010315"" />
      <SignatureMethod Algorithm=""http://www.w3.org/2000/09/xmldsig#rsa-sha1"" />
      <Reference URI="""">
        <Transforms>
          <Transform Algorithm=""http://www.w3.org/2000/09/xmldsig#enveloped-signature"" />
        </Transforms>
        <DigestMethod Algorithm=""http://www.w3.org/2000/09/xmldsig#sha1"" />
        <DigestValue>DIGEST_VALUE_PLACEHOLDER</DigestValue>
      </Reference>
    </SignedInfo>
    <SignatureValue>SIGNATURE_VALUE_PLACEHOLDER</SignatureValue>
  </Signature>
</License>");
            }
            catch (Exception ex)
            {
            }

            MailsEmpfangen.WorkEvents += MailsEmpfangen_WorkEvents;
        }

        public void sSchnellBeenden()
        {
            TelviMex.Mail.mDatenbankPublic.SchnellBeenden = true;
        }

        public cl_Mail_Postfach GetPostfach(int ID)
        {
            return PostfachManager.GetPostfach(ID);
        }

        public cl_Mail_Postfach[] GetAllAccounts(int Mitarbeiter, bool AuchGlobale = false, int PostfachID = 0)
        {
            return PostfachManager.GetAllAccounts(Mitarbeiter, AuchGlobale, PostfachID);
        }

        public string GetRegelXML(clRegel[] Regeln)
        {
            return PostfachManager.GetRegelnAsXML(Regeln);
        }

        public bool VerbindungTesten(cl_Mail_Postfach Anmeldung)
        {
            return PostfachManager.VerbindungTesten(Anmeldung);
        }
        public TelviMex.Core.Models.clTemplateTicket MailZuTicket(ref TelviMex.Core.Models.clTemplateTicket Ticket, cl_SYRINEXMail_Inhalt Mail, cl_Mail_Postfach Postfach = null)
        {
            var mz = new clMailzuTicket();
            return mz.MailZuTicket(ref Ticket, Mail, Postfach);
        }
        public int MailZuTicket(TelviMex.Core.Models.clTemplateTicket Ticket)
        {
            var mz = new clMailzuTicket();
            return mz.MailZuTicket(ref Ticket);
        }

        public void LoadNewMailsV2(cl_Mail_Postfach Anmeldung, DateTime Startdatum = default, bool ManuelleAuswahl = false)
        {
            MailsEmpfangen.LoadNewMails(Anmeldung, Startdatum, ManuelleAuswahl);
        }

        public Limilabs.Mail.IMail GetMailByFile(string pfad)
        {
            var mf = new clMailFromFile();
            return mf.GetMailByFile(pfad);
        }

        public string SendMail(cl_Mail_Postfach Anmeldung, cl_SYRINEXMail_Inhalt Mail)
        {
            return MailsSenden.SendMail(Anmeldung, Mail);
        }

        public void SendMailFromServer(cl_Mail_Postfach Anmeldung)
        {
            MailsSenden.SendMailFromServer(Anmeldung);
        }

        public string TestPostfaecher(cl_Mail_Postfach Postfach)
        {
            var folVer = new clOrdnerVerwaltung();
            folVer.GetFolders(Postfach);
            return null;
        }
        void MailsEmpfangen_WorkEvents(string Info)
        {
            WorkEvents?.Invoke(Info);
        }

    }
}
