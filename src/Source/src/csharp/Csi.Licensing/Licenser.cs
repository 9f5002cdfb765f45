using System.Security.Cryptography;

namespace Brimeto.Csi.Licensing
{
    class Licenser
    {
        public void ImportLicense(string filePath, bool overWrite)
        {
            Licensing.ImportLicense(filePath,overWrite);
        }
        public void LicenseOnline()
        {
            string licenseXml = LicenseWebServiceClient.FetchLicenseXml(Licensing.GetSerialNumber());
            Licensing.CreateLicenseXml(licenseXml);
        }

        public string FetchLicenseOnline(string guid)
        {
            return LicenseWebServiceClient.FetchLicenseXml(guid);
        }

        #region Added to fix CSCI-3430
        internal void AddProductLicense(ProductLicenseParams productLicenseParams)
        {
            LicenseWebServiceClient.AddProductLicense(productLicenseParams.UserName, productLicenseParams.Password, productLicenseParams.PartNumber, 
                 Licensing.GetSerialNumber());
        }
		#endregion

        public void AddProductLicense(ProductLicenseParams productLicenseParams, string guid)
        {
            LicenseWebServiceClient.AddProductLicense(productLicenseParams.UserName, productLicenseParams.Password, productLicenseParams.PartNumber,
                 guid);
        }
    }
}
