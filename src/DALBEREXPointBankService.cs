/*
 * Turns points-bank operations into calls on a remote REST points service: account info,
 * demographics, balance, redemption, cancellation and returns make HTTP calls, and the other
 * operations only return a not-implemented status. Each implemented call runs through four layers
 * in order: a public wrapper that turns escaping exceptions into a PROCESS_FAILURE result, then an
 * entry method that stores the parent event and validates, then an Invoke method that fetches an
 * access token and calls one or two endpoints through CallDALBEREX, and finally a Process method
 * that maps the reply. Every call overwrites shared instance fields, so calls on one instance must
 * not overlap. Endpoints, headers and credentials come from application settings.
 */
using MarsFramework.Helpers;
using MarsFramework.Interfaces;
using System;
using System.Diagnostics.CodeAnalysis;
using Obvifen.MMS.Entities.Performance.Interfaces;
using MarsFramework;
using Obvifen.MMS.Entities.PointsBank;
using System.Collections.ObjectModel;
using System.Web.Script.Serialization;
using System.Net.Security;
using System.Net;
using System.IO;
using System.Text;
using System.Configuration;
using Obvifen.MMS.Entities.Core;
using System.Collections.Generic;
using MarsFramework.Cryptography;
using System.Linq;
using Obvifen.MMS.Entities.Performance;
using Obvifen.MMS.Entities.Participant;
using MarsFramework.Entities;
using Newtonsoft.Json;
using Obvifen.MMS.Entities.Billing;

namespace DALBEREX
{
    /// <summary>
    /// Adapter that implements IPointsBankImpl against the DALBEREX points service. The fields below
    /// carry per-call state between the private methods: the current parent event, the current
    /// provider event, the last endpoint URI and the last CorrelationId. They always hold the
    /// values of the most recent call made through this instance.
    /// </summary>
    public class DALBEREXPointBankService : MarshalByRefObject, IPointsBankImpl, IDisposable
    {
        /// <summary>
        /// Parent event for the current operation. Each entry method assigns it before validating,
        /// so validation logs, the child events from InitializeProviderEvent and the wrappers'
        /// error logs all attach to it. Its TransactionID and ClientName are copied into every
        /// child event, so it must be non-null before any remote call is made.
        /// </summary>
        IEvent marsEvent;
        /// <summary>
        /// Child event for one HTTP call, replaced by InitializeProviderEvent at the start of every
        /// CallDALBEREX. CallDALBEREX closes it as Success after the body is read; otherwise the
        /// catch blocks of the Invoke methods close it as Failure. The request, response and error
        /// log entries are written against it.
        /// </summary>
        IEvent providerEvent;
        /// <summary>
        /// Endpoint most recently read from settings by an Invoke method. CallDALBEREX takes its
        /// own uri parameter, which hides this field inside that method, so the field only records
        /// what the caller looked up. For GetProfile it holds the base address without the appended
        /// account number.
        /// </summary>
        string uri = string.Empty;
        /// <summary>
        /// Set once by Dispose. Nothing else reads it, since the class holds no resources to
        /// release.
        /// </summary>
        bool disposed;

        /// <summary>
        /// CorrelationId header of the last call that returned a success status, or empty when that
        /// response had no such header. The token call also overwrites it, and a call that fails
        /// with WebException leaves it unchanged, so after a failed second call it still holds the
        /// token call's value. Process methods copy it into providerTransactionId.
        /// </summary>
        private string correlationID = string.Empty;

        /// <summary>
        /// Parses every response and error body. Request bodies are produced with Newtonsoft
        /// JsonConvert instead, so outgoing and incoming JSON are handled by different libraries.
        /// </summary>
        private JavaScriptSerializer serializer = new JavaScriptSerializer();

        /// <summary>
        /// Runs only when Dispose was not called, because Dispose suppresses finalization. It
        /// passes false, following the dispose pattern, so that no managed objects are touched from
        /// the finalizer.
        /// </summary>
        ~DALBEREXPointBankService()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes, then tells the garbage collector to skip the finalizer, so the cleanup path
        /// runs once per instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Flips the disposed flag on the first call; later calls do nothing. The method can be
        /// reached from Dispose() and from the finalizer, so any resources a subclass adds belong
        /// behind the same flag check.
        /// </summary>
        protected virtual void Dispose(bool disposeManagedResources)
        {
            if (!this.disposed)
            {
                this.disposed = true;
            }
        }

        #region Common Private Methods

        /// <summary>
        /// This method is used to extract status code from an error message
        /// by splitting and applying delimiter (|).
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private long GetStatusCodeFromErrorMessage(string errorMessage)
        {
            // The number returned here is what ServiceStatus.StatusCode is compared with.
            // PopulateStatus parsed that status code from the same leading field, so a success
            // check holds exactly when both strings start with the same number.
            long statusCode = 0;
            try
            {
                if (!(string.IsNullOrWhiteSpace(errorMessage)))
                {
                    string[] parts = errorMessage.Split('|');
                    // Split always yields at least one element, so parts[0] exists whenever the
                    // text is not blank. For example, "500|Failure|Error" gives 500, "42" with no
                    // pipe gives 42, and "ABC|x" gives 0 because TryParse sets the out value to
                    // zero when it fails. Null or whitespace input also gives 0.
                    if (parts.Length > 0)
                        long.TryParse(parts[0], out statusCode);
                }
            }
            catch
            {
                throw;
            }
            return statusCode;
        }

        /// <summary>
        /// This method will build ServiceStatus object that contains information about the service call like status code, 
        /// status message and detailed message
        /// </summary>
        /// <param name="responseErrorMessage">Error message returned by DALBEREX service</param>
        /// <returns></returns>
        private ServiceStatus GetMarsStatusFromDALBEREXResponse(string responseErrorMessage)
        {

            ServiceStatus status = new ServiceStatus();
            try
            {
                // Deserialization maps the error JSON onto DALBEREXErrors. The status is always
                // FAIL with null parameters, so any placeholders in the FAIL detail text keep
                // their braces, and only DisplayMessage carries the remote error details.
                DALBEREXErrors DALBEREXError = serializer.Deserialize<DALBEREXErrors>(responseErrorMessage);
                status = PopulateStatus(ErrorFields.FAIL, null, true);
                // For example, ErrorCode "E12", Message "Invalid order" and ModelState messages
                // "qty" and "sku" give "E12|Invalid order | qty | sku". With ModelState null the
                // result is just "E12|Invalid order".
                status.DisplayMessage = DALBEREXError.ErrorCode + "|" + DALBEREXError.Message;
                if (DALBEREXError.ModelState != null)
                    status.DisplayMessage += " | " + string.Join(" | ", DALBEREXError.ModelState.Select(ms => ms.Message));

                return status;
            }
            catch (ArgumentException)
            {
                // Text the serializer rejects with ArgumentException, such as a plain exception
                // message, becomes the display message word for word. InvokeDALBEREXRedeem depends
                // on this: it detects this branch by comparing DisplayMessage with the text it
                // passed in.
                status = PopulateStatus(ErrorFields.FAIL, null, true);
                status.DisplayMessage = responseErrorMessage;
                return status;
            }
            catch (Exception)
            {
                // Any other exception is rethrown. This method runs inside the WebException catch
                // blocks of the Invoke methods, so such an exception skips their sibling catch
                // (Exception) block and reaches the public wrapper, which reports PROCESS_FAILURE.
                throw;
            }
        }

        /// <summary>
        /// This method contains common implementation to call all the endpoints of DALBEREX.
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="action"></param>
        /// <param name="method"></param>
        /// <param name="token"></param>
        /// <param name="json"></param>
        /// <returns></returns>
        private string CallDALBEREX(string uri, string action, string method, string token, string json, string categoryCode)
        {
            // Sends one request and returns the response body as text. The action string picks the
            // headers and body format, and the method picks whether a JSON body is written. token
            // is the access token. json carries the program code on GET calls and the request JSON
            // on POST calls; categoryCode carries the program code for redeem and cancel. HTTP
            // error statuses surface as WebException and are rethrown unchanged for the Invoke
            // methods to interpret.
            HttpWebRequest httpWebRequest = null;
            string strResponse = string.Empty;
            string postData = string.Empty;

            //Default time out in ms

            int timeOut = 30000;
            // The TimeOut setting is in milliseconds and replaces the 30000 ms default when
            // present. It is read before the try block, so a non-numeric value throws
            // FormatException straight to the Invoke method's general catch before this call's
            // child event is created. That catch reports SUBSYTEM_EXCEPTION.
            if (ConfigurationManager.AppSettings["TimeOut"] != null) timeOut = Convert.ToInt32(ConfigurationManager.AppSettings["TimeOut"]);

            #region common part of calling endpoints
            try
            {
                // A fresh child event is created for every call, including the token call, so one
                // operation records two or three child events under the same parent and
                // transaction.
                InitializeProviderEvent(marsEvent, action);
                // For http and https addresses WebRequest.Create returns an HttpWebRequest. Other
                // schemes yield other request types, and the cast then throws
                // InvalidCastException.
                httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
                httpWebRequest.Method = method;
                httpWebRequest.Timeout = timeOut;
                #endregion common part of calling endpoints
                // Action names are compared exactly and case-sensitively. An action that matches
                // none of the branches gets no authorization, language or program headers and no
                // body, and the request is still sent.
                if (action == "CreateToken")
                {
                    // The token header value and the password are stored in settings as Base64 of
                    // AES-encrypted bytes and are decrypted on every token request. A malformed
                    // Base64 setting throws FormatException here, which the Invoke methods report
                    // as SUBSYTEM_EXCEPTION.
                    httpWebRequest.Headers.Add(ConfigurationManager.AppSettings["TokenHeaderName"], AESEncryptionDecryption.DecryptStringFromBytes_Aes(Convert.FromBase64String(ConfigurationManager.AppSettings["TokenHeaderValue"])));
                    // The form body is four settings joined with '&'. Nothing else is added, so
                    // any field names or URL encoding the token endpoint needs must be part of the
                    // stored settings. For example, "a=1", "b=2", "c=3" and a decrypted "d=4" give
                    // "a=1&b=2&c=3&d=4".
                    postData = ConfigurationManager.AppSettings["TokenGrantTypeValue"];
                    postData = postData + "&" + ConfigurationManager.AppSettings["TokenResponseTypeValue"];
                    postData = postData + "&" + ConfigurationManager.AppSettings["TokenUsernameValue"];
                    postData = postData + "&" + AESEncryptionDecryption.DecryptStringFromBytes_Aes(Convert.FromBase64String(ConfigurationManager.AppSettings["TokenPasswordValue"]));
                    // ASCII encoding replaces every non-ASCII character with '?'. The settings,
                    // including the decrypted password, must therefore be plain ASCII for the
                    // bytes sent to match them.
                    byte[] postBytes = Encoding.ASCII.GetBytes(postData);
                    httpWebRequest.ContentType = ConfigurationManager.AppSettings["TokenMediaType"];
                    // ContentLength comes from the encoded byte count and is set before
                    // GetRequestStream. HttpWebRequest does not allow the length to change once
                    // the request stream has been opened.
                    httpWebRequest.ContentLength = postBytes.Length;
                    using (Stream postStream = httpWebRequest.GetRequestStream())
                    {
                        postStream.Write(postBytes, 0, postBytes.Length);
                        postStream.Close();
                    }
                    // Only the action and the address are logged for the token request. The form
                    // body, which holds the decrypted password, is not logged.
                    EventServiceHelper.MakeLogEntry("Sending " + action + " request to DALBEREX: ", providerEvent, AppDomain.CurrentDomain.FriendlyName, string.Concat(action, ": ", uri), Severity.Trace);
                }
                #region GetProfile and GetPointBalance API headers
                else if (action == "GetProfile" || action == "GetPointBalance")
                {
                    // The authorization header is the configured prefix, one space and the token;
                    // for example, prefix "X" and token "abc" give "X abc". On these GET calls the
                    // json argument holds the program code from GetProgramCode. It is sent in the
                    // program header and written to the trace log.
                    httpWebRequest.Headers.Add(ConfigurationManager.AppSettings["MethodsHeaderName"], ConfigurationManager.AppSettings["MethodsHeaderValue"] + " " + token);
                    httpWebRequest.Headers.Add(ConfigurationManager.AppSettings["MethodsLanguageHeaderName"], ConfigurationManager.AppSettings["MethodsLanguageHeaderValue"]);
                    httpWebRequest.Headers.Add(ConfigurationManager.AppSettings["MethodsProgramHeaderName"], json);
                    EventServiceHelper.MakeLogEntry("Sending " + action + " request to DALBEREX: ", providerEvent, AppDomain.CurrentDomain.FriendlyName, string.Concat(action, ": ", uri + "|" + ConfigurationManager.AppSettings["MethodsProgramHeaderName"] + ":" + json), Severity.Trace);
                }
                #endregion GetProfile and GetPointBalance API headers
                #region RedeemPoints and CancelPoints API headers
                else if (action == "RedeemPoints" || action == "CancelPoints")
                {
                    // Redeem and cancel bodies are sent with different configured media types,
                    // even though JsonConvert produces both bodies.
                    httpWebRequest.ContentType = action == "RedeemPoints" ? ConfigurationManager.AppSettings["ProfileRewardsMediaType"] : ConfigurationManager.AppSettings["CancelOrderMediaType"];
                    httpWebRequest.Headers.Add(ConfigurationManager.AppSettings["MethodsHeaderName"], ConfigurationManager.AppSettings["MethodsHeaderValue"] + " " + token);
                    httpWebRequest.Headers.Add(ConfigurationManager.AppSettings["MethodsLanguageHeaderName"], ConfigurationManager.AppSettings["MethodsLanguageHeaderValue"]);
                    // Here the program code arrives in categoryCode, because json carries the
                    // request body. The trace entry logs the full body after the address and the
                    // program header.
                    httpWebRequest.Headers.Add(ConfigurationManager.AppSettings["MethodsProgramHeaderName"], categoryCode);
                    EventServiceHelper.MakeLogEntry("Sending " + action + " Request to DALBEREX: ", providerEvent, AppDomain.CurrentDomain.FriendlyName, string.Concat(action, ": ", uri + "|" + ConfigurationManager.AppSettings["MethodsProgramHeaderName"] + ": " + categoryCode + " | " + json), Severity.Trace);
                }
                #endregion RedeemPoints and CancelPoints API headers
                #region Return API headers
                else if (action == "Return")
                {
                    // For Return, the program header comes from a fixed setting rather than from
                    // GetProgramCode, and no branch below writes a body for this action.
                    httpWebRequest.ContentType = ConfigurationManager.AppSettings["UpdateOrderMediaType"];
                    httpWebRequest.Headers.Add(ConfigurationManager.AppSettings["MethodsHeaderName"], ConfigurationManager.AppSettings["MethodsHeaderValue"] + " " + token);
                    httpWebRequest.Headers.Add(ConfigurationManager.AppSettings["MethodsLanguageHeaderName"], ConfigurationManager.AppSettings["MethodsLanguageHeaderValue"]);
                    httpWebRequest.Headers.Add(ConfigurationManager.AppSettings["MethodsProgramHeaderName"], ConfigurationManager.AppSettings["MethodsProgramHeaderValue"]);
                    EventServiceHelper.MakeLogEntry("Sending " + action + " Request to DALBEREX: ", providerEvent, AppDomain.CurrentDomain.FriendlyName, string.Concat(action, ": ", uri + " | " + json), Severity.Trace);
                }
                #endregion Return API headers

                // Timing restarts here, after the headers are built. For the token call the form
                // body has already been written, so the child event spans any JSON body upload and
                // the wait for the response.
                providerEvent.StartDateTime = DateTime.Now;

                // Only redeem and cancel get a JSON body here. The token call wrote its own body
                // above, and HttpWebRequest refuses a request stream for GET.
                if (method == "POST")
                {
                    if (action == "RedeemPoints" || action == "CancelPoints")
                    {
                        // The length is the UTF-8 byte count, not the character count. For
                        // example, "é" is one character but two bytes, and the declared length
                        // must match the bytes written for HttpWebRequest to accept the write.
                        byte[] data = Encoding.UTF8.GetBytes(json);
                        httpWebRequest.ContentLength = data.Length;
                        httpWebRequest.Timeout = timeOut;
                        using (Stream postStream = httpWebRequest.GetRequestStream())
                        {
                            postStream.Write(data, 0, data.Length);
                            postStream.Close();
                        }
                    }
                }

                #region Stream Reader
                // GetResponse throws WebException for error status codes, so the steps below run
                // only for successful responses.
                using (HttpWebResponse response = httpWebRequest.GetResponse() as HttpWebResponse)
                {
                    // The header is read before the body, so every successful call, including the
                    // token call, replaces the field. A missing header stores an empty string
                    // rather than keeping the previous value.
                    correlationID = response.Headers["CorrelationId"] ?? string.Empty;
                    StreamReader streamReader = new StreamReader(response.GetResponseStream());

                    // The whole body is read into memory as text, and each caller deserializes it
                    // into its own response type.
                    strResponse = streamReader.ReadToEnd();
                }
                #endregion Stream Reader


                // The child event is closed as Success only after the body has been fully read. If
                // the caller then fails to deserialize the body, its catch (Exception) records the
                // same child event again as Failure.
                UpdateProviderEvent(Obvifen.MMS.Entities.Performance.Mode.Success);
                #region Log

                // The token body is kept out of the trace log. Every other response body is logged
                // in full.
                if (action == "CreateToken")
                    EventServiceHelper.MakeLogEntry("Received " + action + " Response from DALBEREX", providerEvent, AppDomain.CurrentDomain.FriendlyName, "Token received.", Severity.Trace);
                else
                    EventServiceHelper.MakeLogEntry("Received " + action + " Response from DALBEREX", providerEvent, AppDomain.CurrentDomain.FriendlyName, strResponse, Severity.Trace);
                #endregion Log
            }
            #region WebException handling
            catch (WebException)
            {
                // Rethrown unchanged so the Invoke methods can check Status for timeouts and read
                // the error body from Response. The child event stays in Processing mode until
                // they close it.
                throw;
            }
            #endregion WebException handling
            #region TimeOutException handling
            catch (TimeoutException toex)
            {
                // A TimeoutException is logged and swallowed, and the method then returns
                // strResponse as it stands instead of throwing. The caller's deserialization of
                // that text then decides the outcome.
                EventServiceHelper.MakeLogEntry("ProcessingError", providerEvent, AppDomain.CurrentDomain.FriendlyName, "Timeout: || " + toex.Message, Severity.Error);
            }
            #endregion TimeOutException handling
            #region Exception Handler
            catch (Exception ex)
            {
                strResponse = ex.Message;
                throw;
            }
            #endregion Exception Handler
            finally { httpWebRequest = null; }

            return strResponse;
        }

