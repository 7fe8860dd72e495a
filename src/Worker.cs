/*
 * Runs once when the host starts: it checks a fixed response document, loads settings into static
 * fields, saves the participant list and then starts one background thread per enabled feature.
 * Settings must be loaded before the feature flags are read, because the flags are the static
 * fields that SetVariableValue writes. All threads start only if clsCommon.SetGlobalValues
 * succeeds, and each then runs on its own against the shared static state. The threads are
 * background threads, so they do not keep the process alive.
 */
using Microsoft.Extensions.Hosting;
using System;
using System.Threading;
using System.Threading.Tasks;
using CalbeRa._5Service.Helper;
using CalbeRa._5Service.BL;
using System.Runtime.InteropServices;
using Renci.SshNet;
using MySqlConnector;
using System.Data;

namespace CalbeRa._5Service
{
    public class Worker : BackgroundService
    {
        /// <summary>
        /// The thread references are stored only in these fields, and nothing here stops or joins
        /// the threads.
        /// </summary>
        private Thread thTransUpload = null;
        private Thread thTrans = null;
        private Thread thCashTrans = null;
        private Thread thMCashTrans = null;
        private Thread thBlk = null;
        private Thread thChk = null;
        private Thread thVioRecon = null;
        private Thread thReqException = null;
        private Thread thMergeBlk = null;
        /// <summary>
        /// Built when the instance is created, then used when the violation thread starts.
        /// </summary>
        private ThreadStart thStartVio = new ThreadStart(clsICDApi.ViolationUploadToApi);

