/*
 * Connects the platform's points-bank interface to the PriraVik web service for six operations:
 * account info, point balance, demographics, redeem, cancel and return. Each operation has a
 * public wrapper that turns any exception into a PROCESS_FAILURE result. A private overload then
 * stores the caller's event in marsEvent and validates, a Process step interprets the outcome, and
 * an Invoke step chains the HTTP calls through CallPriravik, always getting a fresh token first.
 * CallPriravik opens a child performance event for every call, and the Invoke catch blocks close
 * it as an error when the call fails. The fields marsEvent, providerEvent and uri carry
 * per-request state between these methods, so calls on one instance that overlap in time would
 * overwrite each other's values.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using MarsFramework;
using MarsFramework.API;
using System.Data.Odbc;
using System.Data;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Configuration;
using MarsFramework.Cryptography;
using MarsFramework.Helpers;
using Maritz.MMS.Entities.PointsBank;
using MarsFramework.Interfaces;
using MarsFramework.Entities;
using Maritz.MMS.Entities.Participant;
using System.Linq;
using System.Web.Script.Serialization;



namespace PriraVik
{
    /// <summary>
    /// Implements IPointsBankImpl. Deriving from MarshalByRefObject lets a host in another
    /// AppDomain call an instance through a proxy instead of a copy.
    /// </summary>
    public class PriraVikPointBankService : MarshalByRefObject, IPointsBankImpl
    {
        #region Variables
        /// <summary>
        /// One JavaScriptSerializer reads every reply and error body. Request bodies for PlaceOrder
        /// and UpdateOrder are written with Newtonsoft's JsonConvert instead.
        /// </summary>
        JavaScriptSerializer serializer = new JavaScriptSerializer();
        /// <summary>
        /// The caller's event for the current operation, assigned by each private overload before
        /// validation. It is the parent of every provider event and the target of the validation
        /// and processing log entries.
        /// </summary>
        private Maritz.MMS.Entities.Performance.Interfaces.IEvent marsEvent;
        /// <summary>
        /// The child event for the web call in progress. InitializeProviderEvent replaces it at the
        /// start of each CallPriravik call, so after a failure it describes the call that failed.
        /// </summary>
        private Maritz.MMS.Entities.Performance.Interfaces.IEvent providerEvent;
        /// <summary>
        /// The endpoint of the most recent call. Each Invoke step overwrites it just before passing
        /// it to CallPriravik.
        /// </summary>
        private string uri;
        /// <summary>
        /// Set by Dispose(bool) the first time it runs.
        /// </summary>
        private bool disposed;
        #endregion
        #region Helper Methods

        #region Call Priravik
        /// <summary>
        /// Sends one HTTP request for a named action and returns the whole response body as text.
        /// The action string decides the headers, the body and the log text. CreateToken posts a
        /// form built from configuration. GetProfileByCardNumber and GetPointBalance send only the
        /// authorization and context headers. PlaceOrder and UpdateOrder also write the json
        /// argument as the body. An action name outside these five gets no extra headers and no
        /// body. Web failures are rethrown unchanged, so the Invoke methods can inspect the status
        /// and the error body.
        /// </summary>
        private string CallPriravik(string uri, string action, string method, string token, string json)
        {
            HttpWebRequest request = null;
            string PriravikResponse = string.Empty;
            string postData = string.Empty;
            // The default request timeout is 30000 milliseconds, or 30 seconds, and applies when
            // the TimeOut setting is absent. The setting is read before the try block, so a value
            // that is not a whole number makes Convert.ToInt32 throw straight to the caller.
            int timeout = 30000;

            if (ConfigurationManager.AppSettings["TimeOut"] != null)
                timeout = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["TimeOut"]);
            try
            {
                // The child event is opened before the request exists, so each call gets its own
                // event record under marsEvent. Its start time is reset later, just before the
                // body is sent.
                InitializeProviderEvent(marsEvent, action);
                request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = method;
                request.Timeout = timeout;
                if (action == "CreateToken")
                {
                    // The header name comes from configuration. Its value is stored Base64-encoded
                    // and encrypted, and it is decrypted again on every token call.
                    request.Headers.Add(ConfigurationManager.AppSettings["TokenHeaderName"], AESEncryptionDecryption.DecryptStringFromBytes_Aes(Convert.FromBase64String(ConfigurationManager.AppSettings["TokenHeaderValue"])));
                    // The form body joins four configured values with '&' exactly as stored. Any
                    // field names or URL encoding must therefore already be part of the configured
                    // text. The password part is decrypted in the same way as the header.
                    postData = ConfigurationManager.AppSettings["TokenGrantTypeValue"];
                    postData += "&" + System.Configuration.ConfigurationManager.AppSettings["TokenResponseTypeValue"];
                    postData += "&" + System.Configuration.ConfigurationManager.AppSettings["TokenUsernameValue"];
                    postData += "&" + AESEncryptionDecryption.DecryptStringFromBytes_Aes(Convert.FromBase64String(ConfigurationManager.AppSettings["TokenPasswordValue"]));

                    // The form is encoded as ASCII, so any non-ASCII character in the configured
                    // values is sent as '?'. ContentLength is taken from the byte count and must
                    // be set before the request stream is opened.
                    var bytes = Encoding.ASCII.GetBytes(postData);
                    request.ContentType = ConfigurationManager.AppSettings["TokenMediaType"];
                    request.ContentLength = bytes.Length;
                    using (var writeStream = request.GetRequestStream())
                    {
                        writeStream.Write(bytes, 0, bytes.Length);
                    }
                    // The log entry records only the action and the URI, so the form body holding
                    // the decrypted password is never logged.
                    EventServiceHelper.MakeLogEntry("Sending " + action + " request to PriraVik: ",
                   providerEvent,
                   AppDomain.CurrentDomain.FriendlyName,
                   action + ": " + uri,
                   Maritz.MMS.Entities.Performance.Severity.Low);
                }
                // The read calls carry three configured headers. The authorization header's value
                // is the configured prefix, a space, then the token, followed by a language header
                // and a program header.
                if (action == "GetProfileByCardNumber" || action == "GetPointBalance")
                {
                    request.Headers.Add(ConfigurationManager.AppSettings["MethodsHeaderName"],
                         ConfigurationManager.AppSettings["MethodsHeaderValue"] + " " + token);
                    request.Headers.Add(ConfigurationManager.AppSettings["MethodsLanguageHeaderName"],
                        ConfigurationManager.AppSettings["MethodsLanguageHeaderValue"]);
                    request.Headers.Add(ConfigurationManager.AppSettings["MethodsProgramHeaderName"],
                        ConfigurationManager.AppSettings["MethodsProgramHeaderValue"]);

                    EventServiceHelper.MakeLogEntry("Sending " + action + " request to PriraVik: ",
                                      providerEvent,
                                      AppDomain.CurrentDomain.FriendlyName,
                                      action + ": " + uri,
                                      Maritz.MMS.Entities.Performance.Severity.Low);
                }
                // PlaceOrder sends the same three headers plus its configured content type. Unlike
                // the read calls, its log entry also includes the JSON body being sent.
                if (action == "PlaceOrder")
                {
                    request.ContentType = ConfigurationManager.AppSettings["PlaceOrderMediaType"];
                    request.Headers.Add(ConfigurationManager.AppSettings["MethodsHeaderName"],
                        ConfigurationManager.AppSettings["MethodsHeaderValue"] + " " + token);
                    request.Headers.Add(ConfigurationManager.AppSettings["MethodsLanguageHeaderName"],
                        ConfigurationManager.AppSettings["MethodsLanguageHeaderValue"]);
                    request.Headers.Add(ConfigurationManager.AppSettings["MethodsProgramHeaderName"],
                        ConfigurationManager.AppSettings["MethodsProgramHeaderValue"]);

                    EventServiceHelper.MakeLogEntry("Sending " + action + " Request to PriraVik: ",
                                      providerEvent,
                                      AppDomain.CurrentDomain.FriendlyName,
                                      action + ": " + uri + " | " + json,
                                      Maritz.MMS.Entities.Performance.Severity.Low);
                }
                // UpdateOrder mirrors PlaceOrder but uses its own content-type setting. Its body
                // is written further down, together with the PUT method.
                if (action == "UpdateOrder")
                {
                    request.ContentType = ConfigurationManager.AppSettings["UpdateOrderMediaType"];
                    request.Headers.Add(ConfigurationManager.AppSettings["MethodsHeaderName"],
                        ConfigurationManager.AppSettings["MethodsHeaderValue"] + " " + token);
                    request.Headers.Add(ConfigurationManager.AppSettings["MethodsLanguageHeaderName"],
                        ConfigurationManager.AppSettings["MethodsLanguageHeaderValue"]);
                    request.Headers.Add(ConfigurationManager.AppSettings["MethodsProgramHeaderName"],
                        ConfigurationManager.AppSettings["MethodsProgramHeaderValue"]);

                    EventServiceHelper.MakeLogEntry("Sending " + action + " Request to PriraVik: ",
                                      providerEvent,
                                      AppDomain.CurrentDomain.FriendlyName,
                                      action + ": " + uri + " | " + json,
                                      Maritz.MMS.Entities.Performance.Severity.Low);
                }
                // Overwrites the start time set when the event was opened, so the recorded
                // duration covers sending the body and waiting for the reply.
                providerEvent.StartDateTime = DateTime.Now;

                // Only PlaceOrder and UpdateOrder write a body here. CreateToken has already
                // written its form above, and a GET writes none.
                if (method == "POST" || method == "PUT")
                {
                    if (action == "PlaceOrder" || action == "UpdateOrder")
                    {

                        // The JSON is encoded as UTF-8, so ContentLength is the byte count, not
                        // the character count. For example, the text "é" is one character but two
                        // bytes.
                        var bytes = Encoding.UTF8.GetBytes(json);
                        request.ContentLength = bytes.Length;
                        request.Timeout = timeout;
                        using (var writeStream = request.GetRequestStream())
                        {
                            writeStream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }

                // GetResponse throws WebException for HTTP error statuses and for the request's
                // own timeout. In that case the Complete update below is skipped and the event
                // stays open until an Invoke catch block closes it with Mode.Error.
                using (var response = request.GetResponse() as HttpWebResponse)
                {
                    // The reply is read fully as text, and parsing is left to the caller.
                    var responseReader = new StreamReader(response.GetResponseStream());
                    PriravikResponse = responseReader.ReadToEnd();
                }
                // The child event is marked complete only after a reply has been read without an
                // exception.
                UpdateProviderEvent(Maritz.MMS.Entities.Performance.Mode.Complete);
                // For the token call the log gets a fixed text instead of the reply, so the access
                // token never reaches the log. Every other reply is logged in full at low
                // severity.
                if (action == "CreateToken")
                {
                    EventServiceHelper.MakeLogEntry("Received " + action + " Response from PriraVik",
                        providerEvent,
                        AppDomain.CurrentDomain.FriendlyName,
                        "Token received.",
                        Maritz.MMS.Entities.Performance.Severity.Low);
                }
                else
                {
                    EventServiceHelper.MakeLogEntry("Received " + action + " Response from PriraVik",
                        providerEvent,
                        AppDomain.CurrentDomain.FriendlyName,
                        PriravikResponse,
                        Maritz.MMS.Entities.Performance.Severity.Low);
                }
            }
            catch (WebException wex)
            {
                // Rethrown as is, so the caller can check Status for a timeout and read the
                // partner's error body from Response.
                throw;
            }
            catch (TimeoutException ex)
            {
                // A TimeoutException is logged at high severity and not rethrown. The method then
                // returns whatever PriravikResponse holds, which is empty unless the reply had
                // already been read.
                EventServiceHelper.MakeLogEntry("ProcessingError",
                        providerEvent,
                        AppDomain.CurrentDomain.FriendlyName,
                        "Timeout: || " + ex.Message,
                        Maritz.MMS.Entities.Performance.Severity.High);
            }
            catch (Exception ex)
            {
                // Any other exception is rethrown to the Invoke method, which maps it to a
                // SUBSYTEM_EXCEPTION status.
                PriravikResponse = ex.Message;
                throw;
            }
            finally
            {
                request = null;
            }
            return PriravikResponse;
        }
        #endregion
        #region Get Mars Status From Priravik Response
        /// <summary>
        /// Turns an error body into a failed platform status. When the body parses as a
        /// PriravikErrors object, DisplayMessage becomes "ErrorCode|Message". When it does not parse
        /// (JavaScriptSerializer throws ArgumentException for text that is not JSON), the raw text
        /// is used as DisplayMessage. In both cases the status code and message come from
        /// ErrorFields.FAIL.
        /// </summary>
        private Maritz.MMS.Entities.Core.ServiceStatus GetMarsStatusFromPriravikResponse(string responseErrorMessage)
        {
            Maritz.MMS.Entities.Core.ServiceStatus serviceStatus = new Maritz.MMS.Entities.Core.ServiceStatus();

            try
            {
                // A body that parses gives a display message of code and message joined by '|'.
                // For example, ErrorCode E17 and Message "Card not found" give "E17|Card not
                // found".
                PriravikErrors errors = serializer.Deserialize<PriravikErrors>(responseErrorMessage);

                Maritz.MMS.Entities.Core.ServiceStatus status = PopulateStatus(ErrorFields.FAIL, null, true);

                status.DisplayMessage = errors.ErrorCode + "|" + errors.Message;
                return status;
            }
            catch (ArgumentException a)
            {
                // Reached when the text is not JSON, such as the WebException message that callers
                // pass when the error reply had no body.
                Maritz.MMS.Entities.Core.ServiceStatus status = PopulateStatus(ErrorFields.FAIL, null, true);
                status.DisplayMessage = responseErrorMessage;
                return status;

            }
            catch (Exception ex)
            {

                // Any other failure escapes the calling Invoke method's catch block, past its
                // sibling handlers. It then passes through the Process and overload methods to the
                // public wrapper, which reports PROCESS_FAILURE.
                throw;

            }

        }
        #endregion

        #region UpdateProviderEvent-Static
        private static Maritz.MMS.Entities.Performance.Interfaces.IEvent UpdateProviderEvent(Maritz.MMS.Entities.Performance.Interfaces.IEvent iEvent, Maritz.MMS.Entities.Performance.Mode mode)
        {
            try
            {
                iEvent.EndDateTime = DateTime.Now;
                iEvent.Mode = mode;
                EventServiceHelper.CreateEvent(iEvent as Maritz.MMS.Entities.Performance.MMSEvent);
            }
            catch
            {
                throw;
            }

            return iEvent;
        }

        #endregion

        #region GetStatusCodeFromErrorMessage
        /// <summary>
        /// Reads the whole number before the first '|' of a status string. For example,
        /// "1001|Detail|Text" gives 1001. Text whose first part is not a whole number gives 0, and
        /// so do null, empty and blank input. The Process methods use it to compare the numeric
        /// code of a result with that of ErrorFields.SUCCESS.
        /// </summary>
        private long GetStatusCodeFromErrorMessage(string errorMessage)
        {
            long stsCode = 0;
            try
            {
                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    string[] stscheckArray = errorMessage.Split('|');
                    if (stscheckArray.Length > 0)
                    {
                        long.TryParse(stscheckArray[0], out stsCode);
                    }
                }
            }

            catch
            {
                throw;
            }

            return stsCode;
        }
        #endregion

        #region CardNumberOrProfileId
        /// <summary>
        /// Splits an account identifier of the form card:profile, the same form that the
        /// account-info result writes back. "C100:P200" gives "C100" for the option "CardNumber"
        /// and "P200" for any other option. With more than one colon, as in "a:b:c", the second
        /// part "b" is returned. Without a colon the whole string is returned for either option, so
        /// a bare value serves as both card number and profile id.
        /// </summary>
        private string CardNumberOrProfileId(string strSource, string strOption)
        {
            string strResult;
            if (strSource.Contains(":"))
            {
                var strParts = strSource.Split(':');
                strResult = strOption == "CardNumber" ? strParts[0] : strParts[1];
            }
            else
            {
                strResult = strSource;
            }

            return strResult;
        }
        #endregion

        #endregion

        #region IPointsBankImpl Members

        #region AccountInfo

        /// <summary>
        /// The entry point unpacks the request and delegates to the private overload. If MethodData
        /// is not a ParticipantIdentity, the cast gives null and validation rejects it with the
        /// missing-identifier message.
        /// </summary>
        public AccountInfoSearchResult AccountInfo(ImplementationDataObject data)
        {
            // Initialize the return result object
            Maritz.MMS.Entities.PointsBank.AccountInfoSearchResult response = null;

            try
            {
                // Call the overload with the correct request parameters
                response = AccountInfo(data.MethodData as Maritz.MMS.Entities.PointsBank.ParticipantIdentity, data.appData, data.iEvent);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new Maritz.MMS.Entities.PointsBank.AccountInfoSearchResult();

                // These keys are substituted by PopulateStatus into the detail template of
                // PROCESS_FAILURE. ErrorCode is that status's own numeric code, read from its
                // first pipe part.
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "PriraVik");
                parameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");

                response.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters, true);

                // The exception is logged against marsEvent at high severity. The caller gets a
                // result holding only the failure status.
                EventServiceHelper.MakeLogEntry("ProcessingError",
                    marsEvent,
                    e,
                    AppDomain.CurrentDomain.FriendlyName,
                    Maritz.MMS.Entities.Performance.Severity.High);

                return response;
            }
            return response;
        }

        /// <summary>
        /// Stores iEvent in marsEvent first, because every later log entry and provider event
        /// depends on it. Then it validates, and only a valid request is looked up, using the
        /// card-number part of the identifier.
        /// </summary>
        private Maritz.MMS.Entities.PointsBank.AccountInfoSearchResult AccountInfo(Maritz.MMS.Entities.PointsBank.ParticipantIdentity participantIdentity, ApplicationData appData, Maritz.MMS.Entities.Performance.Interfaces.IEvent iEvent)
        {

            // Initialize the return result object
            Maritz.MMS.Entities.PointsBank.AccountInfoSearchResult response = null;
            try
            {
                bool isValid = true;

                marsEvent = iEvent;

                // Validate input
                response = ValidateAccountInfoRequest(participantIdentity, out isValid);

                // When validation fails, the validator's own result is returned, carrying the
                // "Error" status message and a single detail entry.
                if (isValid)
                {
                    response =
                        ProcessAccountInfoResponse(
                            participantIdentity,
                            appData,
                            CardNumberOrProfileId(participantIdentity.accountIdentifier, "CardNumber")
                            );
                }
                else
                {
                    // Validation failures are logged at low severity with the first detail
                    // message, and no web call is made.
                    EventServiceHelper.MakeLogEntry("Validation Failed",
                        marsEvent,
                        AppDomain.CurrentDomain.FriendlyName,
                        response.status.DetailedMessage[0].ToString(),
                        Maritz.MMS.Entities.Performance.Severity.Low);
                }
            }
            catch
            {
                throw;
            }

            // Return the success status and the result
            return response;
        }

        /// <summary>
        /// Rejects a null request or an empty account identifier. It writes into response.status
        /// without creating it, so the result type's constructor must supply the status object.
        /// </summary>
        private Maritz.MMS.Entities.PointsBank.AccountInfoSearchResult ValidateAccountInfoRequest(Maritz.MMS.Entities.PointsBank.ParticipantIdentity request, out bool isValid)
        {
            isValid = true;
            Maritz.MMS.Entities.PointsBank.AccountInfoSearchResult response = new Maritz.MMS.Entities.PointsBank.AccountInfoSearchResult();
            try
            {

                if (request == null || string.IsNullOrEmpty(request.accountIdentifier))
                {
                    isValid = false;
                    response.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName accountIdentifier is missing");
                    response.status.StatusMessage = "Error";
                }
            }
            catch
            {
                throw;
            }

            // Return the success status
            return response;
        }

        /// <summary>
        /// Runs three calls in order, each needing the reply before it: a token, the profile by
        /// card number, then the balance by that profile's id. The token is used for both later
        /// calls. The balance is merged into the profile object, which is returned. Failures set
        /// the out status: a timeout gives TIMEOUT, another web failure gives a FAIL status built
        /// from the error body, and any other exception gives SUBSYTEM_EXCEPTION. If the balance
        /// step fails, the profile already read is still returned, so callers must check the status
        /// before using it.
        /// </summary>
        private GetProfileByCardNumber InvokePriraVikAccountInfo(Maritz.MMS.Entities.PointsBank.ParticipantIdentity participantIdentity,
            string accountNumber,
            out Maritz.MMS.Entities.Core.ServiceStatus serviceCallStatus)
        {
            CreateTokenResponse tokenResponse = null;
            GetProfileByCardNumber profileResponse = null;
            GetPointBalanceResponse getPointBalance = null;

            serviceCallStatus = new Maritz.MMS.Entities.Core.ServiceStatus();
            string action = string.Empty;
            string priravikResponse = string.Empty;

            try
            {
                //Create Token calls
                action = "CreateToken";
                uri = ConfigurationManager.AppSettings["CreateTokenEndPoint"];
                priravikResponse = CallPriravik(uri, action, "POST", "", "");
                tokenResponse = serializer.Deserialize<CreateTokenResponse>(priravikResponse);

                //Get Profile call
                action = "GetProfileByCardNumber";
                // The card number is appended directly to the configured endpoint, with no
                // encoding, so the setting must end exactly where the number belongs.
                uri = ConfigurationManager.AppSettings["GetProfilebyCardNumberEndPoint"] + accountNumber;
                priravikResponse = CallPriravik(uri, action, "GET", tokenResponse.AccessToken, "");
                profileResponse = serializer.Deserialize<GetProfileByCardNumber>(priravikResponse);

                //Get Points Amount call
                action = "GetPointBalance";
                // The balance endpoint contains a placeholder, named by the
                // GetPointBalanceTextToReplace setting, which is replaced by the profile id from
                // the previous reply. String.Replace changes every occurrence of that text.
                uri = ConfigurationManager.AppSettings["GetPointBalanceEndPoint"].Replace(
                ConfigurationManager.AppSettings["GetPointBalanceTextToReplace"], profileResponse.ProfileId);
                priravikResponse = CallPriravik(uri, action, "GET", tokenResponse.AccessToken, "");
                getPointBalance = serializer.Deserialize<GetPointBalanceResponse>(priravikResponse);

                // Uses the first balance entry whose short description upper-cases to "POINTS", so
                // "Points" and "points" both match. When none matches, PointAmount keeps whatever
                // value the profile reply supplied.
                if (getPointBalance.PointsBalance.Any(p => p.PointTypeShortDescription.ToUpper().Equals("POINTS")))
                {
                    profileResponse.PointAmount = getPointBalance.PointsBalance.FirstOrDefault(p => p.PointTypeShortDescription.ToUpper().Equals("POINTS")).PointAmount;
                }

                // The success status is set only after all three calls and the merge have
                // finished, so any earlier exception leaves a failure status.
                serviceCallStatus = this.PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);
            }
            catch (WebException ex)
            {
                // Closes the child event of the call that failed, which CallPriravik left open,
                // with Mode.Error.
                UpdateProviderEvent(Maritz.MMS.Entities.Performance.Mode.Error);
                // HttpWebRequest reports its own timeout as a WebException with Status Timeout.
                // That case is handled here, not by the TimeoutException handler in CallPriravik.
                if (ex != null && ex.Status == WebExceptionStatus.Timeout)
                {
                    //Service call resulted in timeout
                    serviceCallStatus = this.PopulateStatus(ErrorFields.TIMEOUT, new Dictionary<string, string>(), true);
                    EventServiceHelper.MakeLogEntry("Error message from PriraVik for " + action,
                        this.providerEvent,
                        AppDomain.CurrentDomain.FriendlyName,
                        ex.Message,
                        Maritz.MMS.Entities.Performance.Severity.High);
                }
                else
                {
                    // For HTTP error replies, the error body is read from ex.Response so that the
                    // partner's own error code and message reach the status. A failure with no
                    // reply, such as a refused connection, has no body, and its message is used.
                    if (ex.Response != null)
                    using (WebResponse webresponse = ex.Response)
                    {
                        using (Stream data = webresponse.GetResponseStream())
                        using (var reader = new StreamReader(data))
                        {
                            priravikResponse = reader.ReadToEnd();
                        }
                    }
                    //Error response from service call

                    if (string.IsNullOrEmpty(priravikResponse))
                    {
                        // With no body, the exception message is used. It is not JSON, so the
                        // status carries that text as its display message.
                        serviceCallStatus = GetMarsStatusFromPriravikResponse(ex.Message);
                        EventServiceHelper.MakeLogEntry("Error message from PriraVik for " + action,
                        this.providerEvent,
                        AppDomain.CurrentDomain.FriendlyName,
                        ex.Message,
                        Maritz.MMS.Entities.Performance.Severity.High);
                    }
                    else
                    {
                        // A body that parses as PriravikErrors gives "code|message", and any other
                        // text is used as it stands.
                        serviceCallStatus = GetMarsStatusFromPriravikResponse(priravikResponse);
                        EventServiceHelper.MakeLogEntry("Error message from PriraVik for " + action,
                                this.providerEvent,
                                AppDomain.CurrentDomain.FriendlyName,
                                priravikResponse,
                                Maritz.MMS.Entities.Performance.Severity.High);
                    }
                }

            }
            catch (Exception ex)
            {
                // Reached for failures that are not web errors, such as a reply the serializer
                // cannot turn into the expected type, or a null token or profile reply.
                UpdateProviderEvent(Maritz.MMS.Entities.Performance.Mode.Error);
                //Error occured while processing the request
                serviceCallStatus = this.PopulateStatus(ErrorFields.SUBSYTEM_EXCEPTION, new Dictionary<string, string>(), true);

                EventServiceHelper.MakeLogEntry("ProcessingError",
                    this.providerEvent,
                    ex,
                    AppDomain.CurrentDomain.FriendlyName,
                    Maritz.MMS.Entities.Performance.Severity.High);
            }

            return profileResponse;
        }

        /// <summary>
        /// Maps the call-chain outcome into an AccountInfoSearchResult. A participant is built only
        /// when the status code equals SUCCESS and the profile has an id. A failure status is
        /// passed through unchanged. A success without a profile id returns that success status
        /// with no participant. A null profile object leaves the status as the result's constructor
        /// set it.
        /// </summary>
        private Maritz.MMS.Entities.PointsBank.AccountInfoSearchResult ProcessAccountInfoResponse(Maritz.MMS.Entities.PointsBank.ParticipantIdentity participantIdentity,
            ApplicationData appData,
            string accountNumber)
        {
            Maritz.MMS.Entities.Core.ServiceStatus serviceCallStatus;
            
            GetProfileByCardNumber profileResponse;
            Maritz.MMS.Entities.PointsBank.AccountInfoSearchResult result = new Maritz.MMS.Entities.PointsBank.AccountInfoSearchResult();
            try
            {
                profileResponse = InvokePriraVikAccountInfo(participantIdentity, accountNumber, out serviceCallStatus);

                //Successfully retrieved participant information
                if (serviceCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    //Construct the after image from the response.
                    if (profileResponse != null)
                    {
                        // Without a profile id no participant is built, and the Invoke step's
                        // status is returned as it is.
                        if (profileResponse.ProfileId != null)
                        {
                            // Populate participant information
                            result.participant = new Maritz.MMS.Entities.PointsBank.Participant();
                            result.participant.participantIdentity = new Maritz.MMS.Entities.PointsBank.ParticipantIdentity();
                            result.participant.pointBalance = new Maritz.MMS.Entities.PointsBank.ParticipantPointBalance();
                            result.participant.participantConfigurations = new Maritz.MMS.Entities.PointsBank.ParticipantConfigurations();

                            // Writes the identifier back as card:profile, the form that
                            // CardNumberOrProfileId splits. Later balance, redeem and cancel calls
                            // can then pick the profile part from it.
                            result.participant.participantIdentity.accountIdentifier = profileResponse.CardNumber + ":" + profileResponse.ProfileId;
                            // Drops everything after the decimal point without rounding. For
                            // example, 1234.75 becomes "1234", and a whole value such as 500 stays
                            // "500".
                            result.participant.pointBalance.pointBalance = profileResponse.PointAmount.ToString().Contains('.') ? profileResponse.PointAmount.ToString().Substring(0, profileResponse.PointAmount.ToString().IndexOf('.')) : profileResponse.PointAmount.ToString();

                            result.participant.contactInformation = new IndividualInformation();
                            result.participant.contactInformation.contactInformation = new Maritz.MMS.Entities.Participant.ParticipantDemographics();
                            // Only the first email is copied, and any further emails are ignored.
                            if (profileResponse.Emails != null)
                            {
                                result.participant.contactInformation.contactInformation.emailAddress = profileResponse.Emails[0].EmailAddress;
                            }
                            result.participant.contactInformation.contactInformation.contactName = new ContactName();
                            result.participant.contactInformation.contactInformation.contactName.firstName = profileResponse.FirstName;
                            result.participant.contactInformation.contactInformation.contactName.lastName = profileResponse.LastName;

                            // Only the first address is copied, as a one-entry collection.
                            if (profileResponse.Addresses != null)
                            {
                                result.participant.contactInformation.contactInformation.addresses = new System.Collections.ObjectModel.Collection<Address>();
                                Address address = new Address();
                                address.addressLine1 = profileResponse.Addresses[0].AddressLine1;
                                address.addressLine2 = profileResponse.Addresses[0].AddressLine2;
                                address.city = profileResponse.Addresses[0].City;
                                address.countryCode = profileResponse.Addresses[0].CountryCode;
                                address.postalCode = profileResponse.Addresses[0].PostalCode;
                                address.stateProvince = profileResponse.Addresses[0].StateCode;
                                // The company name goes into addressLine3, cut to its first 40
                                // characters. A 45-character name keeps its first 40, and a null
                                // or empty name leaves the line unset.
                                if (profileResponse.CompanyName != null && !string.IsNullOrEmpty(profileResponse.CompanyName))
                                {
                                    address.addressLine3 = profileResponse.CompanyName.Length > 40 ? profileResponse.CompanyName.Substring(0, 40) : profileResponse.CompanyName;
                                }
                                result.participant.contactInformation.contactInformation.addresses.Add(address);
                            }
                            // Only the first phone number is copied, as a one-entry collection.
                            if (profileResponse.Phones != null)
                            {
                                result.participant.contactInformation.contactInformation.contactNumbers = new System.Collections.ObjectModel.Collection<Maritz.MMS.Entities.Participant.ContactNumber>();
                                Maritz.MMS.Entities.Participant.ContactNumber contactNumber = new Maritz.MMS.Entities.Participant.ContactNumber();
                                contactNumber.phoneNumber = profileResponse.Phones[0].PhoneNumber;
                                
                                result.participant.contactInformation.contactInformation.contactNumbers.Add(contactNumber);
                            }

                            var productSegment = string.Empty;

                            // Without a CATALOG_SEGMENT, the code comes from the tier: PLATINUM,
                            // GOLD or SILVER in any letter case map to PC, GC or SC. Any other
                            // tier leaves the code empty. Each line overwrites the code only on
                            // its own match, so the order of the three lines does not matter.
                            if (string.IsNullOrEmpty(profileResponse.JsonExternalData.CATALOG_SEGMENT))
                            {
                                //PC (Cash GC Platinum)
                                //GC (Cash GC Gold)
                                //SC (Cash GC Silver)
                                productSegment = profileResponse.TierCode.ToUpper() == "PLATINUM" ? "PC" : productSegment;
                                productSegment = profileResponse.TierCode.ToUpper() == "GOLD" ? "GC" : productSegment;
                                productSegment = profileResponse.TierCode.ToUpper() == "SILVER" ? "SC" : productSegment;
                            }
                            else
                            {
                                // The segment is upper-cased before matching, so "a" and "A" both
                                // give PR. A value outside 1 to 6 and A to F leaves the code
                                // empty, and no segment parameters are added.
                                switch (profileResponse.JsonExternalData.CATALOG_SEGMENT.ToUpper())
                                {
                                    //for PointsBank TW: PR (Retail GC Platinum)
                                    //for Consumer: PC (Cash GC Platinum)
                                    case "1":
                                    case "A":
                                        productSegment = "PR";
                                        break;

                                    //for PointsBank TW: PNR (Rail - Platinum non specific)
                                    //for Consumer: PCNV (Cash GC Platinum)
                                    case "2":
                                    case "B":
                                        productSegment = "PNR";
                                        break;

                                    //for PointsBank TW: GR (Retail GC Gold)
                                    //for Consumer:GC (Cash GC Gold)
                                    case "3":
                                    case "C":
                                        productSegment = "GR";
                                        break;

                                    //for PointsBank TW: GNR (Rail - Gold non specific)
                                    //for Consumer: GCNV (Cash GC Gold)
                                    case "4":
                                    case "D":
                                        productSegment = "GNR";
                                        break;

                                    //for PointsBank TW: SR (Retail GC Silver)
                                    //for Consumer: SC (Cash GC Silver)
                                    case "5":
                                    case "E":
                                        productSegment = "SR";
                                        break;

                                    //for PointsBank TW: SNR (Rail - Silver non specific)
                                    //for Consumer: SCNV (Cash GC Silver)
                                    case "6":
                                    case "F":
                                        productSegment = "SNR";
                                        break;
                                }
                            }
                            // The segment parameters are added only when a segment was found;
                            // otherwise the collection starts empty. ProductSubSegment carries
                            // the tier name and ProductSegment carries the derived code. The
                            // PASSTHROUGH parameters below are appended to this same collection.
                            if (!string.IsNullOrEmpty(productSegment))
                            {
                                result.participant.participantIdentity.accountParms = new System.Collections.ObjectModel.Collection<Maritz.MMS.Entities.PointsBank.AccountParm>()
                                {
                                    new AccountParm()
                                    {
                                        parmGroupName = "",
                                        parmName = "ProductSubSegment",
                                        parmValue = profileResponse.TierName
                                    },
                                    new AccountParm()
                                    {
                                        parmGroupName = "",
                                        parmName = "ProductSegment",
                                        parmValue = productSegment
                                    }
                                };
                            }
                            else
                            {
                                result.participant.participantIdentity.accountParms = new System.Collections.ObjectModel.Collection<Maritz.MMS.Entities.PointsBank.AccountParm>();
                            }


                            // Each PASSTHROUGH entry is appended only when its source value is
                            // non-empty. For example, tier code "GOLD" with no catalog segment and
                            // no secondary data ends as ProductSubSegment (the tier name),
                            // ProductSegment "GC", then TIER "GOLD".
                            if (!string.IsNullOrEmpty(profileResponse.JsonExternalData.SECONDARY_EMAIL))
                            {
                                result.participant.participantIdentity.accountParms.Add(new AccountParm()
                                {
                                    parmGroupName = "PASSTHROUGH",
                                    parmName = "SecondaryContactEmail",
                                    parmValue = profileResponse.JsonExternalData.SECONDARY_EMAIL
                                });
                            }
                            if (!string.IsNullOrEmpty(profileResponse.JsonExternalData.SECONDARY_FIRST_NAME))
                            {
                                result.participant.participantIdentity.accountParms.Add(new AccountParm()
                                {
                                    parmGroupName = "PASSTHROUGH",
                                    parmName = "SecondaryContactName",
                                    parmValue = profileResponse.JsonExternalData.SECONDARY_FIRST_NAME
                                });
                            }
                            if (!string.IsNullOrEmpty(profileResponse.TierCode))
                            {
                                result.participant.participantIdentity.accountParms.Add(new AccountParm()
                                {
                                    parmGroupName = "PASSTHROUGH",
                                    parmName = "TIER",
                                    parmValue = profileResponse.TierCode
                                });
                            }
                            // A fresh SUCCESS status replaces the one returned by the call chain.
                            result.status = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);
                        }
                        else
                        {
                            result.status = serviceCallStatus;
                        }
                    }
                }
                else
                {
                    // Failure statuses from the Invoke step, whether TIMEOUT, FAIL or
                    // SUBSYTEM_EXCEPTION, reach the caller unchanged.
                    result.status = serviceCallStatus;
                }

                return result;
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region PointBalance

        /// <summary>
        /// The balance entry point uses the same exception handling as AccountInfo: any exception
        /// becomes a PROCESS_FAILURE status, logged against marsEvent.
        /// </summary>
        public PointBalanceSearchResult PointBalance(ImplementationDataObject data)
        {
            // Initialize the return result object
            Maritz.MMS.Entities.PointsBank.PointBalanceSearchResult response = null;
            try
            {
                // Call the overload with the correct request parameters
                response = PointBalance(data.MethodData as Maritz.MMS.Entities.PointsBank.ParticipantIdentity, data.appData, data.iEvent);
            }
            catch (Exception e)
            {
                response = new Maritz.MMS.Entities.PointsBank.PointBalanceSearchResult();

                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "PriraVik");
                parameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");

                response.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters, true);

                EventServiceHelper.MakeLogEntry("ProcessingError",
                    marsEvent,
                    e,
                    AppDomain.CurrentDomain.FriendlyName,
                    Maritz.MMS.Entities.Performance.Severity.High);

                return response;
            }
            return response;
        }

        /// <summary>
        /// Unlike AccountInfo, this looks up by the profile-id part of the identifier. So
        /// "C100:P200" queries P200, and a bare value is used as the profile id.
        /// </summary>
        private Maritz.MMS.Entities.PointsBank.PointBalanceSearchResult PointBalance(Maritz.MMS.Entities.PointsBank.ParticipantIdentity participantIdentity, ApplicationData appData, Maritz.MMS.Entities.Performance.Interfaces.IEvent iEvent)
        {

            // Initialize the return result object
            Maritz.MMS.Entities.PointsBank.PointBalanceSearchResult response = null;

            try
            {
                bool isValid = true;

                marsEvent = iEvent;

                // Validate input
                response = ValidatePointBalanceRequest(participantIdentity, out isValid);

                if (isValid)
                {
                    response =
                                   ProcessPointBalanceResponse(
                                       participantIdentity,
                                       appData,
                                       CardNumberOrProfileId(participantIdentity.accountIdentifier, "ProfileID"));
                }
                else
                {
                    EventServiceHelper.MakeLogEntry("Validation Failed",
                        marsEvent,
                        AppDomain.CurrentDomain.FriendlyName,
                        response.status.DetailedMessage[0].ToString(),
                        Maritz.MMS.Entities.Performance.Severity.Low);

                }
            }
            catch
            {
                throw;
            }

            // Return the success status and the result
            return response;
        }

        /// <summary>
        /// Follows the same rule as the account-info validator: a null request or an empty
        /// identifier fails, and the result's constructor must supply the status object.
        /// </summary>
        private Maritz.MMS.Entities.PointsBank.PointBalanceSearchResult ValidatePointBalanceRequest(Maritz.MMS.Entities.PointsBank.ParticipantIdentity request, out bool isValid)
        {
            isValid = true;
            Maritz.MMS.Entities.PointsBank.PointBalanceSearchResult response = new Maritz.MMS.Entities.PointsBank.PointBalanceSearchResult();
            try
            {
                if (request == null || string.IsNullOrEmpty(request.accountIdentifier))
                {
                    isValid = false;
                    response.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName accountIdentifier is missing");
                    response.status.StatusMessage = "Error";
                }
            }
            catch
            {
                throw;
            }

            // Return the success status
            return response;
        }


        /// <summary>
        /// Two calls run in order: token, then balance by profile id. Failure handling is the same
        /// as in InvokePriraVikAccountInfo, and the reply is null when either call fails.
        /// </summary>
        private GetPointBalanceResponse InvokePriraVikPointBalance(Maritz.MMS.Entities.PointsBank.ParticipantIdentity participantIdentity,
            string accountNumber,
            out Maritz.MMS.Entities.Core.ServiceStatus serviceCallStatus)
        {

            GetPointBalanceResponse getPointBalance = null;
            CreateTokenResponse tokenResponse = null;

            serviceCallStatus = new Maritz.MMS.Entities.Core.ServiceStatus();
            string action = string.Empty;
            string priravikResponse = string.Empty;
            try
            {
                //Create Token calls
                action = "CreateToken";
                uri = System.Configuration.ConfigurationManager.AppSettings["CreateTokenEndPoint"];
                priravikResponse = CallPriravik(uri, action, "POST", "", "");
                tokenResponse = serializer.Deserialize<CreateTokenResponse>(priravikResponse);

                //Get Points Amount calls
                action = "GetPointBalance";
                // Here the placeholder is replaced by the profile id taken from the caller's
                // identifier, with no profile lookup in between.
                uri = ConfigurationManager.AppSettings["GetPointBalanceEndPoint"].Replace(
                ConfigurationManager.AppSettings["GetPointBalanceTextToReplace"], accountNumber);
                priravikResponse = CallPriravik(uri, action, "GET", tokenResponse.AccessToken, "");
                getPointBalance = serializer.Deserialize<GetPointBalanceResponse>(priravikResponse);

                serviceCallStatus = this.PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);
            }
            catch (WebException ex)
            {
                // Failures map to statuses exactly as in the account-info chain: TIMEOUT, then the
                // error body or the exception message, and SUBSYTEM_EXCEPTION for other
                // exceptions.
                UpdateProviderEvent(Maritz.MMS.Entities.Performance.Mode.Error);
                if (ex != null && ex.Status == WebExceptionStatus.Timeout)
                {
                    //Service call resulted in timeout
                    serviceCallStatus = this.PopulateStatus(ErrorFields.TIMEOUT, new Dictionary<string, string>(), true);
                    EventServiceHelper.MakeLogEntry("Error message from PriraVik for " + action,
                        this.providerEvent,
                        AppDomain.CurrentDomain.FriendlyName,
                        ex.Message,
                        Maritz.MMS.Entities.Performance.Severity.High);
                }
                else
                {
                    if (ex.Response != null)
                    using (WebResponse webresponse = ex.Response)
                    {
                        using (Stream data = webresponse.GetResponseStream())
                        using (var reader = new StreamReader(data))
                        {
                            priravikResponse = reader.ReadToEnd();
                        }
                    }
                    //Error response from service call

                    if (string.IsNullOrEmpty(priravikResponse))
                    {
                        serviceCallStatus = GetMarsStatusFromPriravikResponse(ex.Message);
                        EventServiceHelper.MakeLogEntry("Error message from PriraVik for " + action,
                        this.providerEvent,
                        AppDomain.CurrentDomain.FriendlyName,
                        ex.Message,
                        Maritz.MMS.Entities.Performance.Severity.High);
                    }
                    else
                    {
                        serviceCallStatus = GetMarsStatusFromPriravikResponse(priravikResponse);
                        EventServiceHelper.MakeLogEntry("Error message from PriraVik for " + action,
                                this.providerEvent,
                                AppDomain.CurrentDomain.FriendlyName,
                                priravikResponse,
                                Maritz.MMS.Entities.Performance.Severity.High);
                    }
                }

            }
            catch (Exception ex)
            {
                UpdateProviderEvent(Maritz.MMS.Entities.Performance.Mode.Error);
                //Error occured while processing the request
                serviceCallStatus = this.PopulateStatus(ErrorFields.SUBSYTEM_EXCEPTION, new Dictionary<string, string>(), true);

                EventServiceHelper.MakeLogEntry("ProcessingError",
                    this.providerEvent,
                    ex,
                    AppDomain.CurrentDomain.FriendlyName,
                    Maritz.MMS.Entities.Performance.Severity.High);
            }

            return getPointBalance;
        }

        /// <summary>
        /// Builds a result holding only the point balance. It does so only when the status code
        /// equals SUCCESS and the reply carries a profile id. Otherwise the status handling matches
        /// the account-info Process step.
        /// </summary>
        private Maritz.MMS.Entities.PointsBank.PointBalanceSearchResult ProcessPointBalanceResponse(Maritz.MMS.Entities.PointsBank.ParticipantIdentity participantIdentity,
            ApplicationData appData,
           string accountNumber)
        {
            Maritz.MMS.Entities.Core.ServiceStatus serviceCallStatus;
            
            GetPointBalanceResponse pointResponse;
            Maritz.MMS.Entities.PointsBank.PointBalanceSearchResult result = new Maritz.MMS.Entities.PointsBank.PointBalanceSearchResult();
            try
            {
                pointResponse = InvokePriraVikPointBalance(participantIdentity, accountNumber, out serviceCallStatus);

                //Successfully retrieved participant information
                if (serviceCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    //Construct the after image from the response.
                    if (pointResponse != null)
                    {
                        if (pointResponse.ProfileId != null)
                        {
                            // Populate participant information
                            result.participant = new Maritz.MMS.Entities.PointsBank.Participant();
                            result.participant.participantIdentity = new Maritz.MMS.Entities.PointsBank.ParticipantIdentity();
                            result.participant.pointBalance = new Maritz.MMS.Entities.PointsBank.ParticipantPointBalance();
                            result.participant.participantConfigurations = new Maritz.MMS.Entities.PointsBank.ParticipantConfigurations();

                            // Matching here is exact and case-sensitive: only an entry described
                            // as "Points" counts, while the account-info path accepts any letter
                            // case.
                            if (pointResponse.PointsBalance.Any(cn => cn.PointTypeShortDescription.Equals("Points")))
                            {
                                result.participant.pointBalance.pointBalance = pointResponse.PointsBalance.FirstOrDefault(cn => cn.PointTypeShortDescription.Equals("Points")).PointAmount.ToString();
                            }
                            // Cuts off the fractional part, as account info does, so "250.5"
                            // becomes "250".
                            result.participant.pointBalance.pointBalance = result.participant.pointBalance.pointBalance.Contains('.') ? result.participant.pointBalance.pointBalance.Substring(0, result.participant.pointBalance.pointBalance.IndexOf('.')) : result.participant.pointBalance.pointBalance;
                            result.status = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);
                        }
                        else
                        {
                            result.status = serviceCallStatus;
                        }
                    }
                }
                else
                {
                    result.status = serviceCallStatus;
                }

                return result;
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region Demographics

        /// <summary>
        /// The demographics entry point uses the same exception handling as the other wrappers: any
        /// exception becomes a PROCESS_FAILURE status, logged against marsEvent.
        /// </summary>
        public DemographicsSearchResult Demographics(ImplementationDataObject data)
        {
            // Initialize the return result object
            Maritz.MMS.Entities.PointsBank.DemographicsSearchResult response = null;

            try
            {
                // Call the overload with the correct request parameters
                response = Demographics(data.MethodData as Maritz.MMS.Entities.PointsBank.ParticipantIdentity, data.appData, data.iEvent);
            }
            catch (Exception e)
            {
                response = new Maritz.MMS.Entities.PointsBank.DemographicsSearchResult();

                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "PriraVik");
                parameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");

                response.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters, true);

                EventServiceHelper.MakeLogEntry("ProcessingError",
                    marsEvent,
                    e,
                    AppDomain.CurrentDomain.FriendlyName,
                    Maritz.MMS.Entities.Performance.Severity.High);

                return response;
            }
            return response;
        }

        /// <summary>
        /// Stores the event and validates, then looks up by the card-number part of the identifier,
        /// as AccountInfo does.
        /// </summary>
        private Maritz.MMS.Entities.PointsBank.DemographicsSearchResult Demographics(Maritz.MMS.Entities.PointsBank.ParticipantIdentity participantIdentity, ApplicationData appData, Maritz.MMS.Entities.Performance.Interfaces.IEvent iEvent)
        {

            // Initialize the return result object
            Maritz.MMS.Entities.PointsBank.DemographicsSearchResult response = null;

            try
            {
                bool isValid = true;

                marsEvent = iEvent;

                // Validate input
                response = ValidateDemographicsRequest(participantIdentity, out isValid);

                if (isValid)
                {
                    response =
                        ProcessDemographicsResponse(
                            participantIdentity,
                            appData,
                            CardNumberOrProfileId(participantIdentity.accountIdentifier, "CardNumber")
                            );
                }
                else
                {
                    EventServiceHelper.MakeLogEntry("Validation Failed",
                        marsEvent,
                        AppDomain.CurrentDomain.FriendlyName,
                        response.status.DetailedMessage[0].ToString(),
                        Maritz.MMS.Entities.Performance.Severity.Low);
                }
            }
            catch
            {
                throw;
            }

            // Return the success status and the result
            return response;
        }

        /// <summary>
        /// Follows the same rule as the other identity validators: a null request or an empty
        /// identifier fails, and the constructor must supply the status object.
        /// </summary>
        private Maritz.MMS.Entities.PointsBank.DemographicsSearchResult ValidateDemographicsRequest(Maritz.MMS.Entities.PointsBank.ParticipantIdentity request, out bool isValid)
        {
            isValid = true;
            Maritz.MMS.Entities.PointsBank.DemographicsSearchResult response = new Maritz.MMS.Entities.PointsBank.DemographicsSearchResult();
            try
            {
                if (request == null || string.IsNullOrEmpty(request.accountIdentifier))
                {
                    isValid = false;
                    response.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName accountIdentifier is missing");
                    response.status.StatusMessage = "Error";
                }
            }
            catch
            {
                throw;
            }

            // Return the success status
            return response;
        }

        /// <summary>
        /// Runs two calls in order: a token, then the profile by card number. There is no balance
        /// call, so the profile carries contact data only. Failures map to statuses as in the
        /// account-info chain.
        /// </summary>
        private GetProfileByCardNumber InvokePriraVikDemographics(Maritz.MMS.Entities.PointsBank.ParticipantIdentity participantIdentity,
            string accountNumber,
            out Maritz.MMS.Entities.Core.ServiceStatus serviceCallStatus)
        {

            CreateTokenResponse tokenResponse = null;
            GetProfileByCardNumber profileResponse = null;


            serviceCallStatus = new Maritz.MMS.Entities.Core.ServiceStatus();
            string action = string.Empty;
            string priravikResponse = string.Empty;
            try
            {
                //Create Token calls
                action = "CreateToken";
                uri = System.Configuration.ConfigurationManager.AppSettings["CreateTokenEndPoint"];
                priravikResponse = CallPriravik(uri, action, "POST", "", "");
                tokenResponse = serializer.Deserialize<CreateTokenResponse>(priravikResponse);

                //Get Profile calls
                action = "GetProfileByCardNumber";
                uri = System.Configuration.ConfigurationManager.AppSettings["GetProfilebyCardNumberEndPoint"] + accountNumber;
                priravikResponse = CallPriravik(uri, action, "GET", tokenResponse.AccessToken, "");
                profileResponse = serializer.Deserialize<GetProfileByCardNumber>(priravikResponse);

                serviceCallStatus = this.PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);
            }
            catch (WebException ex)
            {
                UpdateProviderEvent(Maritz.MMS.Entities.Performance.Mode.Error);
                if (ex != null && ex.Status == WebExceptionStatus.Timeout)
                {
                    //Service call resulted in timeout
                    serviceCallStatus = this.PopulateStatus(ErrorFields.TIMEOUT, new Dictionary<string, string>(), true);
                    EventServiceHelper.MakeLogEntry("Error message from PriraVik for " + action,
                        this.providerEvent,
                        AppDomain.CurrentDomain.FriendlyName,
                        ex.Message,
                        Maritz.MMS.Entities.Performance.Severity.High);
                }
                else
                {
                    if (ex.Response != null)
                    using (WebResponse webresponse = ex.Response)
                    {
                        using (Stream data = webresponse.GetResponseStream())
                        using (var reader = new StreamReader(data))
                        {
                            priravikResponse = reader.ReadToEnd();
                        }
                    }
                    //Error response from service call

                    if (string.IsNullOrEmpty(priravikResponse))
                    {
                        serviceCallStatus = GetMarsStatusFromPriravikResponse(ex.Message);
                        EventServiceHelper.MakeLogEntry("Error message from PriraVik for " + action,
                        this.providerEvent,
                        AppDomain.CurrentDomain.FriendlyName,
                        ex.Message,
                        Maritz.MMS.Entities.Performance.Severity.High);
                    }
                    else
                    {
                        serviceCallStatus = GetMarsStatusFromPriravikResponse(priravikResponse);
                        EventServiceHelper.MakeLogEntry("Error message from PriraVik for " + action,
                                this.providerEvent,
                                AppDomain.CurrentDomain.FriendlyName,
                                priravikResponse,
                                Maritz.MMS.Entities.Performance.Severity.High);
                    }
                }

            }
            catch (Exception ex)
            {
                UpdateProviderEvent(Maritz.MMS.Entities.Performance.Mode.Error);
                //Error occured while processing the request
                serviceCallStatus = this.PopulateStatus(ErrorFields.SUBSYTEM_EXCEPTION, new Dictionary<string, string>(), true);

                EventServiceHelper.MakeLogEntry("ProcessingError",
                    this.providerEvent,
                    ex,
                    AppDomain.CurrentDomain.FriendlyName,
                    Maritz.MMS.Entities.Performance.Severity.High);
            }

            return profileResponse;
        }

        /// <summary>
        /// Copies the same contact fields as account info: the first email, the first address with
        /// the company name as a third line of at most 40 characters, and the first phone. It sets
        /// no balance, segment or account parameters, and the participant identity stays empty.
        /// </summary>
        private Maritz.MMS.Entities.PointsBank.DemographicsSearchResult ProcessDemographicsResponse(Maritz.MMS.Entities.PointsBank.ParticipantIdentity participantIdentity,
            ApplicationData appData,
            string accountNumber)
        {
            Maritz.MMS.Entities.Core.ServiceStatus serviceCallStatus;

            GetProfileByCardNumber profileResponse;
            Maritz.MMS.Entities.PointsBank.DemographicsSearchResult result = new Maritz.MMS.Entities.PointsBank.DemographicsSearchResult();
            try
            {
                profileResponse = InvokePriraVikDemographics(participantIdentity, accountNumber, out serviceCallStatus);

                //Successfully retrieved participant information
                if (serviceCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    //Construct the after image from the response.
                    if (profileResponse != null)
                    {
                        if (profileResponse.ProfileId != null)
                        {
                            // Populate participant information
                            result.participant = new Maritz.MMS.Entities.PointsBank.Participant();
                            result.participant.participantIdentity = new Maritz.MMS.Entities.PointsBank.ParticipantIdentity();
                            result.participant.pointBalance = new Maritz.MMS.Entities.PointsBank.ParticipantPointBalance();
                            result.participant.participantConfigurations = new Maritz.MMS.Entities.PointsBank.ParticipantConfigurations();
                            result.participant.contactInformation = new IndividualInformation();
                            result.participant.contactInformation.contactInformation = new Maritz.MMS.Entities.Participant.ParticipantDemographics();
                            if (profileResponse.Emails != null)
                            {
                                result.participant.contactInformation.contactInformation.emailAddress = profileResponse.Emails[0].EmailAddress;
                            }
                            result.participant.contactInformation.contactInformation.contactName = new ContactName();
                            result.participant.contactInformation.contactInformation.contactName.firstName = profileResponse.FirstName;
                            result.participant.contactInformation.contactInformation.contactName.lastName = profileResponse.LastName;

                            if (profileResponse.Addresses != null)
                            {
                                result.participant.contactInformation.contactInformation.addresses = new System.Collections.ObjectModel.Collection<Address>();
                                Address address = new Address();
                                address.addressLine1 = profileResponse.Addresses[0].AddressLine1;
                                address.addressLine2 = profileResponse.Addresses[0].AddressLine2;
                                address.city = profileResponse.Addresses[0].City;
                                address.countryCode = profileResponse.Addresses[0].CountryCode;
                                address.postalCode = profileResponse.Addresses[0].PostalCode;
                                address.stateProvince = profileResponse.Addresses[0].StateCode;
                                if (profileResponse.CompanyName != null && !string.IsNullOrEmpty(profileResponse.CompanyName))
                                {
                                    address.addressLine3 = profileResponse.CompanyName.Length > 40 ? profileResponse.CompanyName.Substring(0, 40) : profileResponse.CompanyName;
                                }
                                result.participant.contactInformation.contactInformation.addresses.Add(address);
                            }
                            if (profileResponse.Phones != null)
                            {
                                result.participant.contactInformation.contactInformation.contactNumbers = new System.Collections.ObjectModel.Collection<Maritz.MMS.Entities.Participant.ContactNumber>();
                                Maritz.MMS.Entities.Participant.ContactNumber contactNumber = new Maritz.MMS.Entities.Participant.ContactNumber();
                                contactNumber.phoneNumber = profileResponse.Phones[0].PhoneNumber;
                                result.participant.contactInformation.contactInformation.contactNumbers.Add(contactNumber);
                            }
                            result.status = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);
                        }
                        else
                        {
                            result.status = serviceCallStatus;
                        }
                    }
                }
                else
                {
                    result.status = serviceCallStatus;
                }

                return result;
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region Redeem Points
        /// <summary>
        /// The redeem entry point turns any exception into a PROCESS_FAILURE status, logged against
        /// marsEvent. A MethodData that is not a RedeemPointsSearchOptions becomes null and fails
        /// the first validation check.
        /// </summary>
        public RedeemPointsSearchResult RedeemPoints(ImplementationDataObject data)
        {
            // Initialize the return result object
            Maritz.MMS.Entities.PointsBank.RedeemPointsSearchResult response = null;
            try
            {
                // Call the overload with the correct request parameters
                response = RedeemPoints(data.MethodData as Maritz.MMS.Entities.PointsBank.RedeemPointsSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception e)
            {
                response = new Maritz.MMS.Entities.PointsBank.RedeemPointsSearchResult();

                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "PriraVik");
                parameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");

                response.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters, true);

                EventServiceHelper.MakeLogEntry("ProcessingError",
                    marsEvent,
                    e,
                    AppDomain.CurrentDomain.FriendlyName,
                    Maritz.MMS.Entities.Performance.Severity.High);

                return response;
            }
            return response;
        }
        /// <summary>
        /// Validates the request, builds the PlaceOrder body, then sends it to the endpoint for the
        /// profile-id part of the identifier.
        /// </summary>
        public Maritz.MMS.Entities.PointsBank.RedeemPointsSearchResult RedeemPoints(Maritz.MMS.Entities.PointsBank.RedeemPointsSearchOptions searchOptions, ApplicationData appData, Maritz.MMS.Entities.Performance.Interfaces.IEvent iEvent)
        {

            // Initialize the return result object
            Maritz.MMS.Entities.PointsBank.RedeemPointsSearchResult response = null;
            try
            {
                bool isValid = true;

                marsEvent = iEvent;

                // Validate input
                response = ValidateRedeemPointsRequest(searchOptions, out isValid);

                if (isValid)
                {
                    //Build redeem request from MARS request
                    PlaceOrderRequest redeemRequest =
                        BuildRedeemRequest(
                            searchOptions
                            );

                    response =
                        ProcessRedeemPointsResponse(
                        redeemRequest,
                        CardNumberOrProfileId(searchOptions.participantIdentity.accountIdentifier, "ProfileID")
                        );
                }
                else
                {
                    EventServiceHelper.MakeLogEntry("Validation Failed",
                        marsEvent,
                        AppDomain.CurrentDomain.FriendlyName,
                        response.status.DetailedMessage[0].ToString(),
                        Maritz.MMS.Entities.Performance.Severity.Low);
                }
            }
            catch
            {
                throw;
            }

            // Return the success status and the result
            return response;
        }

        private Maritz.MMS.Entities.PointsBank.RedeemPointsSearchResult ValidateRedeemPointsRequest(Maritz.MMS.Entities.PointsBank.RedeemPointsSearchOptions searchOptions, out bool isValid)
        {
            isValid = true;
            int qty;
            Maritz.MMS.Entities.PointsBank.RedeemPointsSearchResult response = new Maritz.MMS.Entities.PointsBank.RedeemPointsSearchResult();
            try
            {
                //Need this or runtime error will terminated the thread and no proper response will be captured.
                response.status = new Maritz.MMS.Entities.Core.ServiceStatus();
                // The header checks return as soon as one fails, and the item loop breaks at its
                // first bad field. Either way, DetailedMessage ends with exactly one entry.
                if (searchOptions == null || string.IsNullOrEmpty(searchOptions.participantIdentity.accountIdentifier))
                {
                    isValid = false;
                    response.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName accountIdentifier is missing");
                    response.status.StatusMessage = "Error";
                    return response;

                }
                // The current order id checked here is sent to the partner as VendorOrderId.
                if (searchOptions == null || string.IsNullOrEmpty(searchOptions.redemptionDetails.orderInformation.currentOrderId))
                {
                    isValid = false;
                    response.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName currentOrderId is missing");
                    response.status.StatusMessage = "Error";
                    return response;
                }

                if (searchOptions == null || !searchOptions.redemptionDetails.redemptionInformation.pointAmount.HasValue)
                {
                    isValid = false;
                    response.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName pointAmount is 0");
                    response.status.StatusMessage = "Error";
                    return response;
                }
                if (searchOptions.redemptionDetails.items.Count > 0)
                {
                    foreach (Item redeemItem in searchOptions.redemptionDetails.items)
                    {
                        if (string.IsNullOrEmpty(redeemItem.catalogInformation.catalogItemDescription))
                        {
                            isValid = false;
                            response.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                            response.status.DetailedMessage.Add("At least one item does not have catalogItemDescription");
                            response.status.StatusMessage = "Error";
                            break;
                        }
                        if (string.IsNullOrEmpty(redeemItem.catalogInformation.catalogItemNumber))
                        {
                            isValid = false;
                            response.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                            response.status.DetailedMessage.Add("At least one item does not have catalogItemNumber");
                            response.status.StatusMessage = "Error";
                            break;
                        }
                        // The quantity must parse as an int: "3" passes, while "3.0" and "" fail.
                        // ItemsCollapsed and BuildRedeemRequest parse it again later and rely on
                        // this check.
                        if (!int.TryParse(redeemItem.itemInformation.quantity, out qty))
                        {
                            isValid = false;
                            response.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                            response.status.DetailedMessage.Add("Item " + redeemItem.catalogInformation.catalogItemDescription + " has invalid int value for quantity.");
                            response.status.StatusMessage = "Error";
                            break;
                        }
                        if (string.IsNullOrEmpty(redeemItem.shipToInformation.emailAddress))
                        {
                            isValid = false;
                            response.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                            response.status.DetailedMessage.Add("Item " + redeemItem.catalogInformation.catalogItemDescription + " does not have an email address.");
                            response.status.StatusMessage = "Error";
                            break;
                        }
                        if (string.IsNullOrEmpty(redeemItem.shipToInformation.contactName.firstName) || string.IsNullOrEmpty(redeemItem.shipToInformation.contactName.lastName))
                        {
                            isValid = false;
                            response.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                            response.status.DetailedMessage.Add("Item " + redeemItem.catalogInformation.catalogItemDescription + " has empty first name or last name.");
                            response.status.StatusMessage = "Error";
                            break;
                        }
                        // Only each item's first address and first phone are checked.
                        // BuildRedeemRequest sends those same fields, but only from the first
                        // item.
                        if (string.IsNullOrEmpty(redeemItem.shipToInformation.addresses[0].addressLine1))
                        {
                            isValid = false;
                            response.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                            response.status.DetailedMessage.Add("Item " + redeemItem.catalogInformation.catalogItemDescription + "does not have addressLine1.");
                            response.status.StatusMessage = "Error";
                            break;
                        }
                        if (string.IsNullOrEmpty(redeemItem.shipToInformation.addresses[0].city))
                        {
                            isValid = false;
                            response.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                            response.status.DetailedMessage.Add("Item " + redeemItem.catalogInformation.catalogItemDescription + "does not have city.");
                            response.status.StatusMessage = "Error";
                            break;
                        }
                        if (string.IsNullOrEmpty(redeemItem.shipToInformation.addresses[0].countryCode))
                        {
                            isValid = false;
                            response.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                            response.status.DetailedMessage.Add("Item " + redeemItem.catalogInformation.catalogItemDescription + "does not have countryCode.");
                            response.status.StatusMessage = "Error";
                            break;
                        }
                        if (string.IsNullOrEmpty(redeemItem.shipToInformation.addresses[0].postalCode))
                        {
                            isValid = false;
                            response.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                            response.status.DetailedMessage.Add("Item " + redeemItem.catalogInformation.catalogItemDescription + "does not have postalCode.");
                            response.status.StatusMessage = "Error";
                            break;
                        }
                        if (string.IsNullOrEmpty(redeemItem.shipToInformation.addresses[0].stateProvince))
                        {
                            isValid = false;
                            response.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                            response.status.DetailedMessage.Add("Item " + redeemItem.catalogInformation.catalogItemDescription + "does not have stateProvince.");
                            response.status.StatusMessage = "Error";
                            break;
                        }
                        if (string.IsNullOrEmpty(redeemItem.shipToInformation.contactNumbers[0].phoneNumber))
                        {
                            isValid = false;
                            response.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                            response.status.DetailedMessage.Add("Item " + redeemItem.catalogInformation.catalogItemDescription + "does not have phoneNumber.");
                            response.status.StatusMessage = "Error";
                            break;
                        }
                    }

                }
                else
                {
                    isValid = false;
                    response.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                    response.status.DetailedMessage.Add("There are no items in redemptionDetails");
                    response.status.StatusMessage = "Error";

                }
            }
            catch
            {
                throw;
            }

            // Return the success status
            return response;
        }
        /// <summary>
        /// Merges items that share a catalog item number into one item per number, in order of
        /// first appearance. The quantity is the sum over all items with that number. The point
        /// value is the sum of the first such item's billable components whose names contain "P_",
        /// stored as one "P_ALL" component. For example, A(qty 2; P_BASE 10, P_FEE 5), B(qty 1;
        /// P_BASE 20), A(qty 3; P_BASE 10) gives A with qty 5 and P_ALL 15, then B with qty 1 and
        /// P_ALL 20.
        /// </summary>
        private System.Collections.ObjectModel.Collection<Item> ItemsCollapsed(System.Collections.ObjectModel.Collection<Item> items)
        {
            //put all skus detected in the collection to known what skus were already processed
            List<string> skuList = new List<string>();
            string sku, description;
            float totalPts = 0;
            //collection of items with accumulated quantity and total points spent
            Item item;
            System.Collections.ObjectModel.Collection<Item> PlaceOrderItems = new System.Collections.ObjectModel.Collection<Item>();

            foreach (Item objItem in items)
            {
                sku = objItem.catalogInformation.catalogItemNumber;
                description = objItem.catalogInformation.catalogItemDescription;
                item = new Item();
                float totalqty = 0;
                foreach (Item objItem1 in items)
                {
                    // Sums the quantities of every item with this number, but only while the
                    // number has not yet been emitted. For a repeat the total stays 0, and the
                    // item is skipped further down.
                    if (objItem1.catalogInformation.catalogItemNumber == sku && !skuList.Contains(objItem1.catalogInformation.catalogItemNumber))
                    {
                        totalqty = totalqty + float.Parse(objItem1.itemInformation.quantity);
                    }
                }
                totalPts = 0;
                //detect new sku only then proceed to calculate total points spent
                if (!skuList.Contains(objItem.catalogInformation.catalogItemNumber))
                {
                    foreach (Maritz.MMS.Entities.Billing.BillableComponent component in objItem.pricingInformation.billableComponents)
                    {
                        // The test is a substring match, not a prefix match, so any component name
                        // with "P_" anywhere in it is counted.
                        if (component.componentName.Contains("P_"))
                        {
                            float pts;
                            // A value that does not parse as a float is skipped instead of failing
                            // the order.
                            if (float.TryParse(component.componentValue, out pts))
                            {
                                totalPts = totalPts + pts;
                            }
                        }
                    }
                }
                if (!skuList.Contains(sku))
                {
                    item.catalogInformation = new Maritz.MMS.Entities.PointsBank.CatalogInformation();
                    item.catalogInformation.catalogItemNumber = sku;
                    item.catalogInformation.catalogItemDescription = description;
                    item.itemInformation = new Maritz.MMS.Entities.PointsBank.ItemInformation();
                    // float.ToString gives "5" for a whole total, which int.Parse in
                    // BuildRedeemRequest accepts.
                    item.itemInformation.quantity = totalqty.ToString();
                    item.pricingInformation = new Maritz.MMS.Entities.PointsBank.PricingInformation();
                    item.pricingInformation.billableComponents = new System.Collections.ObjectModel.Collection<Maritz.MMS.Entities.Billing.BillableComponent>();
                    item.pricingInformation.billableComponents.Add(
                        new Maritz.MMS.Entities.Billing.BillableComponent()
                        {
                            componentName = "P_ALL",
                            componentType = "",
                            componentValue = totalPts.ToString(),
                            componentValueType = "POINTS"
                        }
                        );

                    PlaceOrderItems.Add(item);
                    skuList.Add(sku);
                }
            }
            return PlaceOrderItems;
        }

        /// <summary>
        /// Builds the PlaceOrder body. It holds the profile id and the configured order status, the
        /// caller's current order id as VendorOrderId, and one order line per collapsed item.
        /// Shipping and contact data come from the first item only.
        /// </summary>
        private PlaceOrderRequest BuildRedeemRequest(Maritz.MMS.Entities.PointsBank.RedeemPointsSearchOptions searchOptions)
        {
            PlaceOrderRequest redeemRequest = new PlaceOrderRequest();
            try
            {
                redeemRequest.ProfileId = CardNumberOrProfileId(searchOptions.participantIdentity.accountIdentifier, "ProfileID");
                redeemRequest.OrderStatus = ConfigurationManager.AppSettings["PlaceOrderStatus"];
                redeemRequest.JsonExternalData = new jsonExternalDataPO();
                redeemRequest.JsonExternalData.VendorOrderId = searchOptions.redemptionDetails.orderInformation.currentOrderId;

                redeemRequest.OrderDetails = new List<requestOrderDetails>();
                // Lines are built from the collapsed items, so repeated catalog numbers become a
                // single line with the summed quantity.
                foreach (Item redeemedItem in ItemsCollapsed(searchOptions.redemptionDetails.items))
                {
                    requestOrderDetails item = new requestOrderDetails();
                    // PriceInPoints is the collapsed P_ALL value, and TotalPointsPaid is quantity
                    // times that price. With the example in ItemsCollapsed, item A gives 5 × 15 =
                    // 75 points.
                    item.Quantity = int.Parse(redeemedItem.itemInformation.quantity);
                    item.PriceInPoints = float.Parse(redeemedItem.pricingInformation.billableComponents[0].componentValue);
                    item.TotalPointsPaid = item.Quantity * item.PriceInPoints;
                    item.RewardTitle = redeemedItem.catalogInformation.catalogItemDescription;
                    item.RewardCode = redeemedItem.catalogInformation.catalogItemNumber;
                    item.OrderDetailStatus = ConfigurationManager.AppSettings["PlaceOrderDetailStatus"];

                    redeemRequest.OrderDetails.Add(item);
                }
                // Every shipping and contact field comes from the first item. Validation checked
                // these fields on all items, but only the first item's values are sent.
                redeemRequest.EmailAddress = searchOptions.redemptionDetails.items[0].shipToInformation.emailAddress;
                // The ship-to name is the first name, a space, then the last name.
                redeemRequest.ShipToName = searchOptions.redemptionDetails.items[0].shipToInformation.contactName.firstName + ' ' + searchOptions.redemptionDetails.items[0].shipToInformation.contactName.lastName;
                redeemRequest.AddressLine1 = searchOptions.redemptionDetails.items[0].shipToInformation.addresses[0].addressLine1;
                redeemRequest.AddressLine2 = searchOptions.redemptionDetails.items[0].shipToInformation.addresses[0].addressLine2;
                redeemRequest.AddressLine3 = searchOptions.redemptionDetails.items[0].shipToInformation.addresses[0].addressLine3;
                redeemRequest.City = searchOptions.redemptionDetails.items[0].shipToInformation.addresses[0].city;
                // A country code of "USA" in any letter case is sent as "US", and every other code
                // passes through unchanged.
                redeemRequest.CountryCode = searchOptions.redemptionDetails.items[0].shipToInformation.addresses[0].countryCode.ToUpper() == "USA" ? "US" : searchOptions.redemptionDetails.items[0].shipToInformation.addresses[0].countryCode;
                redeemRequest.PostalCode = searchOptions.redemptionDetails.items[0].shipToInformation.addresses[0].postalCode;
                redeemRequest.StateCode = searchOptions.redemptionDetails.items[0].shipToInformation.addresses[0].stateProvince;
                redeemRequest.PhoneNumber = searchOptions.redemptionDetails.items[0].shipToInformation.contactNumbers[0].phoneNumber;
            }
            catch
            {
                throw;
            }

            return redeemRequest;
        }

        /// <summary>
        /// Gets a token, then POSTs the serialized order to the PlaceOrder endpoint, whose
        /// configured placeholder is replaced by the profile id. Failures map as in the other
        /// chains, except that an empty error body is first replaced by the exception message,
        /// leaving one shared mapping and log entry.
        /// </summary>
        private PlaceOrderResponse InvokePriravikRedeem(PlaceOrderRequest redeemRequest, string accountNumber,
            out Maritz.MMS.Entities.Core.ServiceStatus serviceCallStatus)
        {
            CreateTokenResponse tokenResponse = null;
            PlaceOrderResponse placeOrderResponse = null;

            serviceCallStatus = new Maritz.MMS.Entities.Core.ServiceStatus();
            string action = string.Empty;
            string priravikResponse = string.Empty;
            try
            {
                //Create Token call
                action = "CreateToken";
                uri = ConfigurationManager.AppSettings["CreateTokenEndPoint"];
                priravikResponse = CallPriravik(uri, action, "POST", "", "");
                tokenResponse = serializer.Deserialize<CreateTokenResponse>(priravikResponse);

                //Place order (Redeem)
                action = "PlaceOrder";
                uri = System.Configuration.ConfigurationManager.AppSettings["PlaceOrderEndPoint"].Replace(
                ConfigurationManager.AppSettings["PlaceOrderTextToReplace"], accountNumber);
                // CallPriravik writes this JSON as the body and also includes it in the PlaceOrder
                // log entry.
                priravikResponse = CallPriravik(uri, action, "POST", tokenResponse.AccessToken, Newtonsoft.Json.JsonConvert.SerializeObject(redeemRequest));
                placeOrderResponse = serializer.Deserialize<PlaceOrderResponse>(priravikResponse);
                serviceCallStatus = this.PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);
            }
            catch (WebException ex)
            {
                UpdateProviderEvent(Maritz.MMS.Entities.Performance.Mode.Error);
                if (ex != null && ex.Status == WebExceptionStatus.Timeout)
                {
                    //Service call resulted in timeout
                    serviceCallStatus = this.PopulateStatus(ErrorFields.TIMEOUT, new Dictionary<string, string>(), true);
                    EventServiceHelper.MakeLogEntry("Error message from PriraVik for " + action,
                        this.providerEvent,
                        AppDomain.CurrentDomain.FriendlyName,
                        ex.Message,
                        Maritz.MMS.Entities.Performance.Severity.High);
                }
                else
                {
                    if (ex.Response != null)
                    using (WebResponse webresponse = ex.Response)
                    {
                        using (Stream data = webresponse.GetResponseStream())
                        using (var reader = new StreamReader(data))
                        {
                            priravikResponse = reader.ReadToEnd();
                        }
                    }
                    // Substituting the message means the status and the log entry below always get
                    // non-empty text.
                    if (string.IsNullOrEmpty(priravikResponse))
                    {
                        priravikResponse = ex.Message;
                    }
                    //Error response from service call
                    serviceCallStatus = GetMarsStatusFromPriravikResponse(priravikResponse);
                    EventServiceHelper.MakeLogEntry("Error message from PriraVik for " + action,
                            this.providerEvent,
                            AppDomain.CurrentDomain.FriendlyName,
                            priravikResponse,
                            Maritz.MMS.Entities.Performance.Severity.High);
                }

            }
            catch (Exception ex)
            {
                UpdateProviderEvent(Maritz.MMS.Entities.Performance.Mode.Error);
                //Error occured while processing the request
                serviceCallStatus = this.PopulateStatus(ErrorFields.SUBSYTEM_EXCEPTION, new Dictionary<string, string>(), true);

                EventServiceHelper.MakeLogEntry("ProcessingError",
                    this.providerEvent,
                    ex,
                    AppDomain.CurrentDomain.FriendlyName,
                    Maritz.MMS.Entities.Performance.Severity.High);
            }

            return placeOrderResponse;
        }

        /// <summary>
        /// On SUCCESS with a reply, the partner's OrderId becomes the transaction reference code.
        /// CancelPoints later sends that code back as the OrderId to cancel. Any other status is
        /// passed through unchanged. A success with a null reply leaves the status as the result's
        /// constructor set it.
        /// </summary>
        private Maritz.MMS.Entities.PointsBank.RedeemPointsSearchResult ProcessRedeemPointsResponse(PlaceOrderRequest redeemRequest, string accountIdentifier)
        {
            Maritz.MMS.Entities.Core.ServiceStatus serviceCallStatus;

            PlaceOrderResponse placeOrderResponse;
            Maritz.MMS.Entities.PointsBank.RedeemPointsSearchResult result = new Maritz.MMS.Entities.PointsBank.RedeemPointsSearchResult();
            try
            {
                placeOrderResponse = InvokePriravikRedeem(redeemRequest, accountIdentifier, out serviceCallStatus);

                //Successfully retrieved participant information
                if (serviceCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    //Construct the after image from the response.
                    if (placeOrderResponse != null)
                    {
                        // Populate transaction information
                        result.transactionInformation = new Maritz.MMS.Entities.PointsBank.TransactionInformation();
                        result.transactionInformation.transactionReferenceCode = placeOrderResponse.OrderId;

                        result.status = serviceCallStatus;
                    }
                }
                else
                {
                    result.status = serviceCallStatus;
                }

                return result;
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region Cancel Points

        /// <summary>
        /// The cancel entry point turns any exception into a PROCESS_FAILURE status, logged against
        /// marsEvent, as the other wrappers do.
        /// </summary>
        public CancelPointsSearchResult CancelPoints(ImplementationDataObject data)
        {
            // Initialize the return result object
            Maritz.MMS.Entities.PointsBank.CancelPointsSearchResult response = null;
            try
            {
                // Call the overload with the correct request parameters
                response = CancelPoints(data.MethodData as Maritz.MMS.Entities.PointsBank.CancelPointsSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception e)
            {
                response = new Maritz.MMS.Entities.PointsBank.CancelPointsSearchResult();

                Dictionary<string, string> pointsParameters = new Dictionary<string, string>();
                pointsParameters.Add("ExternalServiceCallName", "PriraVik");
                pointsParameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                pointsParameters.Add("ErrorDescription", "ProcessingError");

                response.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, pointsParameters, true);

                EventServiceHelper.MakeLogEntry("ProcessingError",
                    marsEvent,
                    e,
                    AppDomain.CurrentDomain.FriendlyName,
                    Maritz.MMS.Entities.Performance.Severity.High);

                return response;
            }
            return response;
        }
        /// <summary>
        /// Validates the request, builds an UpdateOrder body for the original transaction, then
        /// sends it. The full identifier is passed on and split into its profile-id part only when
        /// the endpoint is built.
        /// </summary>
        public Maritz.MMS.Entities.PointsBank.CancelPointsSearchResult CancelPoints(Maritz.MMS.Entities.PointsBank.CancelPointsSearchOptions searchOptions, ApplicationData appData, Maritz.MMS.Entities.Performance.Interfaces.IEvent iEvent)
        {

            // Initialize the return result object
            Maritz.MMS.Entities.PointsBank.CancelPointsSearchResult response = null;
            try
            {
                marsEvent = iEvent;
                bool isValid = true;

                // Validate input
                response = ValidateCancelPointsRequest(searchOptions, out isValid);

                if (isValid)
                {
                    //Build cancel request from MARS Request
                    UpdateOrderRequest updateOrderRequest = BuildCancelRequest(
                        searchOptions);

                    //Call service operation to cancel the specified order

                    response = ProcessCancelPointsResponse(searchOptions.participantIdentity.accountIdentifier,
                        updateOrderRequest
                        );
                }
                else
                {
                    EventServiceHelper.MakeLogEntry("Validation Failed",
                        marsEvent,
                        AppDomain.CurrentDomain.FriendlyName,
                        response.status.DetailedMessage[0].ToString(),
                        Maritz.MMS.Entities.Performance.Severity.Low);
                }
            }
            catch
            {
                throw;
            }

            // Return the success status and the result
            return response;
        }

        /// <summary>
        /// Both checks always run. When both fail, the second check replaces DetailedMessage, so
        /// only the missing-reference message remains.
        /// </summary>
        private Maritz.MMS.Entities.PointsBank.CancelPointsSearchResult ValidateCancelPointsRequest(Maritz.MMS.Entities.PointsBank.CancelPointsSearchOptions searchOptions, out bool isValid)
        {
            Maritz.MMS.Entities.PointsBank.CancelPointsSearchResult response = new Maritz.MMS.Entities.PointsBank.CancelPointsSearchResult();

            isValid = true;
            try
            {
                //Need this or runtime error will terminated the thread and no proper response will be captured.
                response.status = new Maritz.MMS.Entities.Core.ServiceStatus();
                if (searchOptions == null || string.IsNullOrEmpty(searchOptions.participantIdentity.accountIdentifier))
                {
                    isValid = false;
                    response.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName accountIdentifier is missing");
                    response.status.StatusMessage = "Error";
                }

                if (string.IsNullOrEmpty(searchOptions.cancelDetails.cancelInformation.originalTransactionReferenceCode))
                {
                    isValid = false;
                    response.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName originalTransactionReferenceCode is missing");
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
        /// The order id sent is the reference code that a previous redeem returned as its
        /// transaction reference.
        /// </summary>
        private UpdateOrderRequest BuildCancelRequest(Maritz.MMS.Entities.PointsBank.CancelPointsSearchOptions searchOptions)
        {

            UpdateOrderRequest PriraVikUpdateOrderRequest = new UpdateOrderRequest();
            try
            {

                PriraVikUpdateOrderRequest.OrderId = searchOptions.cancelDetails.cancelInformation.originalTransactionReferenceCode;
                // Local time in the sortable "s" pattern, yyyy-MM-ddTHH:mm:ss, with no offset.
                PriraVikUpdateOrderRequest.OrderStatusDate = DateTime.Now.ToString("s");
                // Falls back to "C" only when the setting is absent. A setting that is present but
                // empty is sent as empty.
                PriraVikUpdateOrderRequest.OrderStatus = ConfigurationManager.AppSettings["UpdateOrderStatus"] ?? "C";
            }
            catch
            {

                throw;
            }

            return PriraVikUpdateOrderRequest;
        }

        /// <summary>
        /// Gets a token, then PUTs the serialized cancel body to the UpdateOrder endpoint, with the
        /// profile id replacing its placeholder. Failure mapping matches the redeem chain,
        /// including the substitution of the exception message for an empty body.
        /// </summary>
        private UpdateOrderResponse InvokePriravikCancel(string accountNumber, UpdateOrderRequest cancelRequest,
            out Maritz.MMS.Entities.Core.ServiceStatus serviceCallStatus)
        {
            CreateTokenResponse tokenResponse = null;
            UpdateOrderResponse updateOrderResponse = null;

            serviceCallStatus = new Maritz.MMS.Entities.Core.ServiceStatus();
            string action = string.Empty;
            string priravikResponse = string.Empty;
            try
            {
                //Create Token call
                action = "CreateToken";
                uri = ConfigurationManager.AppSettings["CreateTokenEndPoint"];
                priravikResponse = CallPriravik(uri, action, "POST", "", "");
                tokenResponse = serializer.Deserialize<CreateTokenResponse>(priravikResponse);

                action = "UpdateOrder";
                uri = ConfigurationManager.AppSettings["UpdateOrderEndPoint"].Replace(
                ConfigurationManager.AppSettings["UpdateOrderTextToReplace"], CardNumberOrProfileId(accountNumber, "ProfileID"));
                // CallPriravik writes a body for PUT only when the action is UpdateOrder, which is
                // the action set here.
                priravikResponse = CallPriravik(uri, action, "PUT", tokenResponse.AccessToken, Newtonsoft.Json.JsonConvert.SerializeObject(cancelRequest));
                updateOrderResponse = serializer.Deserialize<UpdateOrderResponse>(priravikResponse);
                serviceCallStatus = this.PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);
            }
            catch (WebException ex)
            {
                UpdateProviderEvent(Maritz.MMS.Entities.Performance.Mode.Error);
                if (ex != null && ex.Status == WebExceptionStatus.Timeout)
                {
                    //Service call resulted in timeout
                    serviceCallStatus = this.PopulateStatus(ErrorFields.TIMEOUT, new Dictionary<string, string>(), true);
                    EventServiceHelper.MakeLogEntry("Error message from PriraVik for " + action,
                        this.providerEvent,
                        AppDomain.CurrentDomain.FriendlyName,
                        ex.Message,
                        Maritz.MMS.Entities.Performance.Severity.High);
                }
                else
                {
                    if (ex.Response != null)
                    using (WebResponse webresponse = ex.Response)
                    {
                        using (Stream data = webresponse.GetResponseStream())
                        using (var reader = new StreamReader(data))
                        {
                            priravikResponse = reader.ReadToEnd();
                        }
                    }
                    if (string.IsNullOrEmpty(priravikResponse))
                    {
                        priravikResponse = ex.Message;
                    }
                    //Error response from service call
                    serviceCallStatus = GetMarsStatusFromPriravikResponse(priravikResponse);
                    EventServiceHelper.MakeLogEntry("Error message from PriraVik for " + action,
                            this.providerEvent,
                            AppDomain.CurrentDomain.FriendlyName,
                            priravikResponse,
                            Maritz.MMS.Entities.Performance.Severity.High);
                }



            }
            catch (Exception ex)
            {
                UpdateProviderEvent(Maritz.MMS.Entities.Performance.Mode.Error);
                //Error occured while processing the request
                serviceCallStatus = this.PopulateStatus(ErrorFields.SUBSYTEM_EXCEPTION, new Dictionary<string, string>(), true);

                EventServiceHelper.MakeLogEntry("ProcessingError",
                    this.providerEvent,
                    ex,
                    AppDomain.CurrentDomain.FriendlyName,
                    Maritz.MMS.Entities.Performance.Severity.High);
            }

            return updateOrderResponse;
        }

        /// <summary>
        /// On SUCCESS with a reply, the returned OrderId is echoed as the transaction reference
        /// code, and the call-chain status is kept. Other statuses are passed through unchanged.
        /// </summary>
        private Maritz.MMS.Entities.PointsBank.CancelPointsSearchResult ProcessCancelPointsResponse(string accountIdentifier, UpdateOrderRequest cancelRequest)
        {
            Maritz.MMS.Entities.Core.ServiceStatus serviceCallStatus;

            Maritz.MMS.Entities.PointsBank.CancelPointsSearchResult result = new Maritz.MMS.Entities.PointsBank.CancelPointsSearchResult();
            try
            {
                //Service operation to cancel order on PriraVik is CardNumber end point but cancel needs profileId
                UpdateOrderResponse updateOrderResponse = InvokePriravikCancel(accountIdentifier, cancelRequest, out serviceCallStatus);

                //Successfully retrieved participant information
                if (serviceCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    //Construct the after image from the response.
                    if (updateOrderResponse != null)
                    {
                        result.transactionInformation = new Maritz.MMS.Entities.PointsBank.TransactionInformation();
                        result.transactionInformation.transactionReferenceCode = updateOrderResponse.OrderId;
                        result.status = serviceCallStatus;
                    }
                }
                else
                {
                    result.status = serviceCallStatus;
                }

                return result;
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region Return Points
        /// <summary>
        /// The return entry point turns any exception, including one raised inside the cancel path
        /// it uses, into a PROCESS_FAILURE status.
        /// </summary>
        public ReturnPointsSearchResult ReturnPoints(ImplementationDataObject data)
        {
            // Initialize the return result object
            Maritz.MMS.Entities.PointsBank.ReturnPointsSearchResult response = null;

            try
            {
                // Call the overload with the correct request parameters
                response = ReturnPoints(data.MethodData as Maritz.MMS.Entities.PointsBank.ReturnPointsSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception e)
            {
                response = new Maritz.MMS.Entities.PointsBank.ReturnPointsSearchResult();

                Dictionary<string, string> pointsParameters = new Dictionary<string, string>();
                pointsParameters.Add("ExternalServiceCallName", "PriraVik");
                pointsParameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                pointsParameters.Add("ErrorDescription", "ProcessingError");

                response.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, pointsParameters, true);

                EventServiceHelper.MakeLogEntry("ProcessingError",
                    marsEvent,
                    e,
                    AppDomain.CurrentDomain.FriendlyName,
                    Maritz.MMS.Entities.Performance.Severity.High);

                return response;
            }
            return response;
        }

        /// <summary>
        /// A return is carried out as a cancel of the original order. The request is converted and
        /// passed to the public CancelPoints overload, which validates again and sets marsEvent to
        /// the same event. Only the status of the cancel result is kept. That overload rethrows its
        /// exceptions, so they reach this method's wrapper.
        /// </summary>
        public ReturnPointsSearchResult ReturnPoints(ReturnPointsSearchOptions searchOptions, ApplicationData appData, Maritz.MMS.Entities.Performance.Interfaces.IEvent iEvent)
        {

            // Initialize the return result object
            Maritz.MMS.Entities.PointsBank.ReturnPointsSearchResult response = null;
            Maritz.MMS.Entities.PointsBank.CancelPointsSearchResult cancelResponse = null;

            try
            {
                marsEvent = iEvent;
                bool isValid = true;

                // Validate input
                response = ValidateReturnPointsRequest(searchOptions, out isValid);

                if (isValid)
                {
                    //Transform MARS request into PriraVik cancel points search options
                    cancelResponse = CancelPoints(TransformReturnRequestIntoCancelRequest(searchOptions), appData, iEvent);

                    //Transform Point Bank cancel response into Mars return response status
                    response = TransformCancelResponseIntoReturnResponse(cancelResponse);

                }
                else
                {
                    EventServiceHelper.MakeLogEntry("Validation Failed",
                        marsEvent,
                        AppDomain.CurrentDomain.FriendlyName,
                        response.status.DetailedMessage[0].ToString(),
                        Maritz.MMS.Entities.Performance.Severity.Low);
                }
            }
            catch
            {
                throw;
            }

            // Return the success status and the result
            return response;
        }

        /// <summary>
        /// Runs the same pair of checks as the cancel validator, with the same rule that the second
        /// message replaces the first.
        /// </summary>
        private Maritz.MMS.Entities.PointsBank.ReturnPointsSearchResult ValidateReturnPointsRequest(Maritz.MMS.Entities.PointsBank.ReturnPointsSearchOptions searchOptions, out bool isValid)
        {
            Maritz.MMS.Entities.PointsBank.ReturnPointsSearchResult response = new Maritz.MMS.Entities.PointsBank.ReturnPointsSearchResult();
            isValid = true;
            try
            {
                //Need this or runtime error will terminated the thread and no proper response will be captured.
                response.status = new Maritz.MMS.Entities.Core.ServiceStatus();
                if (searchOptions == null || string.IsNullOrEmpty(searchOptions.participantIdentity.accountIdentifier))
                {
                    isValid = false;
                    response.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName accountIdentifier is missing");
                    response.status.StatusMessage = "Error";
                }

                if (string.IsNullOrEmpty(searchOptions.returnDetails.returnInformation.originalTransactionReferenceCode))
                {
                    isValid = false;
                    response.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                    response.status.DetailedMessage.Add("RequiredFieldName originalTransactionReferenceCode is missing");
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
        /// Copies only the account identifier and the original reference code. Nothing else from
        /// the return request reaches the cancel.
        /// </summary>
        private CancelPointsSearchOptions TransformReturnRequestIntoCancelRequest(ReturnPointsSearchOptions searchOptions)
        {
            CancelPointsSearchOptions CancelRequest = new CancelPointsSearchOptions();
            try
            {
                CancelRequest.participantIdentity = new Maritz.MMS.Entities.PointsBank.ParticipantIdentity();
                CancelRequest.participantIdentity.accountIdentifier = searchOptions.participantIdentity.accountIdentifier;

                CancelRequest.cancelDetails = new Maritz.MMS.Entities.PointsBank.CancelDetails();
                CancelRequest.cancelDetails.cancelInformation = new Maritz.MMS.Entities.PointsBank.CancelInformation();
                CancelRequest.cancelDetails.cancelInformation.originalTransactionReferenceCode = searchOptions.returnDetails.returnInformation.originalTransactionReferenceCode;
            }
            catch
            {
                throw;
            }

            return CancelRequest;
        }

        /// <summary>
        /// Keeps only the cancel status. The cancel's transaction information is not copied into
        /// the return result.
        /// </summary>
        private Maritz.MMS.Entities.PointsBank.ReturnPointsSearchResult TransformCancelResponseIntoReturnResponse(CancelPointsSearchResult cancelPointsSearchResult)
        {
            return new Maritz.MMS.Entities.PointsBank.ReturnPointsSearchResult()
            {
                status = cancelPointsSearchResult.status
            };
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// The event is named as the service code, then a dot, then the operation. For example, for
        /// a token call it is "PriraVik.CreateToken". The client name is taken from marsEvent, so
        /// marsEvent must be set before any web call is made.
        /// </summary>
        private void InitializeProviderEvent(Maritz.MMS.Entities.Performance.Interfaces.IEvent parentEvent, string operationName)
        {
            try
            {
                string serviceCode = "PriraVik";
                // The provider event field is replaced with a new event on every call, not reused.
                this.providerEvent = InitializeEvent(serviceCode + "." + operationName, this.marsEvent.ClientName, parentEvent);
                EventServiceHelper.CreateEvent(this.providerEvent as Maritz.MMS.Entities.Performance.MMSEvent);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Creates a Start-mode child event linked to the parent. It gets a new GUID, the parent's
        /// transaction id, the service id looked up from the dotted code, the given client name and
        /// the current time. A null parent throws when its transaction id is read.
        /// </summary>
        private Maritz.MMS.Entities.Performance.Interfaces.IEvent InitializeEvent(string serviceCode, string clientName, Maritz.MMS.Entities.Performance.Interfaces.IEvent parentEvent)
        {
            Maritz.MMS.Entities.Performance.Interfaces.IEvent mmsEvent = null;
            try
            {
                mmsEvent = new Maritz.MMS.Entities.Performance.MMSEvent();
                mmsEvent.ParentEvent = parentEvent as Maritz.MMS.Entities.Performance.MMSEvent;
                mmsEvent.EventID = Guid.NewGuid();
                mmsEvent.TransactionID = parentEvent.TransactionID;

                // The service id is resolved by the event service from the dotted code, such as
                // "PriraVik.GetPointBalance".
                mmsEvent.ServiceID = EventServiceHelper.GetServiceIdFromServiceCode(serviceCode);

                mmsEvent.ClientName = clientName;
                mmsEvent.StartDateTime = DateTime.Now;
                mmsEvent.Mode = Maritz.MMS.Entities.Performance.Mode.Start;
            }
            catch
            {
                throw;
            }

            return mmsEvent;
        }

        /// <summary>
        /// Stamps the end time and the final mode on the current provider event and submits it to
        /// the event service again. A call is therefore submitted once when it opens and again when
        /// it is closed.
        /// </summary>
        private void UpdateProviderEvent(Maritz.MMS.Entities.Performance.Mode mode)
        {
            try
            {
                this.providerEvent.EndDateTime = DateTime.Now;
                this.providerEvent.Mode = mode;
                EventServiceHelper.CreateEvent(this.providerEvent as Maritz.MMS.Entities.Performance.MMSEvent);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Builds a status from a pipe-separated string of the form code|detail template|status
        /// message. The code becomes StatusCode, or 0 if it is not an int. The third part always
        /// becomes StatusMessage, so the string needs at least three parts or the indexing throws
        /// IndexOutOfRangeException. For example, "900|Call to {ExternalServiceCallName}
        /// failed|Error" with ExternalServiceCallName=PriraVik gives the detail "Call to PriraVik
        /// failed".
        /// </summary>
        private Maritz.MMS.Entities.Core.ServiceStatus PopulateStatus(string errorMessage, Dictionary<string, string> parameters, bool populateDetailedMessage)
        {
            int statusCode = 0;
            string detailedMessage;
            Maritz.MMS.Entities.Core.ServiceStatus status = null;
            try
            {
                status = new Maritz.MMS.Entities.Core.ServiceStatus();
                status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                string[] splitter = errorMessage.Split('|');
                if (splitter.Length > 0)
                {
                    status.StatusCode = int.TryParse(splitter[0], out statusCode) ? statusCode : 0;
                    if (populateDetailedMessage)
                    {
                        // The second part is read only when a detailed message is requested, and
                        // it becomes the only entry in DetailedMessage.
                        detailedMessage = splitter[1];
                        if (parameters != null)
                        {
                            // Keys are replaced as plain substrings, in dictionary order. Braces
                            // are removed only inside this loop, so a template used with an empty
                            // dictionary keeps its braces.
                            foreach (KeyValuePair<string, string> parameter in parameters)
                            {
                                detailedMessage = detailedMessage.Replace(parameter.Key, parameter.Value);
                                detailedMessage = detailedMessage.Replace("{", "");
                                detailedMessage = detailedMessage.Replace("}", "");
                            }
                        }
                        status.DetailedMessage.Add(detailedMessage);
                    }
                    status.StatusMessage = splitter[2];
                }
            }
            catch
            {
                throw;
            }

            return status;
        }
        /// <summary>
        /// The finalizer calls Dispose(false), while Dispose() calls Dispose(true) and suppresses
        /// finalization.
        /// </summary>
        ~PriraVikPointBankService()
        {
            this.Dispose(false);
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// No resources are held, so disposal only sets the disposed flag, and later calls find it
        /// set and do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposeManagedResources)
        {
            if (!this.disposed)
            {
                this.disposed = true;
            }
        }

        private Maritz.MMS.Entities.PointsBank.AccountInfoSearchResult InitializeAccountInfoResponse()
        {
            Maritz.MMS.Entities.PointsBank.AccountInfoSearchResult response = null;
            try
            {
                response = new Maritz.MMS.Entities.PointsBank.AccountInfoSearchResult();
            }
            catch
            {
                throw;
            }

            return response;
        }

        private Maritz.MMS.Entities.PointsBank.CancelPointsSearchResult InitializeCancelPointsResponse()
        {
            Maritz.MMS.Entities.PointsBank.CancelPointsSearchResult response = null;
            try
            {
                response = new Maritz.MMS.Entities.PointsBank.CancelPointsSearchResult();
            }
            catch
            {
                throw;
            }

            return response;
        }

        #endregion



        #region unimplemented interface methods
        public Maritz.MMS.Entities.PointsBank.IssuePointsSearchResult IssuePoints(MarsFramework.Entities.ImplementationDataObject data)
        {
            return null;
        }

        private Maritz.MMS.Entities.PointsBank.PointBalanceSearchResult InitializePointBalanceResponse()
        {
            Maritz.MMS.Entities.PointsBank.PointBalanceSearchResult response = null;
            try
            {
                response = new Maritz.MMS.Entities.PointsBank.PointBalanceSearchResult();
            }
            catch
            {
                throw;
            }

            return response;
        }

        private Maritz.MMS.Entities.Core.ServiceStatus ValidateRedeemPointsRequest()
        {
            Maritz.MMS.Entities.Core.ServiceStatus status = null;
            try
            {
                status = this.PopulateStatus(ErrorFields.SUCCESS, null, true);
            }
            catch
            {
                throw;
            }

            return status;
        }

        private Maritz.MMS.Entities.PointsBank.RedeemPointsSearchResult InitializeRedeemPointsResponse()
        {
            Maritz.MMS.Entities.PointsBank.RedeemPointsSearchResult response = null;
            try
            {
                response = new Maritz.MMS.Entities.PointsBank.RedeemPointsSearchResult();
            }
            catch
            {
                throw;
            }

            return response;
        }

        private Maritz.MMS.Entities.Core.ServiceStatus ValidateReturnPointsRequest()
        {
            Maritz.MMS.Entities.Core.ServiceStatus status = null;
            try
            {
                status = this.PopulateStatus(ErrorFields.SUCCESS, null, true);
            }
            catch
            {
                throw;
            }

            return status;
        }

        private Maritz.MMS.Entities.PointsBank.ReturnPointsSearchResult InitializeReturnPointsResponse()
        {
            Maritz.MMS.Entities.PointsBank.ReturnPointsSearchResult response = null;
            try
            {
                response = new Maritz.MMS.Entities.PointsBank.ReturnPointsSearchResult();
            }
            catch
            {
                throw;
            }

            return response;
        }

        public Maritz.MMS.Entities.PointsBank.ReversePointsSearchResult ReversePoints(ImplementationDataObject data)
        {
            return null;
        }

        public Maritz.MMS.Entities.PointsBank.TransactionSearchResult TransactionHistory(ImplementationDataObject data)
        {
            return null;
        }

        public Maritz.MMS.Entities.PointsBank.HoldPointsSearchResult HoldPoints(ImplementationDataObject data)
        {
            return null;
        }

        public Maritz.MMS.Entities.PointsBank.ServiceStausSearchResult ServiceStatusCheck(ImplementationDataObject data)
        {
            return null;
        }

        public Maritz.MMS.Entities.PointsBank.AccountBalancesSearchResult AccountBalances(ImplementationDataObject data)
        {
            return null;
        }

        public Maritz.MMS.Entities.PointsBank.TransactionExtendedSearchResult TransactionHistoryExtended(ImplementationDataObject data)
        {
            return null;
        }

        public Maritz.MMS.Entities.PointsBank.AccountBalancesByDescriptionSearchResult AccountBalancesByDescription(ImplementationDataObject data)
        {
            return null;
        }

        public Maritz.MMS.Entities.PointsBank.ReversePointsSearchResult ReversePoints(Maritz.MMS.Entities.PointsBank.ReversePointsSearchOptions searchOptions, ApplicationData appData, Maritz.MMS.Entities.Performance.Interfaces.IEvent iEvent)
        {
            return null;
        }

        public Maritz.MMS.Entities.PointsBank.IssuePointsSearchResult IssuePoints(Maritz.MMS.Entities.PointsBank.IssuePointsSearchOptions searchOptions, ApplicationData appData, Maritz.MMS.Entities.Performance.Interfaces.IEvent iEvent)
        {
            return null;
        }

        public Maritz.MMS.Entities.PointsBank.TransactionSearchResult TransactionHistory(Maritz.MMS.Entities.PointsBank.TransactionSearchOptions searchOptions, ApplicationData appData, Maritz.MMS.Entities.Performance.Interfaces.IEvent iEvent)
        {
            return null;
        }

        public Maritz.MMS.Entities.PointsBank.HoldPointsSearchResult HoldPoints(Maritz.MMS.Entities.PointsBank.HoldPointsSearchOptions searchOptions, ApplicationData appData, Maritz.MMS.Entities.Performance.Interfaces.IEvent iEvent)
        {
            return null;
        }

        public Maritz.MMS.Entities.PointsBank.ServiceStausSearchResult ServiceStatusCheck(Maritz.MMS.Entities.PointsBank.ServiceStatusCheckSearchOptions searchOptions, ApplicationData appData, Maritz.MMS.Entities.Performance.Interfaces.IEvent iEvent)
        {
            return null;
        }

        public Maritz.MMS.Entities.PointsBank.AccountBalancesSearchResult AccountBalances(Maritz.MMS.Entities.PointsBank.ParticipantIdentity participantIdentity, ApplicationData appData, Maritz.MMS.Entities.Performance.Interfaces.IEvent iEvent)
        {
            return null;
        }

        public Maritz.MMS.Entities.PointsBank.TransactionExtendedSearchResult TransactionHistoryExtended(Maritz.MMS.Entities.PointsBank.TransactionExtendedSearchOptions searchOptions, ApplicationData appData, Maritz.MMS.Entities.Performance.Interfaces.IEvent iEvent)
        {
            return null;
        }

        public Maritz.MMS.Entities.PointsBank.AccountBalancesByDescriptionSearchResult AccountBalancesByDescription(Maritz.MMS.Entities.PointsBank.AccountBalancesByDescriptionSearchOptions searchOptions, ApplicationData appData, Maritz.MMS.Entities.Performance.Interfaces.IEvent iEvent)
        {
            return null;
        }
        #endregion
        #endregion
    }
}
