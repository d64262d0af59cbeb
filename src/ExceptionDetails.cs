using System.Net;

namespace MelleTor
{
    /// <summary>
    /// ExceptionDetails gives information about the exception which happens while downloading the media.
    /// </summary>
    public class ExceptionDetails
    {

        /// <summary>
        /// Gets the not started or interrupted downloads.
        /// </summary>
        /// <value>The not started or interrupted downloads.</value>
        public int NotStartedOrInterruptedDownloads { get; private set; }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Gets the error status code.
        /// </summary>
        /// <value>The error status code.</value>
        public HttpStatusCode ErrorStatusCode { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionDetails" /> class.
        /// </summary>
        /// <param name="notStartedOrInterruptedDownloads">The not started or interrupted downloads.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="errorStatusCode">The error status code.</param>
        public ExceptionDetails(int notStartedOrInterruptedDownloads, string errorMessage, HttpStatusCode errorStatusCode)
        {
            // Values are stored as given, with no checks, so a negative count or a null message
            // passes through. The private setters make this constructor the only place they are
            // set.
            this.NotStartedOrInterruptedDownloads = notStartedOrInterruptedDownloads;
            this.ErrorMessage = errorMessage;
            // Any integer cast to HttpStatusCode is kept, even one the enum does not name.
            this.ErrorStatusCode = errorStatusCode;
        }
    }
}
