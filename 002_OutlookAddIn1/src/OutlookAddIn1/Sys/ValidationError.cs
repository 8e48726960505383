/*
 * ValidationResult has two outcomes built through its static factories: ValidationError carries a
 * message and reports invalid, while ValidationSuccess reports valid and has no message.
 */
using System;

namespace OutlookAddIn1.Sys {
    public class ValidationError : ValidationResult {
        private readonly string errorMessage;

        public ValidationError(string errorMessage) {
            this.errorMessage = errorMessage;
        }

        public override string GetErrorMessage() {
            return errorMessage;
        }

        public override bool IsValid() {
            return false;
        }
    }

    public abstract class ValidationResult {

        public abstract bool IsValid();

        public abstract string GetErrorMessage();

        /// <summary>
        /// Each call creates a new instance, and the message is stored unchanged, including null.
        /// </summary>
        public static ValidationError Error(string errorMessage) {
            return new ValidationError(errorMessage);
        }

        public static ValidationSuccess Success() {
            return new ValidationSuccess();
        }
    }

    public class ValidationSuccess : ValidationResult {

        public ValidationSuccess() {

        }
        public override string GetErrorMessage() {
            // Callers must check IsValid first, because asking a success for its message throws.
            throw new NotSupportedException("ValidationSuccess has no error message");
        }
        public override bool IsValid() {
            return true;
        }
    }
}
