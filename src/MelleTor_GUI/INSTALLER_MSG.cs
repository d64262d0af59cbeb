namespace MelleTor
{
    /// <summary>
    /// These are plain int constants. Because they are const, their values are compiled into every
    /// caller, so a change takes effect only after callers are rebuilt.
    /// </summary>
    class INSTALLER_MSG
    {
        /// <summary>
        /// Components count in loclist file
        /// </summary>
        public const int MSG_COMPONENT_COUNT = 1000;
        /// <summary>
        /// Drive specified has less space to install the products
        /// </summary>
        public const int MSG_OUT_OF_SPACE = 1001;
        /// <summary>
        /// Component installed successfully
        /// </summary>
        public const int MSG_COMPONENT_INSTALLED = 1001;
        
        /// <summary>
        /// Successfully transfered some files of the product to installation folder
        /// </summary>
        public const int MSG_FEATURE_TRANSFER_COMPLETE = 1005;
        /// <summary>
        /// MSG_UNEXPECTED_INSTALLATION_ERROR
        /// </summary>
        public const int MSG_UNEXPECTED_INSTALLATION_ERROR = 1099;
        /// <summary>
        /// MSG_REBOOT_REQUIRED
        /// </summary>
        public const int MSG_REBOOT_REQUIRED = 1201;
    }
}
