/*
 * A mutable holder for an API call's outcome that logs a debug line each time one is constructed.
 */
using OutlookAddIn1.Utilities;

namespace OutlookAddIn1.Sys {
    public class ApiResult {

        /// <summary>
        /// Success stays false when this constructor is used.
        /// </summary>
        public ApiResult() {
            EventLogger.LogDebug("Constructing new ApiResult", "");
        }

        public ApiResult(bool success) {
            Success = success;
            EventLogger.LogDebug("Constructing new ApiResult, Succes: " + success, "");
        }

         public bool Success { get; set; }

         public string Value { get; set; }

         public string ErrorMessage { get; set; }
    }
}