        /// <summary>
        /// Contains no await, so the whole method runs synchronously before its task completes, and
        /// stoppingToken is never consulted.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            var body = @"<?xml version=""1.0"" encoding=""UTF-8""?><etc:RespChkTxn xmlns:etc=""http://npci.org/etc/schema/""><Head ver=""1.0"" ts=""2026-06-08T00:43:10"" orgId=""XXXX"" msgId=""260608004315879978"" /><Txn id=""260608004315879978"" note="""" refId="""" refUrl="""" ts=""2026-06-08T00:43:10"" type=""ChkTxn"" orgTxnId=""""><TxnStatusReqList><Status txnId=""536743003080626003608"" txnDate=""2026-06-08T00:36:08"" plazaId=""536743"" laneId=""3"" /></TxnStatusReqList><Resp ts=""2026-06-08T00:43:15"" result=""FAILURE"" respCode=""9202"" totReqCnt=""1"" sucessReqCnt=""0""><TxnStatusReqList /></Resp></Txn><Signature xmlns=""http://www.w3.org/2000/09/xmldsig#""><SignedInfo><CanonicalizationMethod Algorithm=""http://www.w3.org/TR/2001/REC-xml-c14n-20010315"" /><SignatureMethod Algorithm=""http://www.w3.org/2001/04/xmldsig-more#rsa-sha256"" /><Reference URI=""""><Transforms><Transform Algorithm=""http://www.w3.org/2000/09/xmldsig#enveloped-signature"" /></Transforms><DigestMethod Algorithm=""http://www.w3.org/2001/04/xmlenc#sha256"" /><DigestValue>cmKONcYcan3B2/aZQEtA2IdMyb5yOT0c3VVQjcMmKrs=</DigestValue></Reference></SignedInfo><SignatureValue>rRbKltwaxE8ZSIbv0ycUb8LaJJ6erErlJOEaGJKTFHyMGt+dJ/dKwpMQ6oWaP6S24PJshD/K4ZTlGKhybjPcwN4lV1xoBY3mcBWNvQyuvE9EUAcZy5p6hdTnAv/GkJP5gz95TI1Fwha6tD8P5n1UlcKWHy196fZGsn42emtFDfpaIvZ4VaoGRjWwcHHg7cQ8JTgxhJrez8dP6+HamoaZYRnWIPgD0kPbCS7a9Z5U80uDODi/H7SUARffuBmcMHDnXn2JrNHocVqQetq+ArCORJ04Qc/5IbEz6bxhtJiGu72yGjvUuZAUzagBBMNIE7/vFP7ccfi1tE6UVaPeVO4TNw==</SignatureValue><KeyInfo><X509Data><X509SubjectName>CN=*.tollvendor.example, O=Sample Toll Vendor Private Limited, L=Sample City, S=Sample State, C=IN</X509SubjectName><X509Certificate>MIIGxDCCBaygAwIBAgIMB40gml6txoZsUDFtMA0GCSqGSIb3DQEBCwUAMFAxCzAJBgNVBAYTAkJFMRkwFwYDVQQKExBHbG9iYWxTaWduIG52LXNhMSYwJAYDVQQDEx1HbG9iYWxTaWduIFJTQSBPViBTU0wgQ0EgMjAxODAeFw0yNTA5MjkwNjU4NTRaFw0yNjEwMzEwNjU4NTNaMIGGMQswCQYDVQQGEwJJTjEUMBIGA1UECBMLTWFoYXJhc2h0cmExDjAMBgNVBAcTBVRoYW5lMTEwLwYDVQQKEyhNYXhpbXVzIEluZm93YXJlIChJbmRpYSkgUHJpdmF0ZSBMaW1pdGVkMR4wHAYDVQQDDBUqLm1heGltdXNpbmZvd2FyZS5jb20wggEiMA0GCSqGSIb3DQEBAQUAA4IBDwAwggEKAoIBAQDIMurNagFs5HZbh29kQ6oORnVwDRadPUaL0kxtFUmWS84qOfiwm7d0SJK4KOYr4GbTQxSI7011uLT/t1c3PdBxfNBJYbbXktL46QUnYl2S5+ViFAKm0Ojq3lS2m+WrbnViBw2hbteGnpBoEWI4Eb+Y+x1iBC4WgcaOlxco8e6IknIvWXPBNbkkonn2Y8jiA8Y4YZgwecFI9UCPjzBNmAhJdo8I1R5HidpwGcm2WBA3cw5/FONuNOU1+MSa1YfabLMpibp6ZeI2njU7ZCOaJULDqKx5AcUeBNclKCan/dsJhDeNIFq85Ph4WwmanNdtb/JyWZz+w+6a6d+1VUHCaq/pAgMBAAGjggNlMIIDYTAOBgNVHQ8BAf8EBAMCBaAwDAYDVR0TAQH/BAIwADCBjgYIKwYBBQUHAQEEgYEwfzBEBggrBgEFBQcwAoY4aHR0cDovL3NlY3VyZS5nbG9iYWxzaWduLmNvbS9jYWNlcnQvZ3Nyc2FvdnNzbGNhMjAxOC5jcnQwNwYIKwYBBQUHMAGGK2h0dHA6Ly9vY3NwLmdsb2JhbHNpZ24uY29tL2dzcnNhb3Zzc2xjYTIwMTgwVgYDVR0gBE8wTTBBBgkrBgEEAaAyARQwNDAyBggrBgEFBQcCARYmaHR0cHM6Ly93d3cuZ2xvYmFsc2lnbi5jb20vcmVwb3NpdG9yeS8wCAYGZ4EMAQICMD8GA1UdHwQ4MDYwNKAyoDCGLmh0dHA6Ly9jcmwuZ2xvYmFsc2lnbi5jb20vZ3Nyc2FvdnNzbGNhMjAxOC5jcmwwNQYDVR0RBC4wLIIVKi5tYXhpbXVzaW5mb3dhcmUuY29tghNtYXhpbXVzaW5mb3dhcmUuY29tMB0GA1UdJQQWMBQGCCsGAQUFBwMBBggrBgEFBQcDAjAfBgNVHSMEGDAWgBT473/yzXhnqN5vjySNiPGHAwKz6zAdBgNVHQ4EFgQUA3mUQUiGShYwe1WMdVhFVtO6US8wggF/BgorBgEEAdZ5AgQCBIIBbwSCAWsBaQB3AJROQ4f67MHvgfMZJCaoGGUBx9NfOAIBP3JnfVU3LhnYAAABmZREdbQAAAQDAEgwRgIhAJ+3B6ocblSaj/C1pynIL9dYYmDIn9RbBiSEPRUKuYZBAiEAp3x/KPXgxSTtH3kuoxIxaNiGQizVD3/gyafJnPx2S7UAdwDLOPcViXyEoURfW8Hd+8lu8ppZzUcKaQWFsMsUwxRY5wAAAZmURHQgAAAEAwBIMEYCIQCqrXovRNF58BnZ/D1nuv9CMpjBKZVlUEDnoYlqh5o4pQIhAL/UWP0aqoklOtfIzHgJjI68bzdaAzgP2nw4qWJ5mNHOAHUAwjF+V0UZo0XufzjespBB68fCIVoiv3/Vta12mtkOUs0AAAGZlER1ggAABAMARjBEAiA/iyWVVzEXuJQ2dt7Zm08uczfw5+stgTW8wWnJsppZMAIgH6ydtLLuBtti460s6N98ocm9j2TSJwCEu8eMhyXt2o0wDQYJKoZIhvcNAQELBQADggEBAEgtwpIV5a3wAWk7lM2A0Y8GOmjf1SEDyeKb3PXFEQllrf7R5nng8uVspFb49A1J+5zNJfLkSa+HwjXTVx4JqfSxRxa1k+OSw3h8IAB42gVCxmUukDMaRyJ6p5HQIiVG32ZNAGZpOGv525oBO+PHSroVgYs6tx48UguboSPoHMB1JG9XIulDDf7m6sp4l4yXRsiouxp75ykzekWPFYSiYkytlLohlc5altDs3VkV9mIm6emvJRqgvSM1zUy6NW0hT1Z+5XlkjSuw+hyCYZrxcvoux/zJiFsiVoiGpYLFgdzls8Q9rqKAO3ZpufTY7KmDrxkq4P976nSdjV0ufMQxivY=</X509Certificate></X509Data></KeyInfo></Signature></etc:RespChkTxn>";
            // This runs before SetVariableValue, so none of the configuration values loaded below
            // are set yet.
            clsCommon.ValdiateCheckTransactionStatus(body);
            SetVariableValue();
            clsRespListParticipant list = new clsRespListParticipant();
            // Called with an empty string.
            list.SaveRespListParticipant("");

