/*
 * Asks a remote server over HTTPS which recipient mail domains pass its NTA 7516 check, then marks
 * each recipient with the answer. UpdateRecipientsNtaCompliancy drives the flow: it stamps each
 * recipient with its domain, SendRequestAsync posts the API key, sender domain and recipient
 * domains as JSON, ParseResponse checks the success flag and stores the domain-to-status map in
 * the mailAddressesDictionary field, and UpdateTransferRecipients copies each status onto the
 * matching recipients. The field is replaced on each successful parse and read straight after, so
 * calls on one instance should not overlap. The HttpClient is static and shared by every instance.
 */
using Newtonsoft.Json;
using OutlookAddIn1.Recipient;
using OutlookAddIn1.Sender;
using OutlookAddIn1.Sys;
using OutlookAddIn1.Utilities;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Text.RegularExpressions;


namespace OutlookAddIn1.NTA7516
{
    class NtaProcessor
    {
        private static readonly string HTTPS = "https://";
        /// <summary>
        /// One client serves every instance and request, so its connections are reused instead of
        /// being created per call.
        /// </summary>
        static readonly HttpClient httpClient = new HttpClient();
        /// <summary>
        /// Request body; the JsonProperty attributes make Newtonsoft serialize these public fields
        /// under exactly these names, so renaming a field changes the JSON the server receives.
        /// </summary>
        [System.Serializable]
        class RequestObject
        {
            [JsonProperty]
            public string apiKey;
            [JsonProperty]
            public string senderDomain;
            [JsonProperty]
            public List<string> recipientDomains;
            public RequestObject(string apiKey, string senderDomain, List<string> recipientDomains)
            {
                this.apiKey = apiKey;
                this.senderDomain = senderDomain;
                this.recipientDomains = recipientDomains;
            }
        }

        /// <summary>
        /// Returns an error result when the request fails, the server reports the check disabled,
        /// or the reply's success flag is not true. Otherwise it returns the same list, changed in
        /// place with Nta7516Compliant set for recipients whose domain appears in the reply.
        /// Recipients whose domain is missing from the reply keep their previous Nta7516Compliant
        /// value.
        /// </summary>
        public async Task<Result<List<TransferRecipient>>> UpdateRecipientsNtaCompliancy(List<TransferRecipient> recipients)
        {
            EventLogger.LogList<TransferRecipient>("Determine if recpients are NTA Compliant: ", recipients);
            foreach (TransferRecipient recipient in recipients)
            {
                // Domain must be set before the request is built, because ComposeRequestObject
                // reads it from each recipient.
                recipient.SetDomain(MailUtil.GetEmailDomain(recipient.MailAddress));
            }
            Result<string> response = await SendRequestAsync(Sender.Sender.Instance, recipients);
            if (response.IsError() || response.GetValue().Contains("NTA7516_DISABLED"))
            {
                return Result<List<TransferRecipient>>.Error(response.GetErrorMessage());
            }
            string json = response.GetValue();
            Result<string> result = ParseResponse(json);
            if (result.IsError())
            {
                return Result<List<TransferRecipient>>.Error(result.GetErrorMessage());
            }

            // Reads the field that ParseResponse has just filled, so this call is valid only after
            // a successful parse.
            return UpdateTransferRecipients(this.mailAddressesDictionary, recipients);
        }
        private Dictionary<string, string> mailAddressesDictionary = new Dictionary<string, string>();

        /// <summary>
        /// Scans the flat JSON by splitting it on commas and then on colons, and recognises keys by
        /// substring. Only the piece after the first colon is taken as the value, so a value that
        /// contains a colon is cut short at that colon.
        /// </summary>
        private Result<string> ParseResponse(string json)
        {
            EventLogger.LogDebug(json, "");
            bool success = false;
            string errorMessage = "";
            string[] jsonValuePairs = json.Split(',');
            foreach (string valuePair in jsonValuePairs)
            {
                string[] pair = valuePair.Split(':');
                if (pair.Length > 1)
                {
                    string value = pair[1];
                    string key = pair[0];
                    // Key order matters because matching is by substring: errorMessage is tested
                    // before error, which would also match it.
                    if (key.Contains("success"))
                    {
                        // The last field carries the closing brace, so the value is searched
                        // rather than parsed.
                        success = value.Contains("true");
                    }
                    else if (key.Contains("value"))
                    {

                    }
                    else if (key.Contains("errorCode"))
                    {

                    }
                    else if (key.Contains("errorMessage"))
                    {
                        errorMessage = value;
                    }
                    else if (key.Contains("error"))
                    {
                        bool isError = value.Contains("true");
                    }

                }
            }
            if (!success)
            {
                // Quotes and slashes are removed so that the text logged and returned reads
                // plainly, e.g. "Invalid key" becomes Invalid key.
                errorMessage = System.Text.RegularExpressions.Regex.Replace(errorMessage, "\"", "");
                errorMessage = System.Text.RegularExpressions.Regex.Replace(errorMessage, "/", "");
                EventLogger.LogError(errorMessage, "");
                return Result<string>.Error(errorMessage);
            }
            int valueStartIndex = json.IndexOf("value");
            int length = json.IndexOf("}") + 1 - valueStartIndex;
            string subString = json.Substring(valueStartIndex, length);

            string innerJson = subString.Substring(subString.LastIndexOf("{"), subString.IndexOf("}") + 1 - subString.LastIndexOf("{"));

            // The old map is replaced, not merged, so only domains from this reply are applied.
            this.mailAddressesDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(innerJson);
            EventLogger.LogDictionary("Dictionary of mailaddresses:", mailAddressesDictionary);
            return Result<string>.Success("Success");
        }

