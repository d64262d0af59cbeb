namespace MelleTor
{
    /// <summary>
    /// Class for deserializing the post response. 
    /// this currently supports the following format. 
    /// code :string, message : string , detail : string 
    /// </summary>
    public class AuthenticationResponse
    {
        /// <summary>
        /// The lowercase names match the response field names, so they map without renaming.
        /// </summary>
        public string code { get; set; }
        public string message { get; set; }
        public string detail { get; set; }
    }
}