            // The result gates every thread start below, and the violation flag starts out equal
            // to it.
            clsSOLRIVIOGlobal.IsThreadStart = clsCommon.SetGlobalValues();
            clsSOLRIVIOGlobal.IsVioThStart = clsSOLRIVIOGlobal.IsThreadStart;

            if (clsSOLRIVIOGlobal.IsThreadStart == true)
            {
                // Only the exact value 1 enables a feature. A setting of 0, 2 or anything else
                // skips it, and so does a flag that kept its default of 0 because SetVariableValue
                // failed first.
                if (ConfigHelper.Config.IsReqPay.Equals(1))
                {
                    // With IsReqPay set, this starts three threads in order: transfer to upload,
                    // detail upload and transaction check.
                    thTransUpload = new Thread(clsICDApi.TransactionTransferToUpload);
                    thTransUpload.IsBackground = true;
                    thTransUpload.Start();
                    if (clsSOLRIVIOGlobal.IsWriteLog == true)
                        Common.WriteLog("OnStart, TransactionTransferToUpload Thread Started Successfully.", true);

                    thTrans = new Thread(clsICDApi.TransactionDetailsUploadToApi);
                    thTrans.IsBackground = true;
                    thTrans.Start();                                      
                    if (clsSOLRIVIOGlobal.IsWriteLog == true)
                        Common.WriteLog("OnStart, TransactionDetailsUploadToApi Thread Started Successfully.", true);
                                        
                    thChk = new Thread(clsICDApi.CheckTransactionRequestFromApi);
                    thChk.IsBackground = true;
                    thChk.Start();
                    if (clsSOLRIVIOGlobal.IsWriteLog == true)
                        Common.WriteLog("OnStart, Check transaction Thread Started Successfully.", true);   
                }
                // IsReqQueryException controls two threads: this blacklist request and the
                // exception query started further down.
                if (ConfigHelper.Config.IsReqQueryException.Equals(1))
                {
                    thBlk = new Thread(clsICDApi.BlacklistRequestFromApi);
                    thBlk.IsBackground = true;
                    thBlk.Start();
                    if (clsSOLRIVIOGlobal.IsWriteLog == true)
                        Common.WriteLog("OnStart, BlacklistRequestFromApi Thread Started Successfully.", true);
                }
                if (ConfigHelper.Config.IsReqViolation.Equals(1))
                {
                    // Already true in this branch, because IsVioThStart was copied from
                    // IsThreadStart above.
                    clsSOLRIVIOGlobal.IsVioThStart = true;
                    thVioRecon = new Thread(thStartVio);
                    thVioRecon.IsBackground = true;
                    thVioRecon.Start();
                    // Unlike the other start messages, this one is logged whether or not
                    // IsWriteLog is set.
                    Common.WriteLog("OnStart, Req Violation Thread Started Successfully.", true);
                }
                if (ConfigHelper.Config.IsReqQueryException.Equals(1))
                {
                    thReqException = new Thread(clsICDApi.ReqQueryException);
                    thReqException.IsBackground = true;
                    thReqException.Start();
                    if (clsSOLRIVIOGlobal.IsWriteLog == true)
                        Common.WriteLog("OnStart, thReqQueryException Thread Started Successfully.", true);
                }
                if (ConfigHelper.Config.IsMergeBlk.Equals(1))
                {
                    thMergeBlk = new Thread(clsICDApi.MergeBlacklistFile);
                    thMergeBlk.IsBackground = true;
                    thMergeBlk.Start();
                    if (clsSOLRIVIOGlobal.IsWriteLog == true)
                        Common.WriteLog("OnStart, MergeBlacklistFile Thread Started Successfully.", true);
                }
                // Cash and manual cash uploads use separate flags, so either can run without the
                // other.
                if (ConfigHelper.Config.IsReqCashPay.Equals(1))
                {
                    thCashTrans = new Thread(clsICDApi.CashTransactionUploadToApi);
                    thCashTrans.IsBackground = true;
                    thCashTrans.Start();
                    if (clsSOLRIVIOGlobal.IsWriteLog == true)
                        Common.WriteLog("OnStart, Cash Transaction Upload To Api Thread Started Successfully.", true);
                }
                if (ConfigHelper.Config.IsReqPayM.Equals(1))
                {
                    thMCashTrans = new Thread(clsICDApi.ReqPayMTransactionToApi);
                    thMCashTrans.IsBackground = true;
                    thMCashTrans.Start();
                    if (clsSOLRIVIOGlobal.IsWriteLog == true)
                        Common.WriteLog("OnStart, Manual Cash Transaction Upload To Api Thread Started Successfully.", true);
                }

                Common.WriteLog("OnStart, Service Started Successfully.", true);
            }
            else
            {
                // None of the threads are started on this path, whatever the feature flags say.
                Common.WriteLog("OnStart, SetGlobalValues() failled. Configuration not found proper.", false);
            }
        }

