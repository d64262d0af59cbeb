using System;

/// <summary>
/// LibraryDownloadException captures the error which happens while downloading the library file.
/// </summary>
internal class LibraryDownloadException :Exception
{

    /// <summary>
    /// Gets the message.
    /// </summary>
    /// <value>The message.</value>
    public override string Message
    {
        get
        {
            // Every instance reports this same fixed text, whatever caused the failure.
            return "Library Download Failed";
        }
    }
  
}
