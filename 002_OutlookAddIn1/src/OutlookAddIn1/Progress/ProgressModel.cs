/*
 * A single progress update that carries one of four states: bytes uploaded, show, hide or error.
 * Each factory or constructor sets only the properties of its own state, so the others keep their
 * defaults of 0, false or null.
 */
using System;

namespace OutlookAddIn1.Progress {
    public class ProgressModel {

        public long BytesUploaded { get; private set; }

        public bool HideForm { get; private set; }

        public bool IsError { get; private set; }

        public String ErrorMessage { get; private set; }

        public bool Show { get; private set; }

        public ProgressModel(long bytesUploaded) {
            BytesUploaded = bytesUploaded;
        }

        /// <summary>
        /// Show is set to true whatever argument is passed; the bool only lets this overload be
        /// told apart from the public long constructor.
        /// </summary>
        private ProgressModel(bool showForm) {
            Show = true;
        }

        /// <summary>
        /// HideForm is set to true regardless of either argument.
        /// </summary>
        private ProgressModel(bool hideForm, int timeout) {
            HideForm = true;
        }

        private ProgressModel(String errorMessage) {
            IsError = true;
            ErrorMessage = errorMessage;
        }

        public static ProgressModel Start() {
            return new ProgressModel(true);
        }

        public static ProgressModel Hide() {
            return new ProgressModel(true, 0);
        }

        public static ProgressModel Error(String errorMessage) {
            return new ProgressModel(errorMessage);
        }


    }
}