        // Set global variables
        private void SetVariableValue()
        {
            // A single try covers every step, so the first exception stops the rest. For example,
            // if "IsMergeBlk" is missing, .Value is null, Trim throws, and every later setting
            // keeps its default.
            try
            {
                // Set first so that the conditional start messages in ExecuteAsync are written.
                clsSOLRIVIOGlobal.IsWriteLog = true;
                var serverDetailSection = ConfigHelper.Config.Configuration.GetSection("ServerDb");
                // Convert.ToInt32 returns 0 (None) for a missing "Type" and throws on text that is
                // not a number.
                ConfigHelper.Config.ServerDbType = (ConfigHelper.DbConnectionType)Convert.ToInt32(serverDetailSection.GetSection("Type").Value);
                ConfigHelper.Config.ServerConString = serverDetailSection.GetSection("Connection").Value;

                var file = ConfigHelper.Config.Configuration.GetSection("Drive");
                string drive = file.Value;
                ConfigHelper.Config.Drive = drive;
                // The drive is stored both in ConfigHelper and in clsSOLRIVIOGlobal, and both copies
                // are read elsewhere.
                clsSOLRIVIOGlobal.globalDriveName = drive;
                // These integer flags have no fallback. A missing key makes .Value null, so Trim
                // throws and the catch below ends the method.
                ConfigHelper.Config.IsReqPay = Convert.ToInt32(ConfigHelper.Config.Configuration.GetSection("IsReqPay").Value.Trim());
                ConfigHelper.Config.IsReqQueryException = Convert.ToInt32(ConfigHelper.Config.Configuration.GetSection("IsReqQueryException").Value.Trim());
                ConfigHelper.Config.IsMergeBlk = Convert.ToInt32(ConfigHelper.Config.Configuration.GetSection("IsMergeBlk").Value.Trim());
                ConfigHelper.Config.IsReqViolation = Convert.ToInt32(ConfigHelper.Config.Configuration.GetSection("IsReqViolation").Value.Trim());
                ConfigHelper.Config.IsGenerateViolation = Convert.ToInt32(ConfigHelper.Config.Configuration.GetSection("IsGenerateViolation").Value.Trim());
                ConfigHelper.Config.IsSignApply = Convert.ToInt32(ConfigHelper.Config.Configuration.GetSection("IsSignApply").Value.Trim());
                ConfigHelper.Config.LogDelTime = Convert.ToInt32(ConfigHelper.Config.Configuration.GetSection("LogDelTime").Value.Trim());
                ConfigHelper.Config.ProfilerImagePath = ConfigHelper.Config.Configuration.GetSection("ProfilerImagePath").Value.Trim();
                ConfigHelper.Config.TransactionImagePath = ConfigHelper.Config.Configuration.GetSection("TransactionImagePath").Value.Trim();
                ConfigHelper.Config.IsChangeServerTime = Convert.ToInt32(ConfigHelper.Config.Configuration.GetSection("IsChangeServerTime").Value.Trim());
                // Only Linux gets "/". Every other platform gets a backslash.
                ConfigHelper.Config.Seperator = RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? "/" : "\\";

                // The configured connection string is a format string whose {0} and {1} are filled
                // with the credentials. Any other brace in it makes string.Format throw.
                var conString = string.Format(ConfigHelper.Config.ServerConString, "<DB_USER>", "<DB_PASSWORD>");
                ConfigHelper.Config.ServerConString = conString;
                // The connection string with credentials filled in is written to both holders so
                // that both copies match.
                clsSOLRIVIOGlobal.ServerConString = conString;

                clsICDApi.ftpDestinationpath = ConfigHelper.Config.Configuration.GetSection("SftpImagePath").Value.Trim();
                ConfigHelper.Config.IsCloseToll = ConfigHelper.Config.Configuration.GetSection("IsCloseToll").Value.Trim();
                ConfigHelper.Config.IsReqCashPay = Convert.ToInt32(ConfigHelper.Config.Configuration.GetSection("IsReqCashPay").Value.Trim());
                ConfigHelper.Config.IsNH2 = ConfigHelper.Config.Configuration.GetSection("IsNH2").Value.Trim();
                ConfigHelper.Config.IsSftpDiscFocefully = Convert.ToInt32(ConfigHelper.Config.Configuration.GetSection("IsSftpDiscFocefully").Value.Trim());

                ConfigHelper.Config.IsReqPayM = Convert.ToInt32(ConfigHelper.Config.Configuration.GetSection("IsReqPayM").Value.Trim());
                // PrivateKeyPassword is the only setting with a fallback when the key is missing.
                // Every other missing key ends the method through the catch.
                clsSOLRIVIOGlobal.PrivateKeyPassword = ConfigHelper.Config.Configuration.GetSection("PrivateKeyPassword").Value == null ? "<PRIVATE_KEY_PASSWORD>" : ConfigHelper.Config.Configuration.GetSection("PrivateKeyPassword").Value.Trim();

                ConfigHelper.Config.IsSftpMonitor = Convert.ToInt32(ConfigHelper.Config.Configuration.GetSection("IsSftpMonitor").Value.Trim());
                
                // The connection check runs before the lookup query, which uses the connection
                // string built above.
                MySqlHelperDAL.CheckDbConnection();
                
                // Type 39 rows map an MTTTID to a folder name. Ids 1, 2 and 4 replace the defaults
                // for LPIC images, ICS images and profiler images.
                var dt = MySqlHelperDAL.GetDataTableByQuery($"select MTTTID,ShortDesc from mbelrototabletype where TypeID=39;");
                if(dt != null && dt.Rows.Count > 0)
                {
                    foreach(DataRow dr in dt.Rows)
                    {
                        // A null MTTTID makes Convert throw InvalidCastException, which ends the
                        // loop through the catch.
                        var id = Convert.ToInt32(dr["MTTTID"]);

                        // Ids other than 1, 2 and 4 are ignored. If an id appears twice, the later
                        // row wins.
                        switch (id)
                        {
                            case 1: // lpic image
                            {
                                ConfigHelper.Config.LPICImage = Convert.ToString(dr["ShortDesc"]);
                                break;
                            }
                            case 2: // ics image
                            {
                                ConfigHelper.Config.ICSImage = Convert.ToString(dr["ShortDesc"]);
                                break;
                            }
                            case 4: // profiler
                            {
                                ConfigHelper.Config.ProfilerImage = Convert.ToString(dr["ShortDesc"]);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // When the query returns nothing, the folder names keep their initial values
                    // and only this log line records it.
                    Common.WriteLog("(SetVariableValue) = Image folder name not found in mbelrototabletype", false);
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged, so ExecuteAsync carries on with whatever flags
                // were set before the failure.
                Common.WriteLog("(SetVariableValue) = " + ex.ToString(), false);
            }
        }
    }
}