        /// <summary>
        /// Splits a composite account identifier of the form first:second, as built by
        /// ProcessAccountInfoResponse. For example, "R1:P9" gives "R1" for option "RewardID" and
        /// "P9" for any other option. "R1:P9:X" also gives "P9", because only the first two parts
        /// are used, and "R1" without a colon is returned whole for either option.
        /// </summary>
        private string RewardIDOrProfileId(string strSource, string strOption)
        {
            string strReturnValue = string.Empty;
            //2737af86-e1c6-47ac-9c73-4d510dc75fdf:2737af86-e1c6-47ac-9c73-4d510dc75fdf; "RewardID"- 2737af86-e1c6-47ac-9c73-4d510dc75fdf "ProfileID" - 2737af86-e1c6-47ac-9c73-4d510dc75fdf
            if (strSource.Contains(":")) {
                string[] IDs = strSource.Split(':');
                strReturnValue = strOption == "RewardID" ? IDs[0] : IDs[1];
            }
            else
                strReturnValue = strSource;
            return strReturnValue;
        }

        /// <summary>
        /// This method defines the point program code to be send to DALBEREX in 'program' header based on the point program of the client.
        /// Valid types as of now are RTL_TVL and RTL_PNT
        /// </summary>
        /// <param name="clientIdentifier"></param>
        /// <returns>Program code to be send in program header of DALBEREX request.</returns>
        private string GetProgramCode(string clientIdentifier)
        {
            // Maps one exact client identifier to one program code and every other value,
            // including null, to the other code. The == comparison is ordinal and case-sensitive,
            // so a different casing of that identifier falls to the default.
            string pointProgram = string.Empty;

            #region temp value
            if (clientIdentifier == "PNCCONSPTS")
                pointProgram = "RTL_PNT";
            else
                pointProgram = "RTL_TVL";
            #endregion temp value
            return pointProgram;
        }
        /// <summary>
        /// Returns the value of the first parameter whose name matches parmName, ignoring case, or
        /// an empty string when none matches. Entries with a null name are skipped, and the
        /// returned value may still be null if the matching entry has none.
        /// </summary>
        private string getAccountParmValue(Collection<AccountParm> parms, string parmName)
        {
            string returnValue = string.Empty;

            IEnumerable<AccountParm> selParms = from ap in parms where ap.parmName != null && ap.parmName.ToUpper() == parmName.ToUpper() select ap;

            // The query is deferred, so Count and ElementAt each enumerate parms. When several
            // names match, the first in collection order wins; for example, "trip_id=A" and
            // "TRIP_ID=B" looked up as "TRIP_ID" give "A".
            if ((selParms.Count()) != 0)
            {
                returnValue = selParms.ElementAt(0).parmValue;
            }

            return returnValue;
        }
        #endregion Common Private Methods

