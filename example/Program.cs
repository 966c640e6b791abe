using System;
using Keysight.BenchVue.Common.Licensing;

namespace Keysight.BenchVue.Common.Licensing.Example
{
    /// <summary>
    /// Example caller: makes an activation key for a feature, or reads one back
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: Example FEATURE [HOSTID]   (FEATURE: eFeature34830A, eFeature34832A, eFeature33503A, eFeature33503A_Distributor)");
                Console.WriteLine("       Example KEY");
                return 1;
            }

            ILicenseKeyManager oKeyManager = LicenseKeyManager.Instance;
            enumFeature feature;
            try
            {
                if (Enum.TryParse(args[0], out feature))
                {
                    string strKey = args.Length > 1 ? oKeyManager.GenerateKey(feature, args[1]) : oKeyManager.GenerateKey(feature);
                    Console.WriteLine(strKey);
                    return 0;
                }

                feature = oKeyManager.GetFeatureFromKey(args[0]);
                Console.WriteLine("GetFeatureFromKey:     " + feature);
                if (feature != enumFeature.eInvalid)
                {
                    Console.WriteLine("GetFeatureFromKeyFast: " + oKeyManager.GetFeatureFromKeyFast(args[0]));
                    if (feature == enumFeature.eFeature33503A_Distributor)
                    {
                        DateTime date = ((LicenseKeyManager)oKeyManager).GetDateFromKey(args[0]);
                        Console.WriteLine("GetDateFromKey:        " + date.ToString("yyyy-MM-dd"));
                    }
                }
                return 0;
            }
            catch (Exception oEx)
            {
                Console.WriteLine("Error: " + oEx.Message);
                return 1;
            }
        }
    }
}
