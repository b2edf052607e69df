/*
 * Carries the service's last reply with a failed request, so the reply shows in the exception
 * text.
 */
using System;

namespace MekmError {
    public class MekmErrorApiException : Exception {
        public readonly string LastResponse;
        public MekmErrorApiException(string message, Exception innerException, string lastResponse) : base(message, innerException)
        {
            this.LastResponse = lastResponse;
        }

        public override string ToString()
        {
            // A null or empty reply adds nothing; otherwise it follows a blank line under a
            // LastResponse heading.
            if (this.LastResponse != null && this.LastResponse.Length > 0)
                return base.ToString() + "\r\n\r\nLastResponse:\r\n" + this.LastResponse;
            return base.ToString();
        }

    }
}