        #region Account Info
        public AccountInfoSearchResult AccountInfo(ImplementationDataObject data)
        {
            AccountInfoSearchResult result = null;
            try
            {
                // Any exception from the inner call is converted into a PROCESS_FAILURE status
                // naming DALBEREX, so callers get a result instead of an exception. The same
                // pattern is used by every public wrapper below.
                result = AccountInfo(data.MethodData as ParticipantIdentity, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (result == null)
                    result = new AccountInfoSearchResult();
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "DALBEREX");
                // The ErrorCode parameter is the number before the first pipe in the
                // PROCESS_FAILURE text. PopulateStatus then puts these three values into the
                // PROCESS_FAILURE detail wherever their key names appear.
                parameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters, true);
                // The exception is logged against marsEvent, which holds this operation's event
                // once the inner method has started.
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.Error);
                return result;
            }
            return result;
        }
        /// <summary>
        /// marsEvent is stored first, so validation logging and the child events for the remote
        /// calls attach to this operation. After validation passes, only the part before the colon
        /// of accountIdentifier goes on, and it is appended to the GetProfile address.
        /// </summary>
        private AccountInfoSearchResult AccountInfo(ParticipantIdentity participantIdentity, ApplicationData appData, Obvifen.MMS.Entities.Performance.Interfaces.IEvent iEvent)
        {
            AccountInfoSearchResult response = null;
            try
            {
                bool isValid = true;
                marsEvent = iEvent;
                response = ValidateAccountInfoRequest(participantIdentity, appData, out isValid);
                if (isValid)
                {
                    // accountIdentifier has already been checked to be non-empty, so
                    // RewardIDOrProfileId does not receive null here.
                    response = ProcessAccountInfoResponse(participantIdentity, appData, RewardIDOrProfileId(participantIdentity.accountIdentifier, "RewardID"));
                }
                else
                {
                    // Only the first detail line is logged. Each failed check replaces the
                    // collection, so that line is the message of the last failing check.
                    EventServiceHelper.MakeLogEntry("Validation Failed", marsEvent, AppDomain.CurrentDomain.FriendlyName, response.status.DetailedMessage[0], Severity.Trace);
                }
            }
            catch
            {
                throw;
            }
            return response;
        }

        /// <summary>
        /// Both checks always run, and each failure replaces DetailedMessage with a new one-line
        /// collection. For example, a null request fails both checks, so the result carries only
        /// the ClientIdentifier message. The method writes into response.status without creating
        /// it, so it depends on the result type providing a status object.
        /// </summary>
        private AccountInfoSearchResult ValidateAccountInfoRequest(ParticipantIdentity request, ApplicationData appData, out bool isValid)
        {
            isValid = true;
            var response = new AccountInfoSearchResult();
            try
            {
                if (request == null || string.IsNullOrEmpty(request.accountIdentifier))
                {
                    isValid = false;
                    response.status.DetailedMessage = new Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName accountIdentifier is missing");
                    response.status.StatusMessage = "Error";
                }
                if (request == null || string.IsNullOrEmpty(appData.ClientIdentifier))
                {
                    isValid = false;
                    response.status.DetailedMessage = new Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName ClientIdentifier is missing");
                    response.status.StatusMessage = "Error";
                }
            }
            catch
            {
                throw;
            }
            return response;
        }

        /// <summary>
        /// Makes up to three calls in order: token, then profile by account number, then balance by
        /// the ProfileId the profile call returned. A failure stops the sequence and sets
        /// serviceCallStatus. The returned profile may then be null or, when only the balance call
        /// failed, a profile without a balance, so callers must check the status before using it.
        /// </summary>
        private GetProfileResponse InvokeDALBEREXAccountInfo(ParticipantIdentity participantIdentity, string clientIdentifier, string accountNumber, out ServiceStatus serviceCallStatus)
        {
            CreateTokenResponse token = null;
            GetProfileResponse getProfileResponse = null;
            GetPointBalanceResponse getPointBalanceResponse = null;
            serviceCallStatus = new ServiceStatus();
            string action = string.Empty;
            string response = string.Empty;
            string pointProgram = string.Empty;

            try
            {
                #region CreateToken
                // The program code is computed once and sent in the program header of both GET
                // calls.
                pointProgram = GetProgramCode(clientIdentifier);
                action = "CreateToken";
                uri = ConfigurationManager.AppSettings["CreateTokenEndPoint"];
                // The token call sends no token, JSON or program code. CallDALBEREX builds its
                // body from settings.
                response = CallDALBEREX(uri, action, "POST", "", "", "");
                // If the token response deserializes to null, using token.AccessToken below
                // throws, and the general catch reports SUBSYTEM_EXCEPTION.
                token = serializer.Deserialize<CreateTokenResponse>(response);

                #endregion CreateToken

                #region GetProfile
                action = "GetProfile";
                uri = ConfigurationManager.AppSettings["GetProfileEndPoint"];
                // The account number is appended directly to the configured base address, so the
                // setting must end where the number belongs. For example, base ".../profiles/"
                // plus "R1" gives ".../profiles/R1".
                response = CallDALBEREX(uri + accountNumber, action, "GET", token.AccessToken, pointProgram, "");
                getProfileResponse = serializer.Deserialize<GetProfileResponse>(response);

                #endregion GetProfile

                #region GetPointBalance

                action = "GetPointBalance";
                // The configured balance address contains placeholder text, named by another
                // setting, and every occurrence is replaced by the ProfileId from the profile
                // response. For example, ".../{pid}/balance" with placeholder "{pid}" and
                // ProfileId "P9" gives ".../P9/balance". String.Replace with a null ProfileId
                // removes the placeholder.
                uri = ConfigurationManager.AppSettings["GetPointBalanceEndPoint"].Replace(ConfigurationManager.AppSettings["GetPointBalanceTextToReplace"], getProfileResponse.ProfileId);
                response = CallDALBEREX(uri, action, "GET", token.AccessToken, pointProgram, "");
                getPointBalanceResponse = serializer.Deserialize<GetPointBalanceResponse>(response);

                if (getPointBalanceResponse.PoolingPointsBalance != null && getPointBalanceResponse.PoolingPointsBalance.Count > 0)
                {
                    // A positive pooling balance takes precedence. Otherwise the first plain
                    // points balance is used, and 0 if that list is null or empty. Example: pooling 0 and
                    // points 500 gives 500; pooling 1200 and points 500 gives 1200.
                    getProfileResponse.PointAmount = (getPointBalanceResponse.PoolingPointsBalance[0].PointAmount > 0) ? getPointBalanceResponse.PoolingPointsBalance[0].PointAmount : getPointBalanceResponse.PointsBalance?.FirstOrDefault()?.PointAmount ?? 0;
                }
                else if (getPointBalanceResponse.PointsBalance != null && getPointBalanceResponse.PointsBalance.Count > 0)
                {
                    getProfileResponse.PointAmount = getPointBalanceResponse.PointsBalance[0].PointAmount;
                }
                #endregion GetPointBalance

                #region PopulateStatus - Success
                // Success is set only after all three calls and their deserializations have
                // completed.
                serviceCallStatus = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);
                #endregion PopulateStatus - Success
            }
            #region WebException handling
            catch (WebException webException)
            {
                // The failed call's child event is closed here, because CallDALBEREX rethrew
                // before closing it.
                UpdateProviderEvent(Obvifen.MMS.Entities.Performance.Mode.Failure);
                if (webException != null && webException.Status == WebExceptionStatus.Timeout)
                {
                    // A timeout reported by the request gives TIMEOUT without reading any error
                    // body; only the exception message is logged.
                    serviceCallStatus = PopulateStatus(ErrorFields.TIMEOUT, new Dictionary<string, string>(), true);
                    #region Log
                    EventServiceHelper.MakeLogEntry("Error message from DALBEREX for " + action, providerEvent, AppDomain.CurrentDomain.FriendlyName, webException.Message, Severity.Error);
                    #endregion Log
                }
                else
                {
                    // A body read from the error response takes precedence. When the body is
                    // empty, the exception message is parsed instead, which usually falls into the
                    // non-JSON branch of GetMarsStatusFromDALBEREXResponse.
                    using (WebResponse responseWithError = webException.Response)
                    {
                        using (Stream errorStream = responseWithError.GetResponseStream())
                        {
                            using (StreamReader reader = new StreamReader(errorStream))
                            {
                                // The error body is read from the response attached to the
                                // exception and kept in the shared response variable for parsing
                                // and logging.
                                response = reader.ReadToEnd();
                            }
                        }
                        if (string.IsNullOrEmpty(response))
                        {
                            serviceCallStatus = GetMarsStatusFromDALBEREXResponse(webException.Message);
                            #region Log
                            EventServiceHelper.MakeLogEntry("Error message from DALBEREX for " + action, providerEvent, AppDomain.CurrentDomain.FriendlyName, webException.Message, Severity.Error);
                            #endregion Log
                        }
                        else
                        {
                            serviceCallStatus = GetMarsStatusFromDALBEREXResponse(response);
                            #region Log
                            EventServiceHelper.MakeLogEntry("Error message from DALBEREX for " + action, providerEvent, AppDomain.CurrentDomain.FriendlyName, response, Severity.Error);
                            #endregion Log
                        }

                    }
                }
            }
            #endregion WebException handling
            #region Exception Handling
            catch (Exception e)
            {
                // Covers failures other than HTTP error statuses, such as bad settings, a null
                // deserialized response or JSON that cannot be deserialized. All of them map to
                // SUBSYTEM_EXCEPTION, and the child event is recorded as Failure even if
                // CallDALBEREX already recorded it as Success.
                UpdateProviderEvent(Obvifen.MMS.Entities.Performance.Mode.Failure);
                serviceCallStatus = PopulateStatus(ErrorFields.SUBSYTEM_EXCEPTION, new Dictionary<string, string>(), true);
                EventServiceHelper.MakeLogEntry("ProcessingError", providerEvent, e, AppDomain.CurrentDomain.FriendlyName, Severity.Error);
            }
            #endregion Exception Handling
            return getProfileResponse;
        }

        /// <summary>
        /// Maps the profile and balance onto a participant. The status from the Invoke call is
        /// compared numerically with SUCCESS, and any other status is passed through unchanged. A
        /// success with a null profile leaves the result's status as the new result object holds
        /// it.
        /// </summary>
        private AccountInfoSearchResult ProcessAccountInfoResponse(ParticipantIdentity participantIdentity,
                                                            ApplicationData appData, string accountNumber)
        {
            ServiceStatus serviceCallStatus = null;
            GetProfileResponse getProfileResponse = null;
            var response = new AccountInfoSearchResult();
            try
            {
                getProfileResponse = InvokeDALBEREXAccountInfo(participantIdentity, appData.ClientIdentifier, accountNumber, out serviceCallStatus);
                if (serviceCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    if (getProfileResponse != null)
                    {
                        #region Mapping of response
                        response.participant = new Participant();
                        response.participant.participantIdentity = new ParticipantIdentity();
                        response.participant.pointBalance = new ParticipantPointBalance();
                        response.participant.participantConfigurations = new ParticipantConfigurations();

                        // The identifier is rebuilt as the caller's reward part, a colon and the
                        // ProfileId; for example, "R1" and "P9" give "R1:P9". Balance, redeem,
                        // cancel and return calls split such a value and use the "P9" part.
                        response.participant.participantIdentity.accountIdentifier = RewardIDOrProfileId(participantIdentity.accountIdentifier, "RewardID")
                                    + ":" + getProfileResponse.ProfileId;
                        response.participant.pointBalance.pointBalance = getProfileResponse.PointAmount.ToString();

                        response.participant.contactInformation = new IndividualInformation();

                        response.participant.contactInformation.contactInformation = new ParticipantDemographics();

                        response.participant.contactInformation.contactInformation.contactName = new ContactName();

                        response.participant.contactInformation.contactInformation.contactName.firstName = getProfileResponse.FirstName;
                        response.participant.contactInformation.contactInformation.contactName.lastName = getProfileResponse.LastName;

                        // Only the first address, phone and email are mapped. A null or empty list
                        // maps none.
                        if (getProfileResponse.Addresses != null && getProfileResponse.Addresses.Count > 0)
                        {
                            response.participant.contactInformation.contactInformation.addresses = new Collection<Address>();
                            Address address = new Address();
                            address.addressLine1 = getProfileResponse.Addresses[0].AddressLine1;
                            address.city = getProfileResponse.Addresses[0].City;
                            address.countryCode = getProfileResponse.Addresses[0].CountryCode;
                            address.postalCode = getProfileResponse.Addresses[0].PostalCode;
                            address.stateProvince = getProfileResponse.Addresses[0].StateCode;
                            response.participant.contactInformation.contactInformation.addresses.Add(address);
                        }
                        if (getProfileResponse.Phones != null && getProfileResponse.Phones.Count > 0)
                        {
                            response.participant.contactInformation.contactInformation.contactNumbers = new Collection<ContactNumber>();
                            ContactNumber phone = new ContactNumber();
                            phone.phoneNumber = getProfileResponse.Phones[0].PhoneNumber;
                            response.participant.contactInformation.contactInformation.contactNumbers.Add(phone);
                        }
                        // When no email is present, the account info result gets an empty
                        // string here, while Demographics leaves emailAddress unset.
                        response.participant.contactInformation.contactInformation.emailAddress =
                            getProfileResponse.Emails != null && getProfileResponse.Emails.Count > 0 ? getProfileResponse.Emails[0].EmailAddress : "";

                        // The CorrelationId recorded here comes from the balance call, the last
                        // successful call in the sequence.
                        response.participant.participantIdentity.accountParms = new Collection<AccountParm>();
                        response.participant.participantIdentity.accountParms.Add(new AccountParm
                        {
                            parmGroupName = "",
                            parmName = "providerTransactionId",
                            parmValue = correlationID
                        });
                        #endregion Mapping of response

                        // A new SUCCESS status with an empty parameter dictionary replaces the one
                        // from the Invoke call.
                        response.status = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);
                    }
                }
                else
                    response.status = serviceCallStatus;

                return response;
            }
            catch
            {
                throw;
            }
        }
        #endregion Account Info

        #region Cancel Points
        public CancelPointsSearchResult CancelPoints(ImplementationDataObject data)
        {
            CancelPointsSearchResult result = null;
            try
            {
                // MethodData that is not CancelPointsSearchOptions becomes null through the
                // as-cast. Validation then reports it as a missing originalOrderId rather than
                // throwing.
                result = CancelPoints(data.MethodData as CancelPointsSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                result = new CancelPointsSearchResult();
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "DALBEREX");
                parameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.Error);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Stores the parent event, validates, builds the cancel body and sends it with the part
        /// after the colon of accountIdentifier. That part fills the placeholder in the cancel
        /// endpoint address.
        /// </summary>
        public CancelPointsSearchResult CancelPoints(CancelPointsSearchOptions searchOptions, ApplicationData appData, Obvifen.MMS.Entities.Performance.Interfaces.IEvent iEvent)
        {
            CancelPointsSearchResult response = null;
            try
            {

                marsEvent = iEvent;
                bool isValid = true;
                response = ValidateCancelPointsRequest(searchOptions, appData, out isValid);
                if (isValid)
                {
                    // The request is built before the Invoke call's try block. Exceptions from
                    // building it therefore reach the public wrapper and come back as
                    // PROCESS_FAILURE rather than SUBSYTEM_EXCEPTION.
                    var request = BuildCancelRequest(searchOptions);
                    response = ProcessCancelPointsResponse(RewardIDOrProfileId(searchOptions.participantIdentity.accountIdentifier, "ProfileID"), appData.ClientIdentifier, request);
                }
                else
                {
                    EventServiceHelper.MakeLogEntry("Validation Failed", marsEvent, AppDomain.CurrentDomain.FriendlyName, response.status.DetailedMessage[0], Severity.Trace);
                }
            }
            catch
            {
                throw;
            }
            return response;
        }

        /// <summary>
        /// The first two checks do not return, so a later failure overwrites their message; the
        /// order and reference checks return at the first failure. For example, a null
        /// searchOptions fails the first three checks and ends with the originalOrderId message.
        /// Unlike the read validators, this one creates response.status before writing into it.
        /// </summary>
        private CancelPointsSearchResult ValidateCancelPointsRequest(CancelPointsSearchOptions searchOptions, ApplicationData appData, out bool isValid)
        {
            var response = new CancelPointsSearchResult();
            isValid = true;
            try
            {
                response.status = new ServiceStatus();
                if (searchOptions == null || string.IsNullOrEmpty(searchOptions.participantIdentity.accountIdentifier))
                {
                    isValid = false;
                    response.status.DetailedMessage = new Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName accountIdentifier is missing");
                    response.status.StatusMessage = "Error";
                }
                if (searchOptions == null || string.IsNullOrEmpty(appData.ClientIdentifier))
                {
                    isValid = false;
                    response.status.DetailedMessage = new Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName ClientIdentifier is missing");
                    response.status.StatusMessage = "Error";
                }
                if (searchOptions == null || string.IsNullOrEmpty(searchOptions.cancelDetails.cancelOrderInformation.originalOrderId))
                {
                    isValid = false;
                    response.status.DetailedMessage = new Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName originalOrderId is missing");
                    response.status.StatusMessage = "Error";
                    return response;
                }
                if (searchOptions == null || string.IsNullOrEmpty(searchOptions.cancelDetails.cancelOrderInformation.currentOrderId))
                {
                    isValid = false;
                    response.status.DetailedMessage = new Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName currentOrderId is missing");
                    response.status.StatusMessage = "Error";
                    return response;
                }
                if (searchOptions == null || string.IsNullOrEmpty(searchOptions.cancelDetails.cancelInformation.invoiceId))
                {
                    isValid = false;
                    response.status.DetailedMessage = new Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName invoiceId is missing");
                    response.status.StatusMessage = "Error";
                    return response;
                }
                if (searchOptions == null || string.IsNullOrEmpty(searchOptions.cancelDetails.cancelInformation.originalTransactionReferenceCode))
                {
                    isValid = false;
                    response.status.DetailedMessage = new Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName originalTransactionReferenceCode is missing");
                    response.status.StatusMessage = "Error";
                    return response;
                }
            }
            catch
            {
                throw;
            }

            return response;
        }

        /// <summary>
        /// Builds the order-update body for a cancellation. OrderId is the caller's
        /// originalTransactionReferenceCode, and the three order numbers travel as named custom
        /// data entries. The RedeemPoints and CancelPoints results report the service's OrderId in
        /// transactionReferenceCode.
        /// </summary>
        private CancelOrderRequest BuildCancelRequest(CancelPointsSearchOptions searchOptions)
        {
            var cancelRequest = new CancelOrderRequest();
            try
            {
                cancelRequest.OrderId = searchOptions.cancelDetails.cancelInformation.originalTransactionReferenceCode;
                // OrderStatus and EntityName are fixed by settings, so ReturnPoints, after
                // translating its request, sends the same cancel body shape.
                cancelRequest.OrderStatus = ConfigurationManager.AppSettings["CancelOrderOrderStatus"];

                #region JsonExternalData
                cancelRequest.ProfileOrderCustomDataGroup = new profileOrderCustomDataGroup();
                cancelRequest.ProfileOrderCustomDataGroup.EntityName = ConfigurationManager.AppSettings["CancelOrderEntityName"];
                // The three entries keep this order in the serialized list: original order,
                // current order, then invoice.
                cancelRequest.ProfileOrderCustomDataGroup.CustomData = new List<customData>()
                { new customData()
                    { CustomDataName = "ORIGINAL_OBVIFEN_ORDER_NUMBER",
                      CustomDataValue = searchOptions.cancelDetails.cancelOrderInformation.originalOrderId
                    },
                  new customData()
                    { CustomDataName = "OBVIFEN_ORDER_NUMBER",
                      CustomDataValue = searchOptions.cancelDetails.cancelOrderInformation.currentOrderId
                    },
                   new customData()
                   { CustomDataName = "OBVIFEN_TRANSACTION_NUMBER",
                     CustomDataValue = searchOptions.cancelDetails.cancelInformation.invoiceId
                   }
                };
                #endregion JsonExternalData
            }
            catch
            {
                throw;
            }
            return cancelRequest;
        }

        /// <summary>
        /// This method would invoke the 2 calls
        /// 1. CreateToken
        /// 2. CancelOrder
        /// </summary>
        /// <param name="accountNumber"></param>
        /// <param name="clientIdentifier"></param>
        /// <param name="cancelRequest"></param>
        /// <returns></returns>
        private CancelOrderResponse InvokeDALBEREXCancel(string accountNumber, string clientIdentifier,
                                                    CancelOrderRequest cancelRequest, out ServiceStatus serviceCallStatus)
        {

            // Makes two calls: a token, then the cancel update posted to the profile's order
            // address. On a WebException the error body, or the exception message when the body is
            // empty, is parsed once into the status. The return value is null when either call or
            // its parsing failed.
            CreateTokenResponse token = null;
            CancelOrderResponse cancelResponse = null;
            serviceCallStatus = new ServiceStatus();
            string action = string.Empty;
            string response = string.Empty;


            try
            {
                #region CreateToken
                action = "CreateToken";
                uri = ConfigurationManager.AppSettings["CreateTokenEndPoint"];
                response = CallDALBEREX(uri, action, "POST", "", "", "");
                token = serializer.Deserialize<CreateTokenResponse>(response);
                #endregion CreateToken


                #region Profile Reward - Cancel Order
                action = "CancelPoints";
                // The configured cancel address holds placeholder text, named by another setting,
                // which is replaced by the ProfileId part of the account identifier.
                uri = ConfigurationManager.AppSettings["CancelOrderEndPoint"].Replace(ConfigurationManager.AppSettings["CancelOrderTextToReplace"], accountNumber);
                // The body is serialized with JsonConvert. The program code goes in categoryCode,
                // which CallDALBEREX sends as the program header for this action.
                response = CallDALBEREX(uri, action, "POST", token.AccessToken, JsonConvert.SerializeObject(cancelRequest), GetProgramCode(clientIdentifier));
                cancelResponse = serializer.Deserialize<CancelOrderResponse>(response);
                #endregion Profile Reward - Cancel Order

                #region PopulateStatus - Success
                serviceCallStatus = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);
                #endregion PopulateStatus - Success
            }
            #region WebException handling
            catch (WebException webException)
            {
                UpdateProviderEvent(Obvifen.MMS.Entities.Performance.Mode.Failure);
                if (webException != null && webException.Status == WebExceptionStatus.Timeout)
                {
                    serviceCallStatus = PopulateStatus(ErrorFields.TIMEOUT, new Dictionary<string, string>(), true);
                    #region Log
                    EventServiceHelper.MakeLogEntry("Error message from DALBEREX for " + action, providerEvent, AppDomain.CurrentDomain.FriendlyName, webException.Message, Severity.Error);
                    #endregion Log
                }
                else
                {
                    // An empty error body falls back to the exception message before a single
                    // parse and log. The read operations branch on the two cases separately, with
                    // the same effect.
                    using (WebResponse responseWithError = webException.Response)
                    {
                        using (Stream errorStream = responseWithError.GetResponseStream())
                        {
                            using (StreamReader reader = new StreamReader(errorStream))
                            {
                                response = reader.ReadToEnd();
                            }
                        }
                        if (string.IsNullOrEmpty(response))
                            response = webException.Message;
                    }
                    serviceCallStatus = GetMarsStatusFromDALBEREXResponse(response);
                    #region Log
                    EventServiceHelper.MakeLogEntry("Error message from DALBEREX for " + action, providerEvent, AppDomain.CurrentDomain.FriendlyName, response, Severity.Error);
                    #endregion Log
                }
            }
            #endregion WebException handling
            #region Exception Handling
            catch (Exception e)
            {
                UpdateProviderEvent(Obvifen.MMS.Entities.Performance.Mode.Failure);
                serviceCallStatus = PopulateStatus(ErrorFields.SUBSYTEM_EXCEPTION, new Dictionary<string, string>(), true);
                EventServiceHelper.MakeLogEntry("ProcessingError", providerEvent, e, AppDomain.CurrentDomain.FriendlyName, Severity.Error);
            }
            #endregion Exception Handling
            return cancelResponse;
        }

        /// <summary>
        /// Maps the cancel reply. On success with a reply, the service's OrderId becomes
        /// transactionReferenceCode and the current correlation id becomes the provider transaction
        /// id. Otherwise only the status is set, and a success without a reply leaves the status as
        /// the new result holds it.
        /// </summary>
        private CancelPointsSearchResult ProcessCancelPointsResponse(string accountIdentifier, string clientIdentifier, CancelOrderRequest cancelRequest)
        {
            ServiceStatus serviceCallStatus = null;
            var response = new CancelPointsSearchResult();
            try
            {
                var cancelResponse = InvokeDALBEREXCancel(accountIdentifier, clientIdentifier, cancelRequest, out serviceCallStatus);

                if (serviceCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    if (cancelResponse != null)
                    {
                        #region Mapping of response
                        response.transactionInformation = new TransactionInformation();
                        response.transactionInformation.transactionReferenceCode = cancelResponse.OrderId;
                        // correlationID holds the cancel call's CorrelationId here, because the
                        // cancel call was the last to succeed.
                        response.transactionInformation.providerTransactionId = correlationID;
                        response.status = serviceCallStatus;
                        #endregion Mapping of response
                    }
                }
                else
                    response.status = serviceCallStatus;
                return response;
            }
            catch
            {
                throw;
            }
        }
        #endregion Cancel Points

        #region Demographics
        public DemographicsSearchResult Demographics(ImplementationDataObject data)
        {
            DemographicsSearchResult result = null;
            try
            {
                result = Demographics(data.MethodData as ParticipantIdentity, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                result = new DemographicsSearchResult();
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "DALBEREX");
                parameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.Error);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Follows the same flow as AccountInfo with one remote read fewer. After validation, the
        /// part before the colon of accountIdentifier is sent to GetProfile, and no balance is
        /// fetched.
        /// </summary>
        private DemographicsSearchResult Demographics(ParticipantIdentity participantIdentity, ApplicationData appData, Obvifen.MMS.Entities.Performance.Interfaces.IEvent iEvent)
        {
            DemographicsSearchResult response = null;
            try
            {
                bool isValid = true;
                marsEvent = iEvent;
                response = ValidateDemographicsRequest(participantIdentity, appData, out isValid);
                if (isValid)
                {
                    response = ProcessDemographicsResponse(participantIdentity, appData, RewardIDOrProfileId(participantIdentity.accountIdentifier, "RewardID"));
                }
                else
                {
                    EventServiceHelper.MakeLogEntry("Validation Failed", marsEvent, AppDomain.CurrentDomain.FriendlyName, response.status.DetailedMessage[0], Severity.Trace);
                }
            }
            catch
            {
                throw;
            }
            return response;
        }

        /// <summary>
        /// Both checks always run, and the later failure replaces the earlier message, as in the
        /// account info validator.
        /// </summary>
        private DemographicsSearchResult ValidateDemographicsRequest(ParticipantIdentity request, ApplicationData appData, out bool isValid)
        {
            isValid = true;
            var response = new DemographicsSearchResult();
            try
            {
                if (request == null || string.IsNullOrEmpty(request.accountIdentifier))
                {
                    isValid = false;
                    response.status.DetailedMessage = new Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName accountIdentifier is missing");
                    response.status.StatusMessage = "Error";
                }
                if (request == null || string.IsNullOrEmpty(appData.ClientIdentifier))
                {
                    isValid = false;
                    response.status.DetailedMessage = new Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName ClientIdentifier is missing");
                    response.status.StatusMessage = "Error";
                }
            }
            catch
            {
                throw;
            }
            return response;
        }

        /// <summary>
        /// Makes two calls, token then profile, and computes the program code inline for the
        /// profile call. The returned profile is null when either call or its parsing failed, and
        /// serviceCallStatus then explains why.
        /// </summary>
        private GetProfileResponse InvokeDALBEREXDemographics(ParticipantIdentity participantIdentity, string clientIdentifier, string accountNumber, out ServiceStatus serviceCallStatus)
        {


            CreateTokenResponse token = null;
            GetProfileResponse getProfileResponse = null;
            serviceCallStatus = new ServiceStatus();
            string action = string.Empty;
            string response = string.Empty;

            try
            {
                #region CreateToken
                action = "CreateToken";
                uri = ConfigurationManager.AppSettings["CreateTokenEndPoint"];
                response = CallDALBEREX(uri, action, "POST", "", "", "");
                token = serializer.Deserialize<CreateTokenResponse>(response);

                #endregion CreateToken

                #region GetProfile
                action = "GetProfile";
                uri = ConfigurationManager.AppSettings["GetProfileEndPoint"];
                response = CallDALBEREX(uri + accountNumber, action, "GET", token.AccessToken, GetProgramCode(clientIdentifier), "");
                getProfileResponse = serializer.Deserialize<GetProfileResponse>(response);

                #endregion GetProfile
                #region PopulateStatus - Success
                serviceCallStatus = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);
                #endregion PopulateStatus - Success
            }
            #region WebException handling
            catch (WebException webException)
            {
                UpdateProviderEvent(Obvifen.MMS.Entities.Performance.Mode.Failure);
                if (webException != null && webException.Status == WebExceptionStatus.Timeout)
                {
                    serviceCallStatus = PopulateStatus(ErrorFields.TIMEOUT, new Dictionary<string, string>(), true);
                    #region Log
                    EventServiceHelper.MakeLogEntry("Error message from DALBEREX for " + action, providerEvent, AppDomain.CurrentDomain.FriendlyName, webException.Message, Severity.Error);
                    #endregion Log
                }
                else
                {
                    using (WebResponse responseWithError = webException.Response)
                    {
                        using (Stream errorStream = responseWithError.GetResponseStream())
                        {
                            using (StreamReader reader = new StreamReader(errorStream))
                            {
                                response = reader.ReadToEnd();
                            }
                        }
                        if (string.IsNullOrEmpty(response))
                        {
                            serviceCallStatus = GetMarsStatusFromDALBEREXResponse(webException.Message);
                            #region Log
                            EventServiceHelper.MakeLogEntry("Error message from DALBEREX for " + action, providerEvent, AppDomain.CurrentDomain.FriendlyName, webException.Message, Severity.Error);
                            #endregion Log
                        }
                        else
                        {
                            serviceCallStatus = GetMarsStatusFromDALBEREXResponse(response);
                            #region Log
                            EventServiceHelper.MakeLogEntry("Error message from DALBEREX for " + action, providerEvent, AppDomain.CurrentDomain.FriendlyName, response, Severity.Error);
                            #endregion Log
                        }
                    }
                }
            }
            #endregion WebException handling
            #region Exception Handling
            catch (Exception e)
            {
                UpdateProviderEvent(Obvifen.MMS.Entities.Performance.Mode.Failure);
                serviceCallStatus = PopulateStatus(ErrorFields.SUBSYTEM_EXCEPTION, new Dictionary<string, string>(), true);
                EventServiceHelper.MakeLogEntry("ProcessingError", providerEvent, e, AppDomain.CurrentDomain.FriendlyName, Severity.Error);
            }
            #endregion Exception Handling
            return getProfileResponse;
        }

        /// <summary>
        /// Maps the same contact fields as ProcessAccountInfoResponse, but no point balance is
        /// filled and the identifier is not rebuilt, so participantIdentity carries only
        /// accountParms.
        /// </summary>
        private DemographicsSearchResult ProcessDemographicsResponse(ParticipantIdentity participantIdentity,
                                                                        ApplicationData appData, string accountNumber)
        {
            ServiceStatus serviceCallStatus = null;
            GetProfileResponse getProfileResponse = null;
            var response = new DemographicsSearchResult();
            try
            {
                getProfileResponse = InvokeDALBEREXDemographics(participantIdentity, appData.ClientIdentifier, accountNumber, out serviceCallStatus);

                if (serviceCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    if (getProfileResponse != null)
                    {
                        #region Mapping of response
                        response.participant = new Participant();
                        response.participant.participantIdentity = new ParticipantIdentity();
                        response.participant.pointBalance = new ParticipantPointBalance();
                        response.participant.participantConfigurations = new ParticipantConfigurations();

                        response.participant.contactInformation = new IndividualInformation();

                        response.participant.contactInformation.contactInformation = new ParticipantDemographics();

                        response.participant.contactInformation.contactInformation.contactName = new ContactName();

                        response.participant.contactInformation.contactInformation.contactName.firstName = getProfileResponse.FirstName;
                        response.participant.contactInformation.contactInformation.contactName.lastName = getProfileResponse.LastName;

                        if (getProfileResponse.Addresses != null && getProfileResponse.Addresses.Count > 0)
                        {
                            response.participant.contactInformation.contactInformation.addresses = new Collection<Address>();
                            Address address = new Address();
                            address.addressLine1 = getProfileResponse.Addresses[0].AddressLine1;
                            address.city = getProfileResponse.Addresses[0].City;
                            address.countryCode = getProfileResponse.Addresses[0].CountryCode;
                            address.postalCode = getProfileResponse.Addresses[0].PostalCode;
                            address.stateProvince = getProfileResponse.Addresses[0].StateCode;
                            response.participant.contactInformation.contactInformation.addresses.Add(address);
                        }

                        if (getProfileResponse.Phones != null && getProfileResponse.Phones.Count > 0)
                        {
                            response.participant.contactInformation.contactInformation.contactNumbers = new Collection<ContactNumber>();
                            ContactNumber phone = new ContactNumber();
                            phone.phoneNumber = getProfileResponse.Phones[0].PhoneNumber;
                            response.participant.contactInformation.contactInformation.contactNumbers.Add(phone);
                        }

                        if (getProfileResponse.Emails != null && getProfileResponse.Emails.Count > 0)
                        {
                            response.participant.contactInformation.contactInformation.emailAddress = getProfileResponse.Emails[0].EmailAddress;
                        }

                        // The provider transaction id is the CorrelationId of the profile call,
                        // the last successful call here.
                        response.participant.participantIdentity.accountParms = new Collection<AccountParm>();
                        response.participant.participantIdentity.accountParms.Add(new AccountParm
                        {
                            parmGroupName = "",
                            parmName = "providerTransactionId",
                            parmValue = correlationID
                        });

                        #endregion Mapping of response

                        response.status = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);
                    }
                }
                else
                    response.status = serviceCallStatus;

                return response;
            }
            catch
            {
                throw;
            }
        }
        #endregion Demographics

        #region Point Balance 
        public PointBalanceSearchResult PointBalance(ImplementationDataObject data)
        {
            PointBalanceSearchResult result = null;
            try
            {
                result = PointBalance(data.MethodData as ParticipantIdentity, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                result = new PointBalanceSearchResult();
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "DALBEREX");
                parameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.Error);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Reads the balance directly with the part after the colon of accountIdentifier. A caller
        /// must therefore pass a composite identifier, such as one returned by AccountInfo, or a
        /// bare ProfileId; a bare reward identifier would be used unchanged as the ProfileId.
        /// </summary>
        private PointBalanceSearchResult PointBalance(ParticipantIdentity participantIdentity, ApplicationData appData, Obvifen.MMS.Entities.Performance.Interfaces.IEvent iEvent)
        {
            PointBalanceSearchResult response = null;
            try
            {
                bool isValid = true;
                marsEvent = iEvent;

                response = ValidatePointBalanceRequest(participantIdentity, appData, out isValid);
                if (isValid)
                {
                    response = ProcessPointBalanceResponse(participantIdentity, appData, RewardIDOrProfileId(participantIdentity.accountIdentifier, "ProfileID"));
                }
                else
                {
                    EventServiceHelper.MakeLogEntry("Validation Failed", marsEvent, AppDomain.CurrentDomain.FriendlyName, response.status.DetailedMessage[0], Severity.Trace);
                }
            }
            catch
            {
                throw;
            }
            return response;
        }
        /// <summary>
        /// Runs the same two checks as the other read validators. Both always run, and the later
        /// failure's message is kept.
        /// </summary>
        private PointBalanceSearchResult ValidatePointBalanceRequest(ParticipantIdentity request, ApplicationData appData, out bool isValid)
        {
            isValid = true;
            var response = new PointBalanceSearchResult();
            try
            {
                if (request == null || string.IsNullOrEmpty(request.accountIdentifier))
                {
                    isValid = false;
                    response.status.DetailedMessage = new Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName accountIdentifier is missing");
                    response.status.StatusMessage = "Error";
                }
                if (request == null || string.IsNullOrEmpty(appData.ClientIdentifier))
                {
                    isValid = false;
                    response.status.DetailedMessage = new Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName ClientIdentifier is missing");
                    response.status.StatusMessage = "Error";
                }
            }
            catch
            {
                throw;
            }
            return response;
        }

        /// <summary>
        /// Makes two calls, token then balance. The ProfileId goes straight into the balance
        /// address, so no profile lookup is made. The result is null when either call or its
        /// parsing failed.
        /// </summary>
        private GetPointBalanceResponse InvokeDALBEREXPointBalance(ParticipantIdentity participantIdentity, string clientIdentifier, string accountNumber, out ServiceStatus serviceCallStatus)
        {


            GetPointBalanceResponse getPointBalanceResponse = null;
            CreateTokenResponse token = null;
            serviceCallStatus = new ServiceStatus();
            string action = string.Empty;
            string response = string.Empty;


            try
            {
                #region CreateToken
                action = "CreateToken";
                uri = ConfigurationManager.AppSettings["CreateTokenEndPoint"];
                response = CallDALBEREX(uri, action, "POST", "", "", "");
                token = serializer.Deserialize<CreateTokenResponse>(response);
                #endregion CreateToken


                #region GetPointBalance

                action = "GetPointBalance";
                // Uses the same placeholder replacement as InvokeDALBEREXAccountInfo, but with the
                // caller's ProfileId instead of one read from a profile response.
                uri = ConfigurationManager.AppSettings["GetPointBalanceEndPoint"].Replace(ConfigurationManager.AppSettings["GetPointBalanceTextToReplace"], accountNumber);
                response = CallDALBEREX(uri, action, "GET", token.AccessToken, GetProgramCode(clientIdentifier), "");
                getPointBalanceResponse = serializer.Deserialize<GetPointBalanceResponse>(response);
                #endregion GetPointBalance

                #region PopulateStatus - Success
                serviceCallStatus = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);
                #endregion PopulateStatus - Success
            }
            #region WebException handling
            catch (WebException webException)
            {
                UpdateProviderEvent(Obvifen.MMS.Entities.Performance.Mode.Failure);
                if (webException != null && webException.Status == WebExceptionStatus.Timeout)
                {
                    serviceCallStatus = PopulateStatus(ErrorFields.TIMEOUT, new Dictionary<string, string>(), true);
                    #region Log
                    EventServiceHelper.MakeLogEntry("Error message from DALBEREX for " + action, providerEvent, AppDomain.CurrentDomain.FriendlyName, webException.Message, Severity.Error);
                    #endregion Log
                }
                else
                {
                    using (WebResponse responseWithError = webException.Response)
                    {
                        using (Stream errorStream = responseWithError.GetResponseStream())
                        {
                            using (StreamReader reader = new StreamReader(errorStream))
                            {
                                response = reader.ReadToEnd();
                            }
                        }
                        if (string.IsNullOrEmpty(response))
                        {
                            serviceCallStatus = GetMarsStatusFromDALBEREXResponse(webException.Message);
                            #region Log
                            EventServiceHelper.MakeLogEntry("Error message from DALBEREX for " + action, providerEvent, AppDomain.CurrentDomain.FriendlyName, webException.Message, Severity.Error);
                            #endregion Log
                        }
                        else
                        {
                            serviceCallStatus = GetMarsStatusFromDALBEREXResponse(response);
                            #region Log
                            EventServiceHelper.MakeLogEntry("Error message from DALBEREX for " + action, providerEvent, AppDomain.CurrentDomain.FriendlyName, response, Severity.Error);
                            #endregion Log
                        }
                    }
                }
            }
            #endregion WebException handling
            #region Exception Handling
            catch (Exception e)
            {
                UpdateProviderEvent(Obvifen.MMS.Entities.Performance.Mode.Failure);
                serviceCallStatus = PopulateStatus(ErrorFields.SUBSYTEM_EXCEPTION, new Dictionary<string, string>(), true);
                EventServiceHelper.MakeLogEntry("ProcessingError", providerEvent, e, AppDomain.CurrentDomain.FriendlyName, Severity.Error);
            }
            #endregion Exception Handling
            return getPointBalanceResponse;
        }
        /// <summary>
        /// Maps the balance reply. A success whose reply carries a ProfileId gets a participant
        /// with balance and correlation id. A success whose reply lacks a ProfileId keeps the
        /// Invoke call's success status but has no participant, and any other status is passed
        /// through.
        /// </summary>
        private PointBalanceSearchResult ProcessPointBalanceResponse(ParticipantIdentity participantIdentity,
                                                                    ApplicationData appData, string accountNumber)
        {
            ServiceStatus serviceCallStatus = null;
            GetPointBalanceResponse getPointBalanceResponse = null;
            var response = new PointBalanceSearchResult();
            try
            {
                getPointBalanceResponse = InvokeDALBEREXPointBalance(participantIdentity, appData.ClientIdentifier, accountNumber, out serviceCallStatus);

                if (serviceCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    if (getPointBalanceResponse != null)
                    {
                        if (getPointBalanceResponse.ProfileId != null)
                        {
                            #region Mapping of response
                            response.participant = new Participant();
                            response.participant.participantIdentity = new ParticipantIdentity();
                            response.participant.pointBalance = new ParticipantPointBalance();
                            response.participant.participantConfigurations = new ParticipantConfigurations();
                            if (getPointBalanceResponse.PoolingPointsBalance != null && getPointBalanceResponse.PoolingPointsBalance.Count > 0)
                            {
                                // Same precedence as in InvokeDALBEREXAccountInfo, but stored as
                                // text. A positive pooling amount wins, otherwise the first plain
                                // balance, otherwise "0". If neither list has entries,
                                // pointBalance stays unset.
                                response.participant.pointBalance.pointBalance = (getPointBalanceResponse.PoolingPointsBalance[0].PointAmount > 0) ? getPointBalanceResponse.PoolingPointsBalance[0].PointAmount.ToString() : getPointBalanceResponse.PointsBalance?.FirstOrDefault()?.PointAmount.ToString() ?? "0";
                            }
                            else if (getPointBalanceResponse.PointsBalance != null && getPointBalanceResponse.PointsBalance.Count > 0)
                            {
                                response.participant.pointBalance.pointBalance = getPointBalanceResponse.PointsBalance[0].PointAmount.ToString();
                            }
                            // The correlation id is the balance call's, the last successful call
                            // in this operation.
                            response.participant.participantIdentity.accountParms = new Collection<AccountParm>();
                            response.participant.participantIdentity.accountParms.Add(new AccountParm
                            {
                                parmGroupName = "",
                                parmName = "providerTransactionId",
                                parmValue = correlationID
                            });
                            #endregion Mapping of response
                            response.status = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);
                        }
                        else
                            response.status = serviceCallStatus;
                    }
                }
                else
                    response.status = serviceCallStatus;
                return response;
            }
            catch
            {
                throw;
            }
        }
        #endregion Point Balance

        #region Redeem Points
        public RedeemPointsSearchResult RedeemPoints(ImplementationDataObject data)
        {
            RedeemPointsSearchResult result = null;
            try
            {
                result = RedeemPoints(data.MethodData as RedeemPointsSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                result = new RedeemPointsSearchResult();
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "DALBEREX");
                parameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.Error);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Stores the parent event, validates the redemption, builds the order body and posts it
        /// under the ProfileId part of accountIdentifier. The builder runs outside the Invoke
        /// call's error handling, so a failure there comes back from the public wrapper as
        /// PROCESS_FAILURE instead of a subsystem status.
        /// </summary>
        public RedeemPointsSearchResult RedeemPoints(RedeemPointsSearchOptions searchOptions, ApplicationData appData, Obvifen.MMS.Entities.Performance.Interfaces.IEvent iEvent)
        {
            RedeemPointsSearchResult response = null;
            try
            {
                bool isValid = true;
                marsEvent = iEvent;

                response = ValidateRedeemPointsRequest(searchOptions, appData, out isValid);
                if (isValid)
                {
                    var request = BuildRedeemRequest(searchOptions);
                    response = ProcessRedeemPointsResponse(request, RewardIDOrProfileId(searchOptions.participantIdentity.accountIdentifier, "ProfileID"), appData.ClientIdentifier);
                }
                else
                {
                    // Each redeem check returns at its first failure, so the logged line is the
                    // only message the result carries.
                    EventServiceHelper.MakeLogEntry("Validation Failed", marsEvent, AppDomain.CurrentDomain.FriendlyName, response.status.DetailedMessage[0], Severity.Trace);
                }
            }
            catch
            {
                throw;
            }
            return response;
        }
        /// <summary>
        /// Every check returns at its first failure, so the order of checks decides the message:
        /// account, client, original order, invoice, current order, point amount, the first item's
        /// line number and quantity, P_ pricing components, then catalog number and description.
        /// Only items[0] is inspected; later items are neither checked nor sent.
        /// </summary>
        private RedeemPointsSearchResult ValidateRedeemPointsRequest(RedeemPointsSearchOptions searchOptions, ApplicationData appData, out bool isValid)
        {

            isValid = true;
            int tempQuantity;
            var response = new RedeemPointsSearchResult();
            try
            {
                response.status = new ServiceStatus();
                if (searchOptions == null || string.IsNullOrEmpty(searchOptions.participantIdentity.accountIdentifier))
                {
                    isValid = false;
                    response.status.DetailedMessage = new Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName accountIdentifier is missing");
                    response.status.StatusMessage = "Error";
                    return response;
                }
                if (searchOptions == null || string.IsNullOrEmpty(appData.ClientIdentifier))
                {
                    isValid = false;
                    response.status.DetailedMessage = new Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName ClientIdentifier is missing");
                    response.status.StatusMessage = "Error";
                    return response;
                }
                if (searchOptions == null || string.IsNullOrEmpty(searchOptions.redemptionDetails.orderInformation.originalOrderId))
                {
                    isValid = false;
                    response.status.DetailedMessage = new Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName originalOrderId is missing");
                    response.status.StatusMessage = "Error";
                    return response;
                }
                if (searchOptions == null || string.IsNullOrEmpty(searchOptions.redemptionDetails.redemptionInformation.invoiceId))
                {
                    isValid = false;
                    response.status.DetailedMessage = new Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName invoiceId is missing");
                    response.status.StatusMessage = "Error";
                    return response;
                }
                if (searchOptions == null || string.IsNullOrEmpty(searchOptions.redemptionDetails.orderInformation.currentOrderId))
                {
                    isValid = false;
                    response.status.DetailedMessage = new Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName currentOrderId is missing");
                    response.status.StatusMessage = "Error";
                    return response;
                }
                // Only null is rejected here, so a present amount of zero passes validation.
                if (searchOptions == null || searchOptions.redemptionDetails.redemptionInformation.pointAmount == null)
                {
                    isValid = false;
                    response.status.DetailedMessage = new Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName pointAmount is 0");
                    response.status.StatusMessage = "Error";
                    return response;
                }
                // A null or empty item list is rejected in the else branch below.
                if (searchOptions.redemptionDetails.items != null && searchOptions.redemptionDetails.items.Count > 0)
                {
                    if (string.IsNullOrEmpty(searchOptions.redemptionDetails.items[0].itemInformation.orderItemLineNumber))
                    {
                        isValid = false;
                        response.status.DetailedMessage = new Collection<string>();
                        response.status.DetailedMessage.Add("RequiredFieldName orderItemLineNumber in ItemInformation is missing.");
                        response.status.StatusMessage = "Error";
                        return response;
                    }
                    if (string.IsNullOrEmpty(searchOptions.redemptionDetails.items[0].itemInformation.quantity))
                    {
                        isValid = false;
                        response.status.DetailedMessage = new Collection<string>();
                        response.status.DetailedMessage.Add("RequiredFieldName quantity in ItemInformation is missing.");
                        response.status.StatusMessage = "Error";
                        return response;
                    }
                    // The quantity must parse as an int: "3" passes, while "3.0", "three" or
                    // values beyond int range fail. BuildRedeemRequest later calls int.Parse on
                    // the same text, and this check ensures that call succeeds.
                    if (!int.TryParse(searchOptions.redemptionDetails.items[0].itemInformation.quantity, out tempQuantity))
                    {
                        isValid = false;
                        response.status.DetailedMessage = new Collection<string>();
                        response.status.DetailedMessage.Add("Item " + searchOptions.redemptionDetails.items[0].itemInformation.orderItemLineNumber + " has invalid integer value for quantity.");
                        response.status.StatusMessage = "Error";
                        return response;
                    }
                }
                else
                {
                    isValid = false;
                    response.status.DetailedMessage = new Collection<string>();
                    response.status.DetailedMessage.Add("There are no items in redemptionDetails");
                    response.status.StatusMessage = "Error";
                    return response;
                }
                // At least one billable component of the first item must have a name containing
                // "P_". Missing pricing information or an empty component list fails the check.
                // The same names drive the point sum in BuildRedeemRequest.
                bool isP_Present = false;
                if (searchOptions.redemptionDetails.items[0].pricingInformation != null && searchOptions.redemptionDetails.items[0].pricingInformation.billableComponents != null
                    && searchOptions.redemptionDetails.items[0].pricingInformation.billableComponents.Count > 0)
                {
                    foreach (BillableComponent bilCom in searchOptions.redemptionDetails.items[0].pricingInformation.billableComponents)
                    {
                        // Contains is an ordinal, case-sensitive substring test, so "P_BASE" and
                        // "XP_1" match while "p_base" does not.
                        if (bilCom.componentName.Contains("P_"))
                        {
                            isP_Present = true;
                            break;

                        }
                    }
                }
                if (!isP_Present)
                {
                    isValid = false;
                    response.status.DetailedMessage = new Collection<string>();
                    response.status.DetailedMessage.Add("There are no P_ components in PricingInformation");
                    response.status.StatusMessage = "Error";
                    return response;
                }
                // The catalog number and description become ItemNumber and ItemDescription when
                // the current and original order ids are equal.
                if (string.IsNullOrEmpty(searchOptions.redemptionDetails.items[0].catalogInformation.catalogItemNumber))
                {
                    isValid = false;
                    response.status.DetailedMessage = new Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName catalogItemNumber is missing.");
                    response.status.StatusMessage = "Error";
                    return response;
                }
                if (string.IsNullOrEmpty(searchOptions.redemptionDetails.items[0].catalogInformation.catalogItemDescription))
                {
                    isValid = false;
                    response.status.DetailedMessage = new Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName catalogItemDescription is missing.");
                    response.status.StatusMessage = "Error";
                    return response;
                }
            }
            catch
            {
                throw;
            }
            return response;
        }

        /// <summary>
        /// Builds the order body. Points charged come from the caller's pointAmount. The order line
        /// comes from the first item's pricing when the current and original order ids are equal,
        /// and from the total amount as a single configured line when they differ.
        /// </summary>
        private RedeemPointsRequest BuildRedeemRequest(RedeemPointsSearchOptions searchOptions)
        {

            int pValue;
            int pValueSum = 0;

            var redeemRequest = new RedeemPointsRequest();
            try
            {
                redeemRequest.OrderStatus = ConfigurationManager.AppSettings["ProfileRewardsOrderStatus"];

                #region jsonExternalData
                redeemRequest.JsonExternalData = new jsonExternalDataRedeemPoints();
                redeemRequest.JsonExternalData.PointsCharged = searchOptions.redemptionDetails.redemptionInformation.pointAmount.ToString();
                redeemRequest.JsonExternalData.BookingChannel = ConfigurationManager.AppSettings["ProfileRewardsBookingChannel"];
                #endregion jsonExternalData

                #region JsonExternalData
                redeemRequest.ProfileOrderCustomDataGroup = new profileOrderCustomDataGroup();
                redeemRequest.ProfileOrderCustomDataGroup.EntityName = ConfigurationManager.AppSettings["ProfileRewardsEntityName"];
                redeemRequest.ProfileOrderCustomDataGroup.CustomData = new List<customData>()
                { new customData()
                    { CustomDataName = "ORIGINAL_OBVIFEN_ORDER_NUMBER",
                      CustomDataValue = searchOptions.redemptionDetails.orderInformation.originalOrderId
                    },
                  new customData()
                    { CustomDataName = "OBVIFEN_ORDER_NUMBER",
                      CustomDataValue = searchOptions.redemptionDetails.orderInformation.currentOrderId
                    },
                   new customData()
                   { CustomDataName = "OBVIFEN_TRANSACTION_NUMBER",
                     CustomDataValue = searchOptions.redemptionDetails.redemptionInformation.invoiceId
                   }
                };
                #endregion JsonExternalData

                // Sums the integer values of the first item's components whose names contain "P_";
                // values that do not parse as int are skipped. For example, P_BASE "100", P_FEE
                // "25" and SHIP "10" give 125, and a P_ component with "12.5" adds nothing.
                foreach (BillableComponent bilCom in searchOptions.redemptionDetails.items[0].pricingInformation.billableComponents)
                {
                    if (bilCom.componentName.Contains("P_") && int.TryParse(bilCom.componentValue, out pValue))
                        pValueSum += pValue;
                }

                #region OrderDetails
                // Ordinal string equality decides the branch. Different current and original order
                // ids produce the single summary line below instead of item details.
                if (searchOptions.redemptionDetails.orderInformation.currentOrderId == searchOptions.redemptionDetails.orderInformation.originalOrderId)
                {
                    // The category follows the first item's sourceCode: "QRT" gives TRAVEL and is
                    // checked first, otherwise "GC" or "EC" gives GIFT, else MERCH, so "QRT-GC" is
                    // TRAVEL. VariablePoint is the P_ sum times the quantity, for example 125 × 3
                    // = 375, while ItemPoints keeps the per-unit 125. TravelBookingUrl takes the
                    // TRIP_ID redeem parameter, matched ignoring case, or an empty string.
                    var order = new orderDetailsRedeem()
                    {
                        CategoryCode = searchOptions.redemptionDetails.items[0].catalogInformation.sourceCode.Contains("QRT") ? "TRAVEL" :
                                        (searchOptions.redemptionDetails.items[0].catalogInformation.sourceCode.Contains("GC") ||
                                        searchOptions.redemptionDetails.items[0].catalogInformation.sourceCode.Contains("EC")) ?
                                        "GIFT" : "MERCH", // updated as a part of Defect #191030
                        VariablePoint = pValueSum * int.Parse(searchOptions.redemptionDetails.items[0].itemInformation.quantity),
                        JsonExternalData = new jsonExternalDataOrderDetails()
                        {
                            ItemNumber = searchOptions.redemptionDetails.items[0].catalogInformation.catalogItemNumber,
                            ItemDescription = searchOptions.redemptionDetails.items[0].catalogInformation.catalogItemDescription,
                            ItemPoints = pValueSum.ToString(),
                            ItemStatus = ConfigurationManager.AppSettings["ProfileRewardsItemStatus"],
                            OrderLineNumber = searchOptions.redemptionDetails.items[0].itemInformation.orderItemLineNumber,
                            TravelBookingUrl = searchOptions.redemptionDetails.redemptionInformation != null && searchOptions.redemptionDetails.redemptionInformation.redeemParms != null && searchOptions.redemptionDetails.redemptionInformation.redeemParms.Count > 0 ? getAccountParmValue(searchOptions.redemptionDetails.redemptionInformation.redeemParms, "TRIP_ID") : string.Empty,
                            ItemQuantity = int.Parse(searchOptions.redemptionDetails.items[0].itemInformation.quantity)
                        }
                    };
                    // In this branch the order list holds exactly one line.
                    redeemRequest.OrderDetails = new List<orderDetailsRedeem>();
                    redeemRequest.OrderDetails.Add(order);
                }
                else
                {
                    // When the order ids differ, one summary line carries the whole pointAmount
                    // with quantity 1 and line number "1", and the category and description come
                    // from settings. int.Parse throws for a non-integer amount text such as
                    // "12.5", and that failure surfaces from the public wrapper as
                    // PROCESS_FAILURE.
                    var order = new orderDetailsRedeem()
                    {
                        CategoryCode = ConfigurationManager.AppSettings["ProfileRewardsCategoryCode"],
                        VariablePoint = int.Parse(searchOptions.redemptionDetails.redemptionInformation.pointAmount.ToString()),
                        JsonExternalData = new jsonExternalDataOrderDetails()
                        {
                            ItemNumber = string.Empty,
                            ItemDescription = ConfigurationManager.AppSettings["ProfileRewardsItemDescription"],
                            ItemPoints = searchOptions.redemptionDetails.redemptionInformation.pointAmount.ToString(),
                            ItemStatus = ConfigurationManager.AppSettings["ProfileRewardsItemStatus"],
                            ItemQuantity = 1,
                            OrderLineNumber = "1"
                        }
                    };
                    redeemRequest.OrderDetails = new List<orderDetailsRedeem>();
                    redeemRequest.OrderDetails.Add(order);
                }
                #endregion OrderDetails
            }
            catch
            {
                throw;
            }

            return redeemRequest;
        }

        /// <summary>
        /// Makes two calls: a token, then the redemption posted to the profile's rewards address.
        /// On a non-timeout WebException the CorrelationId header of the error response is attached
        /// to the logged text, because correlationID itself changes only on success.
        /// </summary>
        private ProfileRewardsResponse InvokeDALBEREXRedeem(RedeemPointsRequest redeemRequest, string accountNumber, string clientIdentifier, out ServiceStatus serviceCallStatus)
        {
            CreateTokenResponse token = null;
            ProfileRewardsResponse profileRewardsResponse = null;
            serviceCallStatus = new ServiceStatus();
            string action = string.Empty;
            string response = string.Empty;
            string correlationText = string.Empty;

            try
            {
                #region CreateToken
                action = "CreateToken";
                uri = ConfigurationManager.AppSettings["CreateTokenEndPoint"];
                response = CallDALBEREX(uri, action, "POST", "", "", "");
                token = serializer.Deserialize<CreateTokenResponse>(response);
                #endregion CreateToken


                #region ProfileRewards
                action = "RedeemPoints";
                // The configured rewards address holds placeholder text, named by another setting,
                // which is replaced by the ProfileId part of the account identifier.
                uri = ConfigurationManager.AppSettings["ProfileRewardsEndPoint"].Replace(ConfigurationManager.AppSettings["ProfileRewardsTextToReplace"], accountNumber);
                // The body is serialized with JsonConvert. The program code travels in
                // categoryCode and becomes the program header.
                response = CallDALBEREX(uri, action, "POST", token.AccessToken, JsonConvert.SerializeObject(redeemRequest), GetProgramCode(clientIdentifier));
                profileRewardsResponse = serializer.Deserialize<ProfileRewardsResponse>(response);
                #endregion ProfileRewards

                #region PopulateStatus - Success
                serviceCallStatus = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);
                #endregion PopulateStatus - Success
            }
            #region WebException handling
            catch (WebException webException)
            {
                UpdateProviderEvent(Obvifen.MMS.Entities.Performance.Mode.Failure);
                if (webException != null && webException.Status == WebExceptionStatus.Timeout)
                {
                    serviceCallStatus = PopulateStatus(ErrorFields.TIMEOUT, new Dictionary<string, string>(), true);
                    #region Log
                    EventServiceHelper.MakeLogEntry("Error message from DALBEREX for " + action, providerEvent, AppDomain.CurrentDomain.FriendlyName, webException.Message, Severity.Error);
                    #endregion Log
                }
                else
                {
                    using (WebResponse responseWithError = webException.Response)
                    {
                        using (Stream errorStream = responseWithError.GetResponseStream())
                        {
                            using (StreamReader reader = new StreamReader(errorStream))
                            {
                                // The CorrelationId header is appended to the error text after it
                                // is parsed, so it appears in the log, and in the display message
                                // when the text is not JSON.
                                response = reader.ReadToEnd();
                            }
                        }
                        if (string.IsNullOrEmpty(response))
                            response = webException.Message;
                        // The header is read from the error response before that response is
                        // disposed. A missing header leaves "| CorrelationId: " with nothing after
                        // it.
                        correlationText = "| CorrelationId: " + responseWithError.Headers["CorrelationId"];
                    }

                    serviceCallStatus = GetMarsStatusFromDALBEREXResponse(response);
                    // For example, non-JSON text "Bad gateway" with header value "c-1" gives the
                    // display message "Bad gateway| CorrelationId: c-1", and the same text is
                    // logged.
                    if (serviceCallStatus.DisplayMessage == response)
                        serviceCallStatus.DisplayMessage += correlationText;
                    response += correlationText;
                    #region Log
                    EventServiceHelper.MakeLogEntry("Error message from DALBEREX for " + action, providerEvent, AppDomain.CurrentDomain.FriendlyName, response, Severity.Error);
                    #endregion Log
                }
            }
            #endregion WebException handling
            #region Exception Handling
            catch (Exception e)
            {
                UpdateProviderEvent(Obvifen.MMS.Entities.Performance.Mode.Failure);
                serviceCallStatus = PopulateStatus(ErrorFields.SUBSYTEM_EXCEPTION, new Dictionary<string, string>(), true);
                EventServiceHelper.MakeLogEntry("ProcessingError", providerEvent, e, AppDomain.CurrentDomain.FriendlyName, Severity.Error);
            }
            #endregion Exception Handling
            return profileRewardsResponse;
        }

        private RedeemPointsSearchResult ProcessRedeemPointsResponse(RedeemPointsRequest redeemRequest, string accountNumber, string clientIdentifier)
        {
            ServiceStatus serviceCallStatus = null;
            ProfileRewardsResponse profileRewardsResponse = null;
            var response = new RedeemPointsSearchResult();
            try
            {
                profileRewardsResponse = InvokeDALBEREXRedeem(redeemRequest, accountNumber, clientIdentifier, out serviceCallStatus);

                // Success means the parsed SUCCESS code. A success without a reply leaves the
                // status as the new result holds it and adds no transaction details.
                if (serviceCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    if (profileRewardsResponse != null)
                    {
                        #region Mapping of response
                        response.transactionInformation = new TransactionInformation();
                        response.transactionInformation.transactionReferenceCode = profileRewardsResponse.OrderId;
                        response.transactionInformation.providerTransactionId = correlationID;
                        response.status = serviceCallStatus;
                        #endregion Mapping of response
                    }
                }
                else
                    response.status = serviceCallStatus;
                return response;
            }
            catch
            {
                throw;
            }
        }
        #endregion Redeem Points


        #region ReturnPoints

        public ReturnPointsSearchResult ReturnPoints(ImplementationDataObject data)
        {
            ReturnPointsSearchResult result = null;
            try
            {
                result = ReturnPoints(data.MethodData as ReturnPointsSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                result = new ReturnPointsSearchResult();
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "DALBEREX");
                parameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.Error);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Performs a return as a cancellation: the return request is copied into cancel options,
        /// sent through the same cancel body and call, and the cancel result is copied back. The
        /// cancel validator is not run; ValidateReturnPointsRequest checks the same fields in their
        /// return form.
        /// </summary>
        public ReturnPointsSearchResult ReturnPoints(ReturnPointsSearchOptions searchOptions, ApplicationData appData, Obvifen.MMS.Entities.Performance.Interfaces.IEvent iEvent)
        {
            ReturnPointsSearchResult response = null;
            CancelPointsSearchOptions transformedRequestObj = null;
            CancelPointsSearchResult cancelResponse = null;
            try
            {

                marsEvent = iEvent;
                bool isValid = true;
                response = ValidateReturnPointsRequest(searchOptions, appData, out isValid);
                if (isValid)
                {
                    transformedRequestObj = TransformReturnRequestIntoCancelRequest(searchOptions);
                    var request = BuildCancelRequest(transformedRequestObj);
                    // The ProfileId part of the caller's accountIdentifier selects the profile in
                    // the cancel address, as in CancelPoints.
                    cancelResponse = ProcessCancelPointsResponse(RewardIDOrProfileId(searchOptions.participantIdentity.accountIdentifier, "ProfileID"), appData.ClientIdentifier, request);
                    response = TransformCancelResponseIntoReturnResponse(cancelResponse);
                }
                else
                {
                    EventServiceHelper.MakeLogEntry("Validation Failed", marsEvent, AppDomain.CurrentDomain.FriendlyName, response.status.DetailedMessage[0], Severity.Trace);
                }
            }
            catch
            {
                throw;
            }
            return response;
        }

        /// <summary>
        /// Mirrors the cancel validator: the account and client checks do not return, so a later
        /// failure overwrites their message, and the order and reference checks return at the first
        /// failure. A null searchOptions ends with the originalOrderId message.
        /// </summary>
        private ReturnPointsSearchResult ValidateReturnPointsRequest(ReturnPointsSearchOptions searchOptions, ApplicationData appData, out bool isValid)
        {
            var response = new ReturnPointsSearchResult();
            isValid = true;
            try
            {
                response.status = new ServiceStatus();
                if (searchOptions == null || string.IsNullOrEmpty(searchOptions.participantIdentity.accountIdentifier))
                {
                    isValid = false;
                    response.status.DetailedMessage = new Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName accountIdentifier is missing");
                    response.status.StatusMessage = "Error";
                }
                if (searchOptions == null || string.IsNullOrEmpty(appData.ClientIdentifier))
                {
                    isValid = false;
                    response.status.DetailedMessage = new Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName ClientIdentifier is missing");
                    response.status.StatusMessage = "Error";
                }
                if (searchOptions == null || string.IsNullOrEmpty(searchOptions.returnDetails.returnOrderInformation.originalOrderId))
                {
                    isValid = false;
                    response.status.DetailedMessage = new Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName originalOrderId is missing");
                    response.status.StatusMessage = "Error";
                    return response;
                }
                if (searchOptions == null || string.IsNullOrEmpty(searchOptions.returnDetails.returnOrderInformation.currentOrderId))
                {
                    isValid = false;
                    response.status.DetailedMessage = new Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName currentOrderId is missing");
                    response.status.StatusMessage = "Error";
                    return response;
                }
                if (searchOptions == null || string.IsNullOrEmpty(searchOptions.returnDetails.returnInformation.invoiceId))
                {
                    isValid = false;
                    response.status.DetailedMessage = new Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName invoiceId is missing");
                    response.status.StatusMessage = "Error";
                    return response;
                }
                if (searchOptions == null || string.IsNullOrEmpty(searchOptions.returnDetails.returnInformation.originalTransactionReferenceCode))
                {
                    isValid = false;
                    response.status.DetailedMessage = new Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName originalTransactionReferenceCode is missing");
                    response.status.StatusMessage = "Error";
                    return response;
                }
            }
            catch
            {
                throw;
            }

            return response;
        }
        /// <summary>
        /// Copies the account identifier, the two order ids, the invoice id and the original
        /// transaction reference code, which covers every field BuildCancelRequest reads.
        /// </summary>
        private CancelPointsSearchOptions TransformReturnRequestIntoCancelRequest(ReturnPointsSearchOptions searchOptions)
        {
            var response = new CancelPointsSearchOptions();
            try
            {

                response.participantIdentity = new ParticipantIdentity();
                response.participantIdentity.accountIdentifier = searchOptions.participantIdentity.accountIdentifier;

                response.cancelDetails = new CancelDetails();
                response.cancelDetails.cancelInformation = new CancelInformation();
                response.cancelDetails.cancelInformation.originalTransactionReferenceCode = searchOptions.returnDetails.returnInformation.originalTransactionReferenceCode;
                response.cancelDetails.cancelInformation.invoiceId = searchOptions.returnDetails.returnInformation.invoiceId;
                response.cancelDetails.cancelOrderInformation = new OrderInformation();
                response.cancelDetails.cancelOrderInformation.originalOrderId = searchOptions.returnDetails.returnOrderInformation.originalOrderId;
                response.cancelDetails.cancelOrderInformation.currentOrderId = searchOptions.returnDetails.returnOrderInformation.currentOrderId;

            }
            catch
            {
                throw;
            }
            return response;
        }
        private ReturnPointsSearchResult TransformCancelResponseIntoReturnResponse(CancelPointsSearchResult cancelPointsSearchResult)
        {
            var returnResponse = new ReturnPointsSearchResult();
            // Transaction details are copied only when the cancel status code is exactly 200; for
            // any other code the return result carries only the status. providerTransactionId is
            // read again from correlationID, which still holds the cancel call's value.
            if (cancelPointsSearchResult.status.StatusCode == 200)
            {
                #region Mapping of response
                returnResponse.transactionInformation = new TransactionInformation();
                returnResponse.transactionInformation.transactionReferenceCode = cancelPointsSearchResult.transactionInformation.transactionReferenceCode;
                returnResponse.transactionInformation.providerTransactionId = correlationID;

                #endregion Mapping of response
            }
            returnResponse.status = cancelPointsSearchResult.status;
            return returnResponse;
        }
        #endregion ReturnPoints


        #region Common methods for logging

        /// <summary>
        /// Creates one child event per DALBEREX call, linked to the parent and sharing its
        /// TransactionID. It starts in Processing mode. marsEvent must already be set, because its
        /// ClientName is read here; every entry method assigns marsEvent first.
        /// </summary>
        private void InitializeProviderEvent(IEvent parentEvent, string operationName)
        {
            try
            {
                string ServiceCode = "DALBEREX";
                // Creates event that will be used in calling DALBEREX service. 
                providerEvent = InitializeEvent(ServiceCode + "." + operationName, marsEvent.ClientName, parentEvent);
                EventServiceHelper.CreateEvent(providerEvent as Obvifen.MMS.Entities.Performance.MMSEvent);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Builds a child event in Processing mode with a new EventID, the parent's TransactionID
        /// and the service id looked up for the code. The code is the service prefix, a dot and the
        /// action name, for example one ending in ".GetProfile".
        /// </summary>
        private IEvent InitializeEvent(string serviceCode, string clientName, IEvent parentEvent)
        {
            IEvent evt = null;
            try
            {
                evt = new Obvifen.MMS.Entities.Performance.MMSEvent();
                // The parent is stored only when it is an MMSEvent, because the as-cast gives null
                // for other IEvent types. TransactionID is still read from parentEvent itself.
                evt.ParentEvent = parentEvent as Obvifen.MMS.Entities.Performance.MMSEvent;
                evt.EventID = Guid.NewGuid();
                evt.TransactionID = parentEvent.TransactionID;
                evt.ServiceID = EventServiceHelper.GetServiceIdFromServiceCode(serviceCode);
                evt.ClientName = clientName;
                evt.StartDateTime = DateTime.Now;
                evt.Mode = Obvifen.MMS.Entities.Performance.Mode.Processing;
            }
            catch
            {
                throw;
            }
            return evt;
        }

        /// <summary>
        /// Closes the current child event with an end time and the final mode, then records it
        /// again. CreateEvent is thus called once when a call starts and once per update.
        /// </summary>
        private void UpdateProviderEvent(Obvifen.MMS.Entities.Performance.Mode mode)
        {
            try
            {
                providerEvent.EndDateTime = DateTime.Now;
                providerEvent.Mode = mode;
                EventServiceHelper.CreateEvent(providerEvent as Obvifen.MMS.Entities.Performance.MMSEvent);
            }
            catch
            {
                throw;
            }
        }
        #endregion Common methods for logging

        #region PopulateStatus /Deprecated Methods
        /// <summary>
        /// This method is used to populate the status object that is passed into the response to Client.
        /// This method would split the error message passed in by using delimiter |.
        /// We get error message by calling extension method of the StatusFiled enum.
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <param name="parameters"></param>
        /// <param name="populateDetailedMessage"></param>
        /// <returns></returns>
        private ServiceStatus PopulateStatus(string errorMessage, Dictionary<string, string> parameters, bool populateDetailedMessage)
        {
            // With populateDetailedMessage true, the text must have at least three pipe-separated
            // parts (code, detail and status message); otherwise parts[1] or parts[2] throws
            // IndexOutOfRangeException. parts[2] is read in either case. For example,
            // "200|Done|Success" gives StatusCode 200, detail "Done" and StatusMessage "Success".
            int statusCode = 0;
            string message;
            ServiceStatus status = null;

            try
            {
                status = new ServiceStatus();
                status.DetailedMessage = new Collection<string>();
                string[] parts = errorMessage.Split('|');
                if (parts.Length > 0)
                {
                    // For any code within int range, int parsing here and long parsing in
                    // GetStatusCodeFromErrorMessage give the same number, and the success checks
                    // depend on that.
                    status.StatusCode = int.TryParse(parts[0], out statusCode) ? statusCode : 0;
                    if (populateDetailedMessage)
                    {
                        message = parts[1];
                        // Each parameter key is replaced by its value, and then all braces are
                        // stripped. Example: detail "{ErrorCode} from {ExternalServiceCallName}"
                        // with ErrorCode=500 and ExternalServiceCallName=DALBEREX becomes "500 from
                        // DALBEREX". With a null or empty dictionary the braces stay in place.
                        if (parameters != null)
                            foreach (var item in parameters)
                            {
                                message = message.Replace(item.Key, item.Value);
                                message = message.Replace("{", "");
                                message = message.Replace("}", "");
                            }
                        status.DetailedMessage.Add(message);
                    }
                    // The status message is the third part, and text after any further pipe is
                    // dropped, so "1|a|b|c" gives "b".
                    status.StatusMessage = parts[2];
                }
            }
            catch
            {
                throw;
            }
            return status;
        }

        /// <summary>
        /// This method is not implemented yet but it is required to implement IPointsBankImpl so is Public
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public IssuePointsSearchResult IssuePoints(ImplementationDataObject data)
        {
            // The inner method only builds a status and logs, so this catch is reached when
            // reading data, PopulateStatus or logging throws. Its parameters name a different
            // external service than the implemented operations.
            IssuePointsSearchResult result = null;
            try
            {
                result = IssuePoints(data.MethodData as IssuePointsSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (result == null)
                    result = new IssuePointsSearchResult();
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "ABS");
                parameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.Error);
                return result;
            }
            return result;
        }

        /// <summary>
        /// This method is not implemented yet but it is required to implement IPointsBankImpl so is Public
        /// </summary>
        /// <param name="searchOptions"></param>
        /// <param name="appData"></param>
        /// <param name="iEvent"></param>
        /// <returns></returns>
        public IssuePointsSearchResult IssuePoints(IssuePointsSearchOptions searchOptions, ApplicationData appData, Obvifen.MMS.Entities.Performance.Interfaces.IEvent iEvent)
        {
            // The result is built without any HTTP call, so no child event is created and
            // correlationID keeps its earlier value.
            IssuePointsSearchResult response = null;
            try
            {
                marsEvent = iEvent;
                response = new IssuePointsSearchResult();
                // Returns a NOT_IMPLEMENTED status with no DALBEREX call. The other placeholder
                // operations below do the same.
                response.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                // The whole result object, not a text, is passed to the trace log.
                EventServiceHelper.MakeLogEntry("IssuePointsResponse", marsEvent, AppDomain.CurrentDomain.FriendlyName, response, Severity.Trace);
            }
            catch
            {
                throw;
            }
            return response;
        }

        /// <summary>
        /// This method is not implemented yet but it is required to implement IPointsBankImpl so is Public.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public ReversePointsSearchResult ReversePoints(ImplementationDataObject data)
        {
            ReversePointsSearchResult result = null;
            try
            {
                result = ReversePoints(data.MethodData as ReversePointsSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (result == null)
                    result = new ReversePointsSearchResult();
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "ABS");
                parameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.Error);
                return result;
            }
            return result;
        }

        /// <summary>
        /// This method is not implemented yet but it is required to implement IPointsBankImpl so is Public
        /// </summary>
        /// <param name="searchOptions"></param>
        /// <param name="appData"></param>
        /// <param name="iEvent"></param>
        /// <returns></returns>
        public ReversePointsSearchResult ReversePoints(ReversePointsSearchOptions searchOptions, ApplicationData appData, Obvifen.MMS.Entities.Performance.Interfaces.IEvent iEvent)
        {
            // Reverse requests are answered locally with NOT_IMPLEMENTED. searchOptions is never
            // read, so even a null value gives the same result.
            ReversePointsSearchResult response = null;
            try
            {
                marsEvent = iEvent;
                response = new ReversePointsSearchResult();
                response.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("ReversePointsResponse", marsEvent, AppDomain.CurrentDomain.FriendlyName, response, Severity.Trace);
            }
            catch
            {
                throw;
            }
            return response;
        }

        /// <summary>
        /// This method is not implemented yet but it is required to implement IPointsBankImpl so is Public
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public TransactionSearchResult TransactionHistory(ImplementationDataObject data)
        {
            TransactionSearchResult result = null;
            try
            {
                result = TransactionHistory(data.MethodData as TransactionSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (result == null)
                    result = new TransactionSearchResult();
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                // The external service name here differs from the one the other wrappers use.
                // PopulateStatus puts it in wherever the PROCESS_FAILURE detail contains its key.
                parameters.Add("ExternalServiceCallName", "Blackhawk");
                parameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.Error);
                return result;
            }
            return result;
        }

        /// <summary>
        /// This method is not implemented yet but it is required to implement IPointsBankImpl so is Public
        /// </summary>
        /// <param name="searchOptions"></param>
        /// <param name="appData"></param>
        /// <param name="iEvent"></param>
        /// <returns></returns>
        public TransactionSearchResult TransactionHistory(TransactionSearchOptions searchOptions, ApplicationData appData, Obvifen.MMS.Entities.Performance.Interfaces.IEvent iEvent)
        {
            // History requests get NOT_IMPLEMENTED whatever the search options. marsEvent is still
            // replaced, so the trace entry attaches to this request's event.
            TransactionSearchResult response = null;
            try
            {
                marsEvent = iEvent;
                response = new TransactionSearchResult();
                response.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("TransactionHistoryResponse", marsEvent, AppDomain.CurrentDomain.FriendlyName, response, Severity.Trace);
            }
            catch
            {
                throw;
            }
            return response;
        }

        /// <summary>
        /// This method is not implemented yet but it is required to implement IPointsBankImpl so is Public.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public HoldPointsSearchResult HoldPoints(ImplementationDataObject data)
        {
            HoldPointsSearchResult result = null;
            try
            {
                result = HoldPoints(data.MethodData as HoldPointsSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (result == null)
                    result = new HoldPointsSearchResult();
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "ABS");
                parameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.Error);
                return result;
            }
            return result;
        }
        /// <summary>
        /// This method is not implemented yet but it is required to implement IPointsBankImpl so is Public
        /// </summary>
        /// <param name="searchOptions"></param>
        /// <param name="appData"></param>
        /// <param name="iEvent"></param>
        /// <returns></returns>
        public HoldPointsSearchResult HoldPoints(HoldPointsSearchOptions searchOptions, ApplicationData appData, Obvifen.MMS.Entities.Performance.Interfaces.IEvent iEvent)
        {
            // Hold requests also produce only NOT_IMPLEMENTED, and no call to the remote service
            // is made.
            HoldPointsSearchResult response = null;
            try
            {
                marsEvent = iEvent;
                response = new HoldPointsSearchResult();
                response.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("HoldPointsResponse", marsEvent, AppDomain.CurrentDomain.FriendlyName, response, Severity.Trace);
            }
            catch
            {
                throw;
            }
            return response;
        }

        /// <summary>
        /// This method is not implemented yet but it is required to implement IPointsBankImpl so is Public.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public ServiceStausSearchResult ServiceStatusCheck(ImplementationDataObject data)
        {
            ServiceStausSearchResult result = null;
            try
            {
                result = ServiceStatusCheck(data.MethodData as ServiceStatusCheckSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (result == null)
                    result = new ServiceStausSearchResult();
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "ABS");
                parameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.Error);
                return result;
            }
            return result;
        }

        /// <summary>
        /// This method is not implemented yet but it is required to implement IPointsBankImpl so is Public
        /// </summary>
        /// <param name="searchOptions"></param>
        /// <param name="appData"></param>
        /// <param name="iEvent"></param>
        /// <returns></returns>
        public ServiceStausSearchResult ServiceStatusCheck(ServiceStatusCheckSearchOptions searchOptions, ApplicationData appData, Obvifen.MMS.Entities.Performance.Interfaces.IEvent iEvent)
        {
            // A status check does not contact the remote service, so its result reports
            // NOT_IMPLEMENTED whether or not the service is reachable.
            ServiceStausSearchResult response = null;
            try
            {
                marsEvent = iEvent;
                response = new ServiceStausSearchResult();
                response.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("ServiceStatusCheckResponse", marsEvent, AppDomain.CurrentDomain.FriendlyName, response, Severity.Trace);
            }
            catch
            {
                throw;
            }
            return response;
        }

        /// <summary>
        /// This method is not implemented yet but it is required to implement IPointsBankImpl so is Public.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public AccountBalancesSearchResult AccountBalances(ImplementationDataObject data)
        {
            AccountBalancesSearchResult result = null;
            try
            {
                result = AccountBalances(data.MethodData as ParticipantIdentity, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (result == null)
                    result = new AccountBalancesSearchResult();
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "ABS");
                parameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.Error);
                return result;
            }
            return result;
        }

        /// <summary>
        /// This method is not implemented yet but it is required to implement IPointsBankImpl so is Public
        /// </summary>
        /// <param name="participantIdentity"></param>
        /// <param name="appData"></param>
        /// <param name="iEvent"></param>
        /// <returns></returns>
        public AccountBalancesSearchResult AccountBalances(ParticipantIdentity participantIdentity, ApplicationData appData, Obvifen.MMS.Entities.Performance.Interfaces.IEvent iEvent)
        {
            // Multi-balance requests are answered with NOT_IMPLEMENTED. Single balances come from
            // PointBalance and AccountInfo.
            AccountBalancesSearchResult response = null;
            try
            {
                marsEvent = iEvent;
                response = new AccountBalancesSearchResult();
                response.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("AccountBalancesResponse", marsEvent, AppDomain.CurrentDomain.FriendlyName, response, Severity.Trace);
            }
            catch
            {
                throw;
            }
            return response;
        }

        /// <summary>
        /// This method is not implemented yet but it is required to implement IPointsBankImpl so is Public
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public TransactionExtendedSearchResult TransactionHistoryExtended(ImplementationDataObject data)
        {
            TransactionExtendedSearchResult result = null;
            try
            {
                result = TransactionHistoryExtended(data.MethodData as TransactionExtendedSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (result == null)
                    result = new TransactionExtendedSearchResult();
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "ABS");
                parameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.Error);
                return result;
            }
            return result;
        }

        /// <summary>
        /// This method is not implemented yet but it is required to implement IPointsBankImpl so is Public.
        /// </summary>
        /// <param name="searchOptions"></param>
        /// <param name="appData"></param>
        /// <param name="iEvent"></param>
        /// <returns></returns>
        public TransactionExtendedSearchResult TransactionHistoryExtended(TransactionExtendedSearchOptions searchOptions, ApplicationData appData, Obvifen.MMS.Entities.Performance.Interfaces.IEvent iEvent)
        {
            // Extended history also returns NOT_IMPLEMENTED without reading searchOptions or
            // appData.
            TransactionExtendedSearchResult response = null;
            try
            {
                marsEvent = iEvent;
                response = new TransactionExtendedSearchResult();
                response.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("TransactionHistoryExtendedResponse", marsEvent, AppDomain.CurrentDomain.FriendlyName, response, Severity.Trace);
            }
            catch
            {
                throw;
            }
            return response;
        }

        /// <summary>
        /// Like the other placeholder wrappers, this one can fail only while unpacking data,
        /// building the status or logging, and reports any such failure as PROCESS_FAILURE.
        /// </summary>
        public AccountBalancesByDescriptionSearchResult AccountBalancesByDescription(ImplementationDataObject data)
        {
            AccountBalancesByDescriptionSearchResult result = null;
            try
            {
                result = AccountBalancesByDescription(data.MethodData as AccountBalancesByDescriptionSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (result == null)
                    result = new AccountBalancesByDescriptionSearchResult();
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "ABS");
                parameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters, true);
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex, AppDomain.CurrentDomain.FriendlyName, Severity.Error);
                return result;
            }
            return result;
        }

        /// <summary>
        /// This method is not implemented yet but it is required to implement IPointsBankImpl so is Public.
        /// </summary>
        /// <param name="searchOptions"></param>
        /// <param name="appData"></param>
        /// <param name="iEvent"></param>
        /// <returns></returns>
        public AccountBalancesByDescriptionSearchResult AccountBalancesByDescription(AccountBalancesByDescriptionSearchOptions searchOptions, ApplicationData appData, Obvifen.MMS.Entities.Performance.Interfaces.IEvent iEvent)
        {
            // The result is complete before logging. A logging failure is rethrown to the wrapper,
            // which replaces the result with PROCESS_FAILURE.
            AccountBalancesByDescriptionSearchResult response = null;
            try
            {
                marsEvent = iEvent;
                response = new AccountBalancesByDescriptionSearchResult();
                response.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("AccountBalancesByDescriptionResponse", marsEvent, AppDomain.CurrentDomain.FriendlyName, response, Severity.Trace);
            }
            catch
            {
                throw;
            }

            return response;
        }

        #endregion
    }
}
