namespace Keysight.BenchVue.Common.Licensing
{
    /// <summary>
    /// Holds one licensed feature's details. Values are stored as passed, with no null checks, and
    /// never change after construction.
    /// </summary>
    public class AgtAppFeatureItem
    {
        private string _Name;
        private string _Version;
        private IAgtLicensedFeature _Feature;
        private string _LicenseText;
        private string _ErrorText;

        public AgtAppFeatureItem(string name, string version, IAgtLicensedFeature feature, string licenseText, string errorText)
        {
            _Name           = name;
            _Version        = version;
            _Feature        = feature;
            _LicenseText    = licenseText;
            _ErrorText      = errorText;
        }

        public string Name
        {
            get { return _Name; }
        }
        public string Version
        {
            get { return _Version; }
        }
        public IAgtLicensedFeature AgtAppFeature
        {
            get { return _Feature; }
        }
        /// <summary>
        /// Description returns the license text passed in, not a separate summary.
        /// </summary>
        public string Description
        {
            get { return _LicenseText; }
        }
        public string ErrorString
        {
            get { return _ErrorText; }
        }
    }
}
