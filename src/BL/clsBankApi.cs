/*
 * Signs an XML payload, saves a copy on disk and posts it over HTTP to a configured endpoint,
 * recording the outcome on the clsApiResponse the caller passes in and returning that same object.
 * Each upload or request method follows one path: stamp the request time, call
 * clsCommon.SignXmlFile, save the signed text (or the raw text when signing failed) under
 * TransactionsPath, and post only when signing succeeded. The length of clsSOLRIVIOGlobal.ClientID
 * picks the transport: under two characters means a plain handler with no extra headers; otherwise
 * GetCertificate supplies client certificates and the client id and secret go out as headers.
 * Exceptions are caught, logged and turned into RequestError instead of being thrown to the
 * caller.
 */
using CalbeRa._5Service.Helper;
using System;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace CalbeRa._5Service.BL
{
    public class clsBankApi
    {

        /// <summary>
        /// Posts a ReqPay payload to ReqPayApiPath and counts only status 202 as success. Unlike
        /// the Request methods, it does not clear isUpload at the start. So an unsigned payload, or
        /// a failure handled by the inner catch, leaves isUpload and RequestError as the caller
        /// passed them in.
        /// </summary>
        public static clsApiResponse UploadTransactionDetailsUsigApi(clsApiResponse clsApi, string TransactionDetails)
        {
            HttpClient httpClient;
            try
            {
                clsApi.RequestTime = DateTime.Now;
                // Both times are overwritten with the send time, so any TransactionDateTime the
                // caller set is lost.
                clsApi.TransactionDateTime = DateTime.Now;
                // Every backslash character is removed before signing, so neither the signed text
                // nor the saved copy contains one. A null payload throws here and lands in the
                // outer catch.
                TransactionDetails = TransactionDetails.Replace("\\", "");

                // isSigned reports whether signing worked. When it is false, nothing is posted,
                // nothing is logged, and the method returns with only the two times changed.
                string signedXml = clsCommon.SignXmlFile(TransactionDetails, out bool isSigned);
                // The copy is written before any network call, so a record exists even when the
                // post fails. It is named by TollRequestNo under a ReqPay folder joined with the
                // configured separator.
                clsCommon.SaveFileToNotePad(clsSOLRIVIOGlobal.TransactionsPath + ConfigHelper.Config.Seperator + "ReqPay", clsApi.TollRequestNo.ToString(), isSigned ? signedXml : TransactionDetails);
                if (isSigned)
                {
                    // A ClientID shorter than two characters selects the plain endpoint with no
                    // client certificate and no id or secret headers; any longer value selects the
                    // certificate branch below.
                    if (Convert.ToString(clsSOLRIVIOGlobal.ClientID).Length < 2)
                    {
                        using (httpClient = new HttpClient())
                        {
                            try
                            {
                                StringContent content = new StringContent(signedXml, Encoding.UTF8, "application/xml");
                                // This branch allows 10 seconds, while the certificate branch
                                // allows 3. A timeout surfaces from Wait as an exception that the
                                // inner catch handles.
                                httpClient.Timeout = TimeSpan.FromSeconds(10);

                                var postTask = httpClient.PostAsync(clsSOLRIVIOGlobal.ReqPayApiPath, content);
                                // Blocks the calling thread until the reply arrives; a failed or
                                // cancelled post is rethrown here wrapped in an
                                // AggregateException.
                                postTask.Wait();

                                string json = postTask.Result.Content.ReadAsStringAsync().Result;
                                var msg = postTask.Result;
                                HttpStatusCode statusCode = msg.StatusCode;
                                int iStatusCode = (int)msg.StatusCode;
                                // Produces text such as " StatusCode=202(Accepted)", with a
                                // leading space and the numeric code first.
                                clsApi.RequestStatus = " StatusCode=" + iStatusCode + "(" + statusCode + ")";
                                clsApi.Result = json;

                                // Only 202 counts as success; any other code, 200 included, marks
                                // the upload as failed.
                                if (iStatusCode.Equals(202))
                                {
                                    clsApi.ResponseTime = DateTime.Now;
                                    clsApi.isUpload = true;
                                }
                                else
                                {
                                    clsApi.isUpload = false;
                                    // The order is the reverse of RequestStatus, for example
                                    // "StatusCode=BadRequest(400), Message=" followed by the reply
                                    // body.
                                    clsApi.RequestError = "StatusCode=" + statusCode + "(" + iStatusCode + "), Message=" + json;
                                    Common.WriteLog("UploadTransactionDetailsUsigApi(_) " + clsApi.RequestError + ", TollRequestNo.=" + clsApi.TollRequestNo.ToString() + ", HTransactionNumber=" + clsApi.CCHTRANSACTIONID, false, 1);
                                }
                            }
                            catch (Exception exInner)
                            {
                                // This inner catch only logs. isUpload, RequestError and
                                // ResponseTime keep their earlier values, and the outer catch
                                // never sees these failures.
                                Common.WriteLog("UploadTransactionDetailsUsigApi(1) " + exInner.ToString() + ", TollRequestNo.=" + clsApi.TollRequestNo.ToString() + ", HTransactionNumber=" + clsApi.CCHTRANSACTIONID, false, 1);
                            }
                        }
                    }
                    else
                    {
                        // If loading a certificate fails, GetCertificate still returns a handler,
                        // just one without client certificates, and the post goes ahead with it.
                        HttpClientHandler httpClientHandler = GetCertificate();
                        using (httpClient = new HttpClient(httpClientHandler))
                        {

                            // The headers are added to a new HttpClient on every call. Disposing
                            // that client at the end of the using block also disposes the handler
                            // it was given.
                            httpClient.DefaultRequestHeaders.Add("X-IBM-Client-Secret", clsSOLRIVIOGlobal.ClientSecret);
                            httpClient.DefaultRequestHeaders.Add("X-IBM-Client-Id", clsSOLRIVIOGlobal.ClientID);
                            StringContent content = new StringContent(signedXml, Encoding.UTF8, "application/xml");
                            httpClient.Timeout = TimeSpan.FromSeconds(3);

                            var postTask = httpClient.PostAsync(clsSOLRIVIOGlobal.ReqPayApiPath, content);
                            postTask.Wait();

                            string json = postTask.Result.Content.ReadAsStringAsync().Result;
                            var msg = postTask.Result;
                            HttpStatusCode statusCode = msg.StatusCode;
                            int iStatusCode = (int)msg.StatusCode;
                            clsApi.RequestStatus = " StatusCode=" + iStatusCode + "(" + statusCode + ")";
                            clsApi.Result = json;

                            if (iStatusCode.Equals(202))
                            {
                                clsApi.ResponseTime = DateTime.Now;
                                clsApi.isUpload = true;
                            }
                            else
                            {
                                clsApi.isUpload = false;
                                clsApi.RequestError = "StatusCode=" + statusCode + "(" + iStatusCode + "), Message=" + json;
                                Common.WriteLog("UploadTransactionDetailsUsigApi() " + clsApi.RequestError + ", TollRequestNo.=" + clsApi.TollRequestNo.ToString(), false, 1);
                            }

                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Reached by failures outside the inner catch, such as signing, saving, or any
                // error in the certificate branch's post. ResponseTime then records the moment of
                // failure instead of a reply.
                clsApi.isUpload = false;
                clsApi.ResponseTime = DateTime.Now;
                clsApi.RequestError = ex.Message;
                Common.WriteLog("UploadTransactionDetailsUsigApi() " + ex.ToString() + ", TollRequestNo.=" + clsApi.TollRequestNo.ToString() + ", HTransactionNumber=" + clsApi.CCHTRANSACTIONID, false, 1);
            }

            // Returns the argument itself, so the caller's object is already updated whether or
            // not the return value is used.
            return clsApi;
        }
        
        /// <summary>
        /// Same flow as UploadTransactionDetailsUsigApi, but for ReqCashPayApiPath, saving under
        /// ReqCashPay. Both branches wait 3 seconds and there is no inner catch, so every transport
        /// failure reaches the outer catch and sets isUpload to false.
        /// </summary>
        public static clsApiResponse UploadCashTransactionDetailsUsigApi(clsApiResponse clsApi, string TransactionDetails)
        {
            HttpClient httpClient;
            try
            {
                clsApi.RequestTime = DateTime.Now;
                clsApi.TransactionDateTime = DateTime.Now;
                TransactionDetails = TransactionDetails.Replace("\\", "");

                string signedXml = clsCommon.SignXmlFile(TransactionDetails, out bool isSigned);
                clsCommon.SaveFileToNotePad(clsSOLRIVIOGlobal.TransactionsPath + ConfigHelper.Config.Seperator + "ReqCashPay", clsApi.TollRequestNo.ToString(), isSigned ? signedXml : TransactionDetails);
                // As in the other upload methods, an unsigned payload is saved but never posted,
                // and isUpload keeps whatever value it came in with.
                if (isSigned)
                {
                    if (Convert.ToString(clsSOLRIVIOGlobal.ClientID).Length < 2)
                    {
                        using (httpClient = new HttpClient())
                        {

                            StringContent content = new StringContent(signedXml, Encoding.UTF8, "application/xml");
                            httpClient.Timeout = TimeSpan.FromSeconds(3);

                            var postTask = httpClient.PostAsync(clsSOLRIVIOGlobal.ReqCashPayApiPath, content);
                            postTask.Wait();

                            // Result blocks until the body has been read. The body is stored in
                            // Result whatever the status code, so a rejection's explanation is
                            // kept.
                            string json = postTask.Result.Content.ReadAsStringAsync().Result;

                            var msg = postTask.Result;
                            HttpStatusCode statusCode = msg.StatusCode;
                            int iStatusCode = (int)msg.StatusCode;
                            clsApi.RequestStatus = " StatusCode=" + iStatusCode + "(" + statusCode + ")";
                            clsApi.Result = json;

                            if (iStatusCode.Equals(202))
                            {
                                clsApi.ResponseTime = DateTime.Now;
                                clsApi.isUpload = true;
                            }
                            else
                            {
                                clsApi.isUpload = false;
                                clsApi.RequestError = "StatusCode=" + statusCode + "(" + iStatusCode + "), Message=" + json;
                                Common.WriteLog("UploadTransactionDetailsUsigApi() " + clsApi.RequestError + ", TollRequestNo.=" + clsApi.TollRequestNo.ToString(), false, 9);
                            }

                        }
                    }
                    else
                    {
                        HttpClientHandler httpClientHandler = GetCertificate();
                        using (httpClient = new HttpClient(httpClientHandler))
                        {

                            httpClient.DefaultRequestHeaders.Add("X-IBM-Client-Secret", clsSOLRIVIOGlobal.ClientSecret);
                            httpClient.DefaultRequestHeaders.Add("X-IBM-Client-Id", clsSOLRIVIOGlobal.ClientID);
                            StringContent content = new StringContent(signedXml, Encoding.UTF8, "application/xml");
                            httpClient.Timeout = TimeSpan.FromSeconds(3);

                            var postTask = httpClient.PostAsync(clsSOLRIVIOGlobal.ReqCashPayApiPath, content);
                            postTask.Wait();

                            string json = postTask.Result.Content.ReadAsStringAsync().Result;

                            var msg = postTask.Result;
                            HttpStatusCode statusCode = msg.StatusCode;
                            int iStatusCode = (int)msg.StatusCode;
                            clsApi.RequestStatus = " StatusCode=" + iStatusCode + "(" + statusCode + ")";
                            clsApi.Result = json;

                            if (iStatusCode.Equals(202))
                            {
                                // ResponseTime is set only on a 202 or in the catch; any other
                                // status code leaves it unchanged.
                                clsApi.ResponseTime = DateTime.Now;
                                clsApi.isUpload = true;
                            }
                            else
                            {
                                clsApi.isUpload = false;
                                clsApi.RequestError = "StatusCode=" + statusCode + "(" + iStatusCode + "), Message=" + json;
                                Common.WriteLog("UploadTransactionDetailsUsigApi() " + clsApi.RequestError + ", TollRequestNo.=" + clsApi.TollRequestNo.ToString(), false, 9);
                            }

                        }
                    }
                }


            }
            catch (Exception ex)
            {
                clsApi.isUpload = false;
                clsApi.ResponseTime = DateTime.Now;
                clsApi.RequestError = ex.Message;
                // Logs only the exception message, not the full exception text that
                // UploadTransactionDetailsUsigApi logs.
                Common.WriteLog("UploadTransactionDetailsUsigApi() " + ex.Message + ", TollRequestNo.=" + clsApi.TollRequestNo.ToString(), false, 1);
            }

            return clsApi;
        }

        /// <summary>
        /// Same flow again, posting to ReqPayMApiPath and saving under a ReqCashPayM folder. Copies
        /// therefore stay apart from ReqCashPay ones even when they share a TollRequestNo.
        /// </summary>
        public static clsApiResponse UploadMCashTransactionDetailsUsigApi(clsApiResponse clsApi, string TransactionDetails)
        {
            HttpClient httpClient;
            try
            {
                clsApi.RequestTime = DateTime.Now;
                clsApi.TransactionDateTime = DateTime.Now;
                TransactionDetails = TransactionDetails.Replace("\\", "");

                string signedXml = clsCommon.SignXmlFile(TransactionDetails, out bool isSigned);
                clsCommon.SaveFileToNotePad(clsSOLRIVIOGlobal.TransactionsPath + ConfigHelper.Config.Seperator + "ReqCashPayM", clsApi.TollRequestNo.ToString(), isSigned ? signedXml : TransactionDetails);
                if (isSigned)
                {
                    if (Convert.ToString(clsSOLRIVIOGlobal.ClientID).Length < 2)
                    {
                        using (httpClient = new HttpClient())
                        {

                            StringContent content = new StringContent(signedXml, Encoding.UTF8, "application/xml");
                            // The plain branch waits 3 seconds before the post throws and the
                            // outer catch records the failure.
                            httpClient.Timeout = TimeSpan.FromSeconds(3);

                            var postTask = httpClient.PostAsync(clsSOLRIVIOGlobal.ReqPayMApiPath, content);
                            postTask.Wait();

                            string json = postTask.Result.Content.ReadAsStringAsync().Result;

                            var msg = postTask.Result;
                            HttpStatusCode statusCode = msg.StatusCode;
                            int iStatusCode = (int)msg.StatusCode;
                            clsApi.RequestStatus = " StatusCode=" + iStatusCode + "(" + statusCode + ")";
                            clsApi.Result = json;

                            if (iStatusCode.Equals(202))
                            {
                                clsApi.ResponseTime = DateTime.Now;
                                clsApi.isUpload = true;
                            }
                            else
                            {
                                clsApi.isUpload = false;
                                clsApi.RequestError = "StatusCode=" + statusCode + "(" + iStatusCode + "), Message=" + json;
                                Common.WriteLog("UploadMCashTransactionDetailsUsigApi() " + clsApi.RequestError + ", TollRequestNo.=" + clsApi.TollRequestNo.ToString(), false, 11);
                            }

                        }
                    }
                    else
                    {
                        HttpClientHandler httpClientHandler = GetCertificate();
                        using (httpClient = new HttpClient(httpClientHandler))
                        {

                            httpClient.DefaultRequestHeaders.Add("X-IBM-Client-Secret", clsSOLRIVIOGlobal.ClientSecret);
                            httpClient.DefaultRequestHeaders.Add("X-IBM-Client-Id", clsSOLRIVIOGlobal.ClientID);
                            StringContent content = new StringContent(signedXml, Encoding.UTF8, "application/xml");

                            // No Timeout is set on this branch, so HttpClient's default of 100
                            // seconds applies instead of the 3 seconds used by the plain branch.
                            var postTask = httpClient.PostAsync(clsSOLRIVIOGlobal.ReqPayMApiPath, content);
                            postTask.Wait();

                            string json = postTask.Result.Content.ReadAsStringAsync().Result;

                            var msg = postTask.Result;
                            HttpStatusCode statusCode = msg.StatusCode;
                            int iStatusCode = (int)msg.StatusCode;
                            clsApi.RequestStatus = " StatusCode=" + iStatusCode + "(" + statusCode + ")";
                            clsApi.Result = json;

                            if (iStatusCode.Equals(202))
                            {
                                clsApi.ResponseTime = DateTime.Now;
                                clsApi.isUpload = true;
                            }
                            else
                            {
                                clsApi.isUpload = false;
                                clsApi.RequestError = "StatusCode=" + statusCode + "(" + iStatusCode + "), Message=" + json;
                                Common.WriteLog("UploadMCashTransactionDetailsUsigApi() " + clsApi.RequestError + ", TollRequestNo.=" + clsApi.TollRequestNo.ToString(), false, 11);
                            }

                        }
                    }
                }


            }
            catch (Exception ex)
            {
                clsApi.isUpload = false;
                clsApi.ResponseTime = DateTime.Now;
                clsApi.RequestError = ex.Message;
                Common.WriteLog("UploadTransactionDetailsUsigApi() " + ex.Message + ", TollRequestNo.=" + clsApi.TollRequestNo.ToString(), false, 11);
            }

            return clsApi;
        }
        /// <summary>
        /// Shared by every RequestUsigApi call, so only one such request runs at a time across
        /// threads. Each holder keeps it through signing, saving and a post of up to 3 seconds. The
        /// other methods never take it.
        /// </summary>
        static object thisLock = new object();
        /// <summary>
        /// Posts Details to a caller-chosen ApiPath and saves the copy under a folder named by
        /// clsApi.ReqFor. It counts 202 as success, and unlike the Upload methods it does not strip
        /// backslashes.
        /// </summary>
        public static clsApiResponse RequestUsigApi(clsApiResponse clsApi, string ApiPath, string Details)
        {
            lock (thisLock)
            {
                HttpClient httpClient;
                string signedXml = "";
                try
                {
                    clsApi.RequestTime = DateTime.Now;
                    clsApi.TransactionDateTime = DateTime.Now;
                    // Cleared first, so every path that does not reach a 202 reply, including an
                    // unsigned payload, returns isUpload false.
                    clsApi.isUpload = false;

                    signedXml = clsCommon.SignXmlFile(Details, out bool isSigned);
                    clsCommon.SaveFileToNotePad(clsSOLRIVIOGlobal.TransactionsPath + ConfigHelper.Config.Seperator + clsApi.ReqFor, clsApi.TollRequestNo.ToString(), isSigned ? signedXml : Details);
                    if (isSigned)
                    {
                        if (Convert.ToString(clsSOLRIVIOGlobal.ClientID).Length < 2)
                        {

                            HttpClientHandler httpClientHandler = new HttpClientHandler();

                            // Accepts the server certificate only when the platform's own checks
                            // reported no policy errors, so a name mismatch or an untrusted chain
                            // makes the post throw.
                            httpClientHandler.ServerCertificateCustomValidationCallback = (sender, cert, chain, sslPolicyErrors) =>
                            {

                                return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                            };

                            using (httpClient = new HttpClient(httpClientHandler))
                            {

                                StringContent content = new StringContent(signedXml, Encoding.UTF8, "application/xml");
                                httpClient.Timeout = TimeSpan.FromSeconds(3);

                                var postTask = httpClient.PostAsync(ApiPath, content);
                                postTask.Wait();

                                string json = postTask.Result.Content.ReadAsStringAsync().Result;
                                var msg = postTask.Result;
                                HttpStatusCode statusCode = msg.StatusCode;
                                int iStatusCode = (int)msg.StatusCode;
                                clsApi.RequestStatus = " StatusCode=" + iStatusCode + "(" + statusCode + ")";
                                clsApi.Result = json;

                                if (iStatusCode.Equals(202))
                                {
                                    clsApi.ResponseTime = DateTime.Now;
                                    clsApi.isUpload = true;
                                }
                                else
                                {
                                    clsApi.isUpload = false;
                                    // Unlike the Upload methods, the numeric code is left out,
                                    // giving for example "StatusCode=BadRequest, Message=" plus
                                    // the body.
                                    clsApi.RequestError = "StatusCode=" + statusCode + ", Message=" + json;
                                    // This branch logs the whole request message text, while the
                                    // certificate branch logs only its URI.
                                    Common.WriteLog("RequestUsigApi()StatusCode=" + msg.StatusCode.ToString() + ", RequestMessage=" + msg.RequestMessage.ToString() + ", TollRequestNo.=" + clsApi.TollRequestNo.ToString(), false, 0);
                                }

                            }
                        }
                        else
                        {
                            HttpClientHandler httpClientHandler = GetCertificate();
                            using (httpClient = new HttpClient(httpClientHandler))
                            {

                                httpClient.DefaultRequestHeaders.Add("X-IBM-Client-Secret", clsSOLRIVIOGlobal.ClientSecret);
                                httpClient.DefaultRequestHeaders.Add("X-IBM-Client-Id", clsSOLRIVIOGlobal.ClientID);
                                StringContent content = new StringContent(signedXml, Encoding.UTF8, "application/xml");
                                // Both branches here wait 3 seconds. Because the lock is held
                                // meanwhile, a slow endpoint delays every queued RequestUsigApi
                                // caller by up to that long.
                                httpClient.Timeout = TimeSpan.FromSeconds(3);

                                var postTask = httpClient.PostAsync(ApiPath, content);
                                postTask.Wait();

                                string json = postTask.Result.Content.ReadAsStringAsync().Result;
                                var msg = postTask.Result;
                                HttpStatusCode statusCode = msg.StatusCode;
                                int iStatusCode = (int)msg.StatusCode;
                                clsApi.RequestStatus = " StatusCode=" + iStatusCode + "(" + statusCode + ")";
                                clsApi.Result = json;

                                if (iStatusCode.Equals(202))
                                {
                                    clsApi.ResponseTime = DateTime.Now;
                                    clsApi.isUpload = true;
                                }
                                else
                                {
                                    clsApi.isUpload = false;
                                    clsApi.RequestError = "StatusCode=" + statusCode + ", Message=" + json;
                                    Common.WriteLog("RequestUsigApi()StatusCode=" + msg.StatusCode.ToString() + ", RequestMessage=" + msg.RequestMessage.RequestUri + ", TollRequestNo.=" + clsApi.TollRequestNo.ToString(), false, 0);
                                }
                            }
                        }
                    }
                    else
                        Common.WriteLog("RequestUsigApi(ProblemInSignature) " + signedXml + ", TollRequestNo.=" + clsApi.TollRequestNo.ToString(), false, 0);
                }
                catch (Exception ex)
                {
                    // Any exception, including a wrapped timeout from Wait, ends here. isUpload
                    // was already false, and RequestError receives the outer exception's message.
                    clsApi.isUpload = false;
                    clsApi.ResponseTime = DateTime.Now;
                    clsApi.RequestError = ex.Message;
                    Common.WriteLog("RequestUsigApi() " + ex.ToString() + ", TollRequestNo.=" + clsApi.TollRequestNo.ToString(), false, 0);
                }
                // Returned inside the lock, so the next caller starts only after this result is
                // complete.
                return clsApi;
            }
        }


        /// <summary>
        /// Synchronous variant without the lock. It counts 200 rather than 202 as success, waits 4
        /// seconds on the plain branch and 30 on the certificate branch, and passes type as the
        /// last argument of every WriteLog call.
        /// </summary>
        public static clsApiResponse RequestUsigSynchApi(clsApiResponse clsApi, string ApiPath, string Details, int type = 0)
        {
            HttpClient httpClient;
            try
            {
                clsApi.RequestTime = DateTime.Now;
                clsApi.TransactionDateTime = DateTime.Now;
                clsApi.isUpload = false;

                // Signs Details exactly as given, with no backslash stripping.
                string signedXml = clsCommon.SignXmlFile(Details, out bool isSigned);
                clsCommon.SaveFileToNotePad(clsSOLRIVIOGlobal.TransactionsPath + ConfigHelper.Config.Seperator + clsApi.ReqFor, clsApi.TollRequestNo.ToString(), isSigned ? signedXml : Details);
                if (isSigned)
                {
                    if (Convert.ToString(clsSOLRIVIOGlobal.ClientID).Length < 2)
                    {

                        HttpClientHandler httpClientHandler = new HttpClientHandler();

                        httpClientHandler.ServerCertificateCustomValidationCallback = (sender, cert, chain, sslPolicyErrors) =>
                        {

                            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                        };

                        using (httpClient = new HttpClient(httpClientHandler))
                        {

                            StringContent content = new StringContent(signedXml, Encoding.UTF8, "application/xml");
                            httpClient.Timeout = TimeSpan.FromSeconds(4);

                            var postTask = httpClient.PostAsync(ApiPath, content);
                            postTask.Wait();

                            string json = postTask.Result.Content.ReadAsStringAsync().Result;
                            var msg = postTask.Result;
                            HttpStatusCode statusCode = msg.StatusCode;
                            int iStatusCode = (int)msg.StatusCode;
                            clsApi.RequestStatus = " StatusCode=" + iStatusCode + "(" + statusCode + ")";
                            clsApi.Result = json;

                            // Any code other than 200, including 202, leaves isUpload false and
                            // records RequestError.
                            if (iStatusCode.Equals(200))
                            {
                                clsApi.ResponseTime = DateTime.Now;
                                clsApi.isUpload = true;
                            }
                            else
                            {
                                clsApi.isUpload = false;
                                clsApi.RequestError = "StatusCode=" + statusCode + ", Message=" + json;
                                Common.WriteLog("RequestUsigSynchApi() StatusCode=" + msg.StatusCode.ToString() + ", RequestMessage=" + msg.RequestMessage.ToString() + ", TollRequestNo.=" + clsApi.TollRequestNo.ToString(), false, type);
                            }

                        }
                    }
                    else
                    {
                        HttpClientHandler httpClientHandler = GetCertificate();
                        using (httpClient = new HttpClient(httpClientHandler))
                        {

                            httpClient.DefaultRequestHeaders.Add("X-IBM-Client-Secret", clsSOLRIVIOGlobal.ClientSecret);
                            httpClient.DefaultRequestHeaders.Add("X-IBM-Client-Id", clsSOLRIVIOGlobal.ClientID);
                            StringContent content = new StringContent(signedXml, Encoding.UTF8, "application/xml");
                            // The certificate branch allows 30 seconds, compared with 4 on the
                            // plain branch.
                            httpClient.Timeout = TimeSpan.FromSeconds(30);

                            var postTask = httpClient.PostAsync(ApiPath, content);
                            postTask.Wait();

                            string json = postTask.Result.Content.ReadAsStringAsync().Result;
                            var msg = postTask.Result;
                            HttpStatusCode statusCode = msg.StatusCode;
                            int iStatusCode = (int)msg.StatusCode;
                            clsApi.RequestStatus = " StatusCode=" + iStatusCode + "(" + statusCode + ")";
                            clsApi.Result = json;

                            if (iStatusCode.Equals(200))
                            {
                                clsApi.ResponseTime = DateTime.Now;
                                clsApi.isUpload = true;
                            }
                            else
                            {
                                clsApi.isUpload = false;
                                clsApi.RequestError = "StatusCode=" + statusCode + ", Message=" + json;
                                Common.WriteLog("RequestUsigSynchApi() StatusCode=" + msg.StatusCode.ToString() + ", RequestMessage=" + msg.RequestMessage.RequestUri + ", TollRequestNo.=" + clsApi.TollRequestNo.ToString(), false, type);
                            }

                        }
                    }
                }
                else
                    Common.WriteLog("RequestUsigSynchApi() (ProblemInSignature) " + signedXml + ", TollRequestNo.=" + clsApi.TollRequestNo.ToString(), false, type);
            }
            catch (Exception ex)
            {
                // ResponseTime here marks when the failure was caught, not when a reply arrived.
                clsApi.isUpload = false;
                clsApi.ResponseTime = DateTime.Now;
                clsApi.RequestError = ex.Message;
                Common.WriteLog("RequestUsigSynchApi() " + ex.ToString() + ", TollRequestNo.=" + clsApi.TollRequestNo.ToString(), false, type);
            }
            return clsApi;
        }

        /// <summary>
        /// Async form of RequestUsigSynchApi with the same folder, timeouts, headers and 200
        /// success rule. Because the post is awaited instead of waited on, exceptions arrive
        /// unwrapped, so RequestError holds the inner message, such as a cancellation's, rather
        /// than an AggregateException's.
        /// </summary>
        public static async System.Threading.Tasks.Task<clsApiResponse> RequestUsingAsyncApi(clsApiResponse clsApi, string apiPath, string details, int type = 0)
        {
            try
            {
                clsApi.RequestTime = DateTime.Now;
                clsApi.TransactionDateTime = DateTime.Now;
                clsApi.isUpload = false;

                string signedXml = clsCommon.SignXmlFile(details, out bool isSigned);
                clsCommon.SaveFileToNotePad(clsSOLRIVIOGlobal.TransactionsPath + ConfigHelper.Config.Seperator + clsApi.ReqFor, clsApi.TollRequestNo.ToString(), isSigned ? signedXml : details);

                // An unsigned payload returns early with isUpload false and nothing posted;
                // RequestError is left as passed in.
                if (!isSigned)
                {
                    Common.WriteLog($"RequestUsingAsyncApi() (ProblemInSignature) {signedXml}, TollRequestNo={clsApi.TollRequestNo}", false, type);
                    return clsApi;
                }

                // Same two-character ClientID test as the other methods: a shorter value gives a
                // plain handler with the no-policy-error check, and any other value gives
                // GetCertificate's handler.
                var httpClient = Convert.ToString(clsSOLRIVIOGlobal.ClientID).Length < 2
                    ? new HttpClient(new HttpClientHandler
                    {
                        ServerCertificateCustomValidationCallback = (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None
                    })
                    : new HttpClient(GetCertificate());

                // Disposing the client also disposes whichever handler was chosen above.
                using (httpClient)
                {
                    // The id and secret headers go only with the certificate handler, matching the
                    // synchronous methods.
                    if (Convert.ToString(clsSOLRIVIOGlobal.ClientID).Length >= 2)
                    {
                        httpClient.DefaultRequestHeaders.Add("X-IBM-Client-Secret", clsSOLRIVIOGlobal.ClientSecret);
                        httpClient.DefaultRequestHeaders.Add("X-IBM-Client-Id", clsSOLRIVIOGlobal.ClientID);
                    }

                    // For example, a one-character ClientID waits 4 seconds and a longer one waits
                    // 30.
                    httpClient.Timeout = Convert.ToString(clsSOLRIVIOGlobal.ClientID).Length < 2
                        ? TimeSpan.FromSeconds(4)
                        : TimeSpan.FromSeconds(30);

                    StringContent content = new StringContent(signedXml, Encoding.UTF8, "application/xml");
                    var response = await httpClient.PostAsync(apiPath, content);
                    string json = await response.Content.ReadAsStringAsync();
                    HttpStatusCode statusCode = response.StatusCode;
                    int iStatusCode = (int)statusCode;
                    clsApi.RequestStatus = $" StatusCode={iStatusCode}({statusCode})";
                    clsApi.Result = json;

                    // Only 200 sets ResponseTime and isUpload; any other code falls through to the
                    // error record below.
                    if (iStatusCode == 200)
                    {
                        clsApi.ResponseTime = DateTime.Now;
                        clsApi.isUpload = true;
                    }
                    else
                    {
                        clsApi.isUpload = false;
                        clsApi.RequestError = $"StatusCode={statusCode}, Message={json}";
                        // The null-conditional keeps this log line from throwing when the response
                        // carries no request message.
                        Common.WriteLog($"RequestUsingAsyncApi() StatusCode={statusCode}, RequestMessage={response.RequestMessage?.RequestUri}, TollRequestNo={clsApi.TollRequestNo}", false, type);
                    }
                }
            }
            catch (Exception ex)
            {
                clsApi.isUpload = false;
                clsApi.ResponseTime = DateTime.Now;
                clsApi.RequestError = ex.Message;
                Common.WriteLog($"RequestUsingAsyncApi() {ex}, TollRequestNo={clsApi.TollRequestNo}", false, type);
            }

            // Reached after success, after a rejected reply, and after any caught exception,
            // always with the caller's own object.
            return clsApi;
        }

        /// <summary>
        /// Builds a new handler carrying two client certificates: one read from SSLCertificatePath
        /// and one loaded from RallelorPrivateKey with PrivateKeyPassword. Both are loaded before
        /// either is added, so if either load throws, the error is logged and the handler comes
        /// back with no client certificates at all rather than one. Each call reads the
        /// certificates again.
        /// </summary>
        public static HttpClientHandler GetCertificate()
        {
            HttpClientHandler httpClientHandler = new HttpClientHandler();
            try
            {
                X509Certificate2 sslCert = new X509Certificate2(clsSOLRIVIOGlobal.SSLCertificatePath);
                X509Certificate2 keyCert = new X509Certificate2(clsSOLRIVIOGlobal.RallelorPrivateKey, clsSOLRIVIOGlobal.PrivateKeyPassword);

                httpClientHandler.ClientCertificates.Add(sslCert);
                httpClientHandler.ClientCertificates.Add(keyCert);
            }
            catch (Exception ex)
            {
                Common.WriteLog("GetCertificate() " + ex.Message, false, 0);
            }
            return httpClientHandler;
        }
    }
}
