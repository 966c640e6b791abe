namespace Keysight.BenchVue.Common.Licensing
{
    /// <summary>
    /// Enum for the Feautures supported in the product
    /// </summary>
    public enum enumFeature
    {
        /// <summary>
        /// Values are explicit, so renumbering changes the meaning of any stored or compared
        /// number.
        /// </summary>
        eFeature34830A = 0,
        eFeature34832A = 1,
        eFeature33503A = 2,
        eFeature33503A_Distributor = 3,
        /// <summary>
        /// eInvalid takes the implicit value 4, one past the last feature.
        /// </summary>
        eInvalid
    }

    /// <summary>
    /// Enum for Installlation Status of the Key 
    /// </summary>
    public enum enumKeyInstallStatus
    {
        /// <summary>
        /// eKeyInvalid takes the implicit value 0, the enum's default.
        /// </summary>
        eKeyInvalid,
        eFeatureDuplicate,
        eKeyInstalled
    }

    /// <summary>
    /// Enumeration for the evaluation State
    /// </summary>
    public enum enumPCLicenseStatus
    {
        /// <summary>
        /// An enum's default is 0, so an unassigned status reads as eLicenseFull; eNotDefined must
        /// be assigned explicitly.
        /// </summary>
        eNotDefined = -1,  //Used for intialization, not a valid state
        eLicenseFull = 0,
        eLicenseEvaluation = 1,
        eLicenseNone = 2,
        eFree = 3
    }

    public interface ILicenseKeyManager
    {
        /// <summary>
        /// Function to Generate a Key
        /// </summary>
        /// <param name="feature">Feature</param>
        /// <returns>Activation Key string</returns>
        string GenerateKey(enumFeature feature);

        /// <summary>
        /// Function to Generate a Key
        /// </summary>
        /// <param name="feature">Feature</param>
        /// <param name="strHostID">hostID</param>
        /// <returns>Activation Key string</returns>
        string GenerateKey(enumFeature feature, string strHostID);

        /// <summary>
        /// Get the Feature from the Key
        /// </summary>
        /// <param name="key">The Activation Key</param>
        /// <returns>Key will return only valid feature</returns>
        enumFeature GetFeatureFromKey(string key);
        
        /// <summary>
        /// Get the Feature from the Key.
        /// Fast because it does not validate the HostId
        /// </summary>
        /// <param name="key">The Activation Key</param>
        /// <returns>Key will return only valid feature</returns>
        enumFeature GetFeatureFromKeyFast(string key);
    }
}
