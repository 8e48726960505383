/*
 * Result<T> is a two-case outcome: ResultSuccess holds a value and ResultError holds a message.
 * Calling the accessor that belongs to the other case throws NotSupportedException, so callers
 * must check IsSuccess or IsError before calling GetValue or GetErrorMessage.
 */
using OutlookAddIn1.Utilities;
using System;

namespace OutlookAddIn1.Sys {
    public class ResultSuccess<T> : Result<T> {
        /// <summary>
        /// Set once in the constructor; null is accepted and returned as is.
        /// </summary>
        private readonly T value;
        public ResultSuccess(T value) {
            this.value = value;
        }
        public override string GetErrorMessage() {
            // Throws instead of returning null so that a missing success check fails loudly.
            throw new NotSupportedException("ResultSuccess has no error message");
        }

        public override T GetValue() {
            return value;
        }

        public override bool IsSuccess() {
            return true;
        }
    }

    public class ResultError<T> : Result<T> {
        private readonly string errorMessage;

        public ResultError(string errorMessage) {
            this.errorMessage = errorMessage;
        }

        public override string GetErrorMessage() {
            return errorMessage;
        }

        public override T GetValue() {
            // The same rule as above applies in reverse: reading a value from an error always
            // throws.
            throw new NotSupportedException("ResultError has no value");
        }

        public override bool IsSuccess() {
            return false;
        }
    }

    public abstract class Result<T> {

        public abstract T GetValue();

        public abstract bool IsSuccess();

        public abstract string GetErrorMessage();

        /// <summary>
        /// Derived only from IsSuccess, so a subclass needs to override just that one method.
        /// </summary>
        public bool IsError() {
            return !IsSuccess();
        }

        /// <summary>
        /// The factories return the concrete subclass, which converts implicitly to Result&lt;T&gt;
        /// wherever a base result is expected.
        /// </summary>
        public static ResultError<T> Error(string errorMessage) {
            return new ResultError<T>(errorMessage);
        }

        public static ResultSuccess<T> Success(T value) {
            return new ResultSuccess<T>(value);
        }
    }
}
