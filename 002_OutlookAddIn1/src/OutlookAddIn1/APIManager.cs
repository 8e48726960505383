/*
 * Connects the Outlook add-in to its file-transfer server. It loads plugin settings into the
 * shared PluginSettings singleton, registers invites, checks file names and IDs, fetches password
 * rules, validates uploads and requests invite IDs. Server URLs are built from the HTTPS prefix
 * plus Config.Instance.Server, and all requests share one static HttpClient. The form-posting
 * endpoints answer in XML. The endpoints under /api take JSON bodies and answer JSON that Json.NET
 * deserializes. Most failures are caught, logged through Utilities.EventLogger and returned as
 * Result, ValidationResult, ApiResult or default objects instead of exceptions.
 */
using Newtonsoft.Json;
using OutlookAddIn1.Sys;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;

namespace OutlookAddIn1
{
    public static class APIManager
    {
        /// <summary>
        /// Every server URL starts with this prefix followed by Config.Instance.Server, so that
        /// setting must hold a host with no scheme of its own.
        /// </summary>
        private const string HTTPS = "https://";
        /// <summary>
        /// One instance serves every call in this class, so connections are reused instead of
        /// opening a new pool per request. It has no base address, so each call passes a full URL.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();

        /// <summary>
        /// Passes initial = true, so the Original* texts in PluginSettings are recorded from this
        /// first load as well as the current texts.
        /// </summary>
        public static async Task<Result<PluginSettings>> RetrieveInitialSettings(string lang)
        {
            // A language set in Config.Instance.Language overrides the caller's code.
            lang = GetLangCode(lang);
            return await RetrieveSettings(lang, true);
        }

        public static async Task RetrieveMailTextFromServer(Mail.CaldeDorMailItem fMailItem)
        {
            Utilities.EventLogger.LogDebug("Retrieving MailText from server.", "");
            // Downloads only when a download language is chosen and differs from the initial one.
            // The fetch uses initial = false, so the Original* texts keep their first-load values.
            // The fetched values land in PluginSettings.Instance inside RetrieveSettings, and this
            // method only logs the outcome.
            if (!string.IsNullOrEmpty(fMailItem.LanguageSettings.DownloadLanguage) && !fMailItem.LanguageSettings.InitialLanguageCode.Equals(fMailItem.LanguageSettings.DownloadLanguage))
            {
                var settingsResult =
                await RetrieveSettingsBasedOnChosenLanguage(
                    fMailItem.LanguageSettings.GetSelectedLanguageCode(fMailItem.LanguageSettings.DownloadLanguage));
                // A failure is logged at info level and not returned. Any settings fields that
                // were updated before the failure keep their new values.
                if (settingsResult.IsError())
                {
                    Utilities.EventLogger.LogInfo(settingsResult.GetErrorMessage(), "");
                }
                else
                {
                    Utilities.EventLogger.LogDebug("Successfully retrieved Mailtext from server.", "");
                }
            }
        }

        /// <summary>
        /// A plain GET that returns the raw body. Unlike the other calls, request exceptions reach
        /// the caller here.
        /// </summary>
        public static async Task<string> GetLatestPluginVersion()
        {
            return await httpClient.GetStringAsync(Constants.UPDATE_URL);
        }

