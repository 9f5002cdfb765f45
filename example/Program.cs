using System;
using Brimeto.Csi.Licensing;

namespace Brimeto.Csi.Licensing.Example
{
    // Calls one LicenseManager call, picked by the first argument, and prints its result
    // or the exception that ended it.
    static class Program
    {
        static int Main(string[] args)
        {
            try
            {
                switch (args.Length > 0 ? args[0] : null)
                {
                    case "serial":
                        Console.WriteLine(LicenseManager.GetSerialNumber());
                        break;
                    case "import":
                        LicenseManager.ImportLicense(args[1], args.Length > 2 && args[2] == "overwrite");
                        Console.WriteLine("Licence imported.");
                        break;
                    case "online":
                        LicenseManager.LicenseOnline();
                        Console.WriteLine("Device licensed online.");
                        break;
                    case "fetch":
                        Console.WriteLine(LicenseManager.FetchLicenseOnline(args[1]));
                        break;
                    case "add":
                        ProductLicenseParams productLicenseParams = new ProductLicenseParams { UserName = args[1], Password = args[2], PartNumber = args[3] };
                        if (args.Length > 4)
                            LicenseManager.AddProductLicense(productLicenseParams, args[4]);
                        else
                            LicenseManager.AddProductLicense(productLicenseParams);
                        Console.WriteLine("Product licence added.");
                        break;
                    default:
                        Console.Error.WriteLine("usage: Example.exe serial | import FILE [overwrite] | online | fetch SERIAL | add USER PASSWORD PART [SERIAL]");
                        return 2;
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("{0}: {1}", ex.GetType().FullName, ex.Message);
                if (ex.InnerException != null)
                    Console.Error.WriteLine("  {0}", ex.InnerException.Message);
                return 1;
            }
        }
    }
}