        /// <summary>
        /// For each recipient, compares the domain of its address with every key in the map. An
        /// exact, case-sensitive match sets Nta7516Compliant to true when the status is
        /// nta7516success and to false for any other status. The domain is computed again from the
        /// address rather than read from recipient.Domain.
        /// </summary>
        private Result<List<TransferRecipient>> UpdateTransferRecipients(Dictionary<string, string> NtaCompliancyDictionary, List<TransferRecipient> recipients)
        {
            for (int i = 0; i < recipients.Count; i++)
            {
                foreach (string key in NtaCompliancyDictionary.Keys)
                {
                    if (MailUtil.GetEmailDomain(recipients[i].MailAddress).Equals(key))
                    {
                        if (NtaCompliancyDictionary[key].Equals("nta7516success"))
                        {
                            recipients[i].Nta7516Compliant = true;
                        }
                        else
                        {
                            recipients[i].Nta7516Compliant = false;
                        }
                    }
                }
            }
            EventLogger.LogList<TransferRecipient>("Updated NTA compliancy recipients: ", recipients);
            return Result<List<TransferRecipient>>.Success(recipients);
        }

        /// <summary>
        /// Builds the endpoint from Config.Instance.Server, posts the indented JSON and returns the
        /// raw reply text. A non-success status or a body containing NTA7516_DISABLED becomes an
        /// error result. Exceptions thrown by PostAsync are not caught here and pass up to the
        /// caller.
        /// </summary>
        private async Task<Result<string>> SendRequestAsync(Sender.Sender sender, List<TransferRecipient> recipients)
        {
            string uri = HTTPS + Config.Instance.Server + "/CaldeDor/api/nta7516/validate-recipients";
            RequestObject requestObject = ComposeRequestObject(recipients, sender);
            string json = JsonConvert.SerializeObject(requestObject, Formatting.Indented);
            // Logs a copy of the payload with the API key masked, so the key never reaches the
            // log.
            EventLogger.LogDebug("String payload is: " + JsonConvert.SerializeObject(new RequestObject("***", requestObject.senderDomain, requestObject.recipientDomains), Formatting.Indented), "");
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");
            HttpResponseMessage httpResponseMessage = await httpClient.PostAsync(uri, content);

            if (!httpResponseMessage.IsSuccessStatusCode)
            {
                EventLogger.LogError("CaldeDor server returned the following status code: " + httpResponseMessage.StatusCode + " with reason: " + httpResponseMessage.ReasonPhrase, "");
                return Result<string>.Error("CaldeDor server responded with error");
            }
            EventLogger.LogInfo("The following response has been returned form the server: " + httpResponseMessage.StatusCode, "");
            string responseText = await httpResponseMessage.Content.ReadAsStringAsync();
            if (responseText.Contains("NTA7516_DISABLED"))
            {
                return Result<string>.Error("NTA is disabled on this server");
            }
            return Result<string>.Success(responseText);
        }

        /// <summary>
        /// Adds one domain per recipient, in recipient order, keeping duplicates.
        /// </summary>
        private RequestObject ComposeRequestObject(List<TransferRecipient> recipients, Sender.Sender sender)
        {
            List<string> domains = new List<string>();
            foreach (TransferRecipient transferRecipient in recipients)
            {
                domains.Add(transferRecipient.Domain);
            }
            return new RequestObject(Config.Instance.APIKey, sender.GetDomain(), domains);
        }
    }
}