        /// <summary>
        /// Succeeds only when the status is 2xx and the body contains the text "true". A 2xx status
        /// with any other body returns an error with an empty message, and any exception returns an
        /// error carrying the exception message.
        /// </summary>
        public static async Task<Result<bool>> RegisterInvite(String from, String to, String id)
        {
            Utilities.EventLogger.LogDebug("Registering Invite for, ID: "+id + ". To: " + to + ". From: " + from, "");
            var url = HTTPS + Config.Instance.Server + "/CaldeDor/invite.jsp";
            var values = new Dictionary<string, string>
            {
                { "APIKey", Config.Instance.APIKey },
                { "senderEmail", to },
                { "receiverEmail", from },
                { "id", id }
            };

            try
            {
                var content = new FormUrlEncodedContent(values);
                var response = await httpClient.PostAsync(url, content).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    Utilities.EventLogger.LogError("Server responded with statuscode:  " + response.StatusCode.ToString()+ " for inviteId: "+id + response.ReasonPhrase, "");
                    return Result<bool>.Error(response.ReasonPhrase);
                }
                var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // This is a substring test, so a body such as {"ok":true} counts as success, and
                // so does any other body that contains "true".
                if (responseString.Contains("true"))
                {
                    Utilities.EventLogger.LogInfo("Server responded with succes. " + responseString, "");
                    return Result<bool>.Success(true);
                }
                
                Utilities.EventLogger.LogError("Server responded with: " + response.StatusCode.ToString(), "");
                return Result<bool>.Error("");
            }
            catch (Exception e)
            {
                Utilities.EventLogger.LogError(e.StackTrace+e.Message,"");
                return Result<bool>.Error(e.Message);
            }
        }

        /// <summary>
        /// The result is Success only when the server answers with parseable XML whose first valid
        /// element reads exactly "True". Every other outcome maps to one of three error texts.
        /// </summary>
        public static async Task<ValidationResult> CheckFile(string sender, string filename, string mime)
        {
            Utilities.EventLogger.LogDebug("Check file to verify that CaldeDor can send it. FileName: " + filename +". MimeType: "+ mime + ". From sender: "+ sender, "");
            var url = HTTPS + Config.Instance.Server + "/CaldeDor/checkFile.jsp";
            var values = new Dictionary<string, string>
            {
                { "APIKey", Config.Instance.APIKey },
                { "sender", sender },
                { "filename", WebUtility.UrlEncode(filename)},
                { "mime", mime }
            };

            try
            {
                var content = new FormUrlEncodedContent(values);
                var response = await httpClient.PostAsync(url, content).ConfigureAwait(false);

                // A non-2xx status is reported as a connection problem, which is kept apart from
                // the blocked-extension message below.
                if (!response.IsSuccessStatusCode)
                {
                    return ValidationResult.Error(Properties.Text.noConnectionError);
                }
                       
                var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // Setting the resolver to null stops the parser from fetching DTDs or external
                // entities that the response refers to.
                var doc = new XmlDocument { XmlResolver = null };
                try
                {
                    doc.LoadXml(responseString);                 
                }
                catch (Exception)
                {
                    return ValidationResult.Error(Properties.Text.serverErrorInvalidResponse);
                }
                // The comparison is case-sensitive, so "true" fails. A missing valid element makes
                // Item(0) return null, and the NullReferenceException is swallowed by the empty
                // catch below. That case, "False" and network exceptions all end in the
                // blocked-extension error.
                if (doc.GetElementsByTagName("valid").Item(0).InnerText.Equals("True"))
                {
                    Utilities.EventLogger.LogDebug(
                        "Filename is valid. FileName: " + filename + ". MimeType: " + mime + ". From sender: " + sender,
                        "");
                    return ValidationResult.Success();
                }
            }
            catch (Exception) { }

            // Reached for every outcome except success, a non-2xx status and unparseable XML,
            // including exceptions swallowed above.
            Utilities.EventLogger.LogDebug("Filename is not valid. FileName: " + filename + ". MimeType: " + mime + ". From sender: " + sender, "");
            return ValidationResult.Error(filename + " " + Properties.Text.fileExtentionBlockedError);
        }
        /// <summary>
        /// Returns false only when the response parses and the first amount element's text is not
        /// exactly "0". The status code is not checked, and any exception is logged and still
        /// yields true.
        /// </summary>
        public static async Task<bool> CheckId(String id)
        {
            Utilities.EventLogger.LogDebug("Check ID, to verify if this is an already existing ID. ID: " + id, "");
            var url = HTTPS + Config.Instance.Server + "/CaldeDor/checkFile.jsp";
            var values = new Dictionary<string, string>
            {
                { "APIKey", Config.Instance.APIKey },
                { "fileID", id }
            };

            try
            {
                var content = new FormUrlEncodedContent(values);
                var response = await httpClient.PostAsync(url, content).ConfigureAwait(false);
                var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var doc = new XmlDocument { XmlResolver = null };
                doc.LoadXml(responseString);

                if (!doc.GetElementsByTagName("amount").Item(0).InnerText.Equals("0"))
                {
                    Utilities.EventLogger.LogDebug("FileId already exists. ID: " + id, "");
                    return false;
                }

            }
            catch (Exception e)
            {
                Utilities.EventLogger.LogError(e.StackTrace+e.Message, "");
            }
            Utilities.EventLogger.LogDebug("FileId does not already exist. ID: " + id, "");
            return true;
        }
        /// <summary>
        /// Posts a JSON body holding apiKey and lang, then deserializes whatever body comes back
        /// without checking the status code. Any exception, including a body that is not valid
        /// JSON, returns a freshly constructed PasswordRulesResult.
        /// </summary>
        public static async Task<Password.PasswordRulesResult> GetPasswordRules(String lang)
        {
            Utilities.EventLogger.LogInfo("Retrieving password rules from server","");
            lang = GetLangCode(lang);

            try
            {
                var uri = HTTPS + Config.Instance.Server + "/CaldeDor/api/settings/getPasswordRules";

                var payload = new Dictionary<string, string>
                {
                    { "apiKey", Config.Instance.APIKey },
                    { "lang", lang }
                };

                // Serialization runs on a thread-pool task, and ConfigureAwait(false) keeps the
                // continuation off the caller's context.
                var content = new StringContent(await Task.Run(() => JsonConvert.SerializeObject(payload)).ConfigureAwait(false), Encoding.UTF8, "application/json");

                var response = await httpClient.PostAsync(uri, content).ConfigureAwait(false);

                // Concatenating the HttpResponseMessage logs its ToString output, which gives the
                // status and headers but not the body.
                Utilities.EventLogger.LogInfo("The following response has been returned form the server: " +response, "");
                return JsonConvert.DeserializeObject<Password.PasswordRulesResult>(await response.Content.ReadAsStringAsync());
            }
            catch (Exception e)
            {
                Utilities.EventLogger.LogError(e.StackTrace+e.Message,"");
                return new Password.PasswordRulesResult();
            }
        }

