// Stand-in for Keysight's CCL licensing API (Keysight.Ccl.Licensing.Api.Full), which no package
// registry serves. AgilentLicenseEventArgs only carries an AgilentLicense and calls none of its
// members, so the stand-in has none.
namespace Keysight.Ccl.Licensing.Api.Full
{
    public class AgilentLicense
    {
    }
}