        /// <summary>
        /// Sends the language plus each file's name and size, mapped to FileMetadata, and
        /// deserializes the reply without checking the status code. These awaits have no
        /// ConfigureAwait(false), so under a synchronization context they resume on that context.
        /// </summary>
        public static async Task<ApiResult> ValidateTransfer(string lang, Attachment.UploadModel uploadModel)
        {
            lang = GetLangCode(lang);
            Utilities.EventLogger.LogInfo("Validating transfer.","");
            try
            {
                var uri = HTTPS + Config.Instance.Server + "/CaldeDor/api/transfer/validateUpload";
                var validateUpload = new Api.model.ValidateUploadModel(lang, uploadModel.Files.ConvertAll(file => new Api.FileMetadata(file.Filename, file.Size)));
                var content = new StringContent( await Task.Run(() => JsonConvert.SerializeObject(validateUpload)), Encoding.UTF8, "application/json");
                var response = await httpClient.PostAsync(uri, content);

                return JsonConvert.DeserializeObject<ApiResult>(await response.Content.ReadAsStringAsync());
            }
            catch (Exception e)
            {
                Utilities.EventLogger.LogError(e.StackTrace + e.Message,"");
                // error occured
                return new ApiResult(true);
            }
        }

        /// <summary>
        /// A non-2xx status and an exception both return a default ApiResult, so a caller cannot
        /// tell the two apart from the result.
        /// </summary>
        public static async Task<ApiResult> GetInviteId()
        {
            try
            {
                var uri = HTTPS + Config.Instance.Server + "/CaldeDor/api/invite/generateInviteId";
                Utilities.EventLogger.LogDebug("Retrieving invite ID.","");
                var payload = new Dictionary<string, string>
                {
                    { "apiKey", Config.Instance.APIKey }
                };

                var content = new StringContent(
                    await Task.Run(() => JsonConvert.SerializeObject(payload)).ConfigureAwait(false),
                    Encoding.UTF8, "application/json");

                var response = await httpClient.PostAsync(uri, content).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    Utilities.EventLogger.LogDebug("InviteIDResult is not a success.", "");
                    return new ApiResult();
                }

                var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return JsonConvert.DeserializeObject<ApiResult>(responseString);
            }
            catch (Exception e)
            {
                Utilities.EventLogger.LogError(e.StackTrace+e.Message, "");
                return new ApiResult();
            }
        }

        /// <summary>
        /// Uses the password-rules call as the availability probe and returns its Success flag.
        /// </summary>
        public static bool IsServerAvailable()
        {
            Utilities.EventLogger.LogDebug("Determine if server is available.", "");

            var language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            Password.PasswordRulesResult passwordRulesResult;

            try
            {
                // Blocks the calling thread until the task finishes. GetPasswordRules catches its
                // own exceptions, so this catch handles only what escapes it, which arrives
                // wrapped in an AggregateException.
                passwordRulesResult = GetPasswordRules(language).Result;
                Utilities.EventLogger.LogDebug("Retrieved PassWordRules. Result is Succes: " + passwordRulesResult.Success, "");
            }
            catch (Exception exception)
            {
                Utilities.EventLogger.LogError("Exception occurred while fetching paswordrules for serveravailability. " + exception.Message, "");
                return false;
            }
            
            return passwordRulesResult.Success;
        }

        private static async Task<Result<PluginSettings>> RetrieveSettingsBasedOnChosenLanguage(string lang)
        {
            return await RetrieveSettings(lang, false);
        }

        /// <summary>
        /// Rejects a null or empty API key before sending any request. It then posts the key, a
        /// fixed userAgent, the add-in version and the language, and copies each recognized child
        /// of the first mailSettings element into the settings object.
        /// </summary>
        private static async Task<Result<PluginSettings>> RetrieveSettings(string lang, bool initial)
        {
            Utilities.EventLogger.LogInfo("Retrieving settings from server.","");
            if (Config.Instance.APIKey == null || Config.Instance.APIKey.Length == 0)
            {
                Utilities.EventLogger.LogError("API key is not set.", "");
                return Result<PluginSettings>.Error(Properties.Text.noAPIKeyError);
            }

            // This is the shared singleton, so its fields change in place as the loop runs. If an
            // exception stops the loop partway, the fields set before it keep their new values.
            var settings = PluginSettings.Instance;              
            var version = new Utilities.VersionNumberProvider().GetVersionNumber();
            
            var url = HTTPS + Config.Instance.Server + "/CaldeDor/mailPluginSettings.jsp";

            var values = new Dictionary<string, string>
            {
                { "APIKey", Config.Instance.APIKey },
                { "userAgent", "outlookAddIn" },
                { "version", version },
                { "lang", lang }
            };

            try
            {
                var content = new FormUrlEncodedContent(values);
                var response = await httpClient.PostAsync(url, content).ConfigureAwait(false);
                
                if (!response.IsSuccessStatusCode)
                {
                    Utilities.EventLogger.LogError("CaldeDor server returned the following status code: " + 
                        response.StatusCode.ToString() + " with reason: " + 
                        response.ReasonPhrase, "");
                    return Result<PluginSettings>.Error(response.ReasonPhrase);
                }

                var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                
                Utilities.EventLogger.LogInfo("CaldeDor server returned the following result: " + responseString, "");
                var doc = new XmlDocument { XmlResolver = null };
                try
                {
                    doc.LoadXml(responseString);
                }
                catch (XmlException xmlException)
                {
                    Utilities.EventLogger.LogError(xmlException.StackTrace+xmlException.Message, "");
                    return Result<PluginSettings>.Error(Properties.Text.serverErrorInvalidResponse);

                }

                // A missing mailSettings element throws a NullReferenceException, which is caught
                // below and returned as an error. Unknown child names are ignored, fields with no
                // matching element keep their old values, and a repeated element overwrites the
                // earlier one.
                foreach (XmlNode element in doc.GetElementsByTagName("mailSettings").Item(0).ChildNodes)
                {
                    if (element.Name == "attachmentSize")
                    {
                        // Parse throws a FormatException or an OverflowException on bad numbers.
                        // The outer catch takes it, and the elements after it are not read.
                        settings.AttachmentSize = Int64.Parse(element.InnerText);
                    }
                    if (element.Name == "symbolicLinkTreshold")
                    {
                        settings.SymbolicLinkTreshold = Int64.Parse(element.InnerText);
                    }
                    if (element.Name == "storeTime")
                    {
                        settings.MaxDownloads = int.Parse(element.InnerText);
                    }
                    if (element.Name == "retention_downloads")
                    {
                        settings.MaxDaysToStore = int.Parse(element.InnerText);
                    }
                    if (element.Name == "storeTimeEditable")
                    {
                        // Only the exact text "Yes" gives true, so "yes" or "YES" gives false.
                        settings.MaxDownloadsEditable = element.InnerText.Equals("Yes");
                    }
                    if (element.Name == "downloadRetentionEditable")
                    {
                        settings.MaxDaysToStoreEditable = element.InnerText.Equals("Yes");
                    }
                    if (element.Name == "tokenEnabled")
                    {
                        settings.SmsAuthenticationEnabled = element.InnerText.Equals("Yes");
                    }
                    if (element.Name == "passwordMandatory")
                    {
                        settings.PasswordMandatory = element.InnerText.Equals("Yes");
                    }
                    if (element.Name == "hostname")
                    {
                        settings.HostName = element.InnerText;
                    }
                    if (element.Name == "useCaldedorOwnDomains")
                    {
                        settings.SendToLocalDomains = element.InnerText.Equals("Yes");
                    }
                    if (element.Name == "domains")
                    {
                        // Splits on runs of whitespace, so "a.com  b.org\nc.net" becomes three
                        // domains. Leading whitespace yields an empty first entry, for example "
                        // a.com" becomes "" and "a.com".
                        settings.InternalDomains = System.Text.RegularExpressions.Regex.Split(element.InnerText, @"\s+");
                    }
                    if (element.Name == "mailText")
                    {
                        settings.MailText = element.InnerText;
                        // The Original copy is written only on the initial load, so later language
                        // downloads leave it unchanged.
                        if (initial)
                        {
                            settings.OriginalMailText = element.InnerText;
                        }
                    }
                    if (element.Name == "inviteText")
                    {
                        settings.InviteText = element.InnerText;
                        if (initial)
                        {
                            settings.OriginalInviteText = settings.InviteText;
                        }
                    }
                    if (element.Name == "summaryText")
                    {
                        var summaryText = element.InnerText;
                        settings.SummaryText = summaryText;

                        if (initial)
                        {
                            settings.OriginalSummaryText = summaryText;
                        }
                    }
                    if (element.Name == "mailEncryptionSubject")
                    {
                        settings.MailEncryptionSubject = element.InnerText;
                        if (initial)
                        {
                            settings.OriginalMailEncryptionSubject = settings.MailEncryptionSubject;
                        }
                    }
                    if (element.Name == "mailEncryptionBody")
                    {
                        settings.MailEncryptionBody = element.InnerText;
                        if (initial)
                        {
                            settings.OriginalMailEncryptionBody = settings.MailEncryptionBody;
                        }
                    }
                    if (element.Name == "mailEncryptionEnabled")
                    {
                        settings.MailEncryptionEnabled = element.InnerText.Equals("Yes");
                    }
                    if (element.Name == "smsAuthenticationMandatory")
                    {
                        settings.SmsAuthenticationMandatory = element.InnerText.Equals("Yes");
                    }
                    if (element.Name == "transferProtectionMandatory")
                    {
                        settings.TransferProtectionMandatory = element.InnerText.Equals("Yes");
                    }
                    if (element.Name == "restoreOriginalMail")
                    {
                        settings.RestoreOriginalMail = element.InnerText.Equals("Yes");
                    }
                    if (element.Name == "restoreUseSeparateFolder")
                    {
                        settings.RestoreUseSeparateFolder = element.InnerText.Equals("Yes");
                    }
                    if (element.Name == "restoreFolderInsideSentItems")
                    {
                        settings.RestoreFolderInsideSentItems = element.InnerText.Equals("Yes");
                    }
                    if (element.Name == "restoreFolderName")
                    {
                        settings.RestoreFolderName = element.InnerText;
                        // The folder name is also pushed to the static
                        // MailRestoreManager.RestoreFolderName, so the restore code sees the
                        // server value.
                        Restore.MailRestoreManager.RestoreFolderName = settings.RestoreFolderName;
                    }
                    if (element.Name == "NTA7516Enabled")
                    {
                        settings.Nta7516Enabled = element.InnerText.Equals("Yes");
                    }
                    if (element.Name == "registrationMandatory")
                    {
                        settings.RegistrationMandatory = element.InnerText.Equals("Yes");
                        // Records that the server sent this flag at all, so "absent" can be told
                        // apart from "No".
                        settings.RegistrationSettingPresent = true;
                    }
                    if (element.Name == "version")
                    {
                        settings.Version = element.InnerText;
                    }
                    if (element.Name == "dlpContentEnabled")
                    {
                        settings.DlpContentEnabled = element.InnerText.Equals("Yes");
                    }
                    if (element.Name == "dlpRecipientEnabled")
                    {
                        settings.DlpRecipientEnabled = element.InnerText.Equals("Yes");
                    }
                    if (element.Name == "compatibilityState")
                    {
                        // If TryParse fails, compatibilityState stays at the enum's zero value,
                        // and that value is still assigned. Parsing is case-sensitive, and numeric
                        // text such as "2" is also accepted.
                        System.Enum.TryParse(element.InnerText, out CompatibilityState compatibilityState);
                        settings.ServerCompatibilityState = compatibilityState;
                    }
                }
                Utilities.EventLogger.LogInfo(settings.ToString(), "");
            }
            catch (Exception e)
            {
                // TLS failures are recognized by "SSL/TLS" in the inner exception's message and
                // return the dedicated SSL text without logging. All other exceptions are logged
                // and return their message.
                if (e.InnerException != null && e.InnerException.Message.Contains("SSL/TLS"))
                {
                    return Result<PluginSettings>.Error(Properties.Text.sslError);
                }
                Utilities.EventLogger.LogError(e.StackTrace+e.Message, "");
                return Result<PluginSettings>.Error(e.Message);
            }
            Utilities.EventLogger.LogInfo("The plugin settings have been initialised correctly.", "");
            return Result<PluginSettings>.Success(settings);
        }

        /// <summary>
        /// Whenever Config.Instance.Language is non-null, it replaces the code the caller passed
        /// in.
        /// </summary>
        private static string GetLangCode(string twoLetterISOLanguageName)
        {
            return Config.Instance.Language != null ? Config.Instance.Language : twoLetterISOLanguageName;
        }
    }
}
