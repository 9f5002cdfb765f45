using System;
using Brimeto.Csi.Common;
using System.IO;

namespace Brimeto.Csi.Licensing
{
    public static class LicenseManager
    {
        public static string GetSerialNumber()
        {
            SerialProvider mgr = new SerialProvider();
            return mgr.SerialNumber;
        }

        public static IAsyncResult BeginGetSerialNumber(AsyncCallback callBack, object state)
        {
            return AsyncHelper.BeginMethod<string>(() => GetSerialNumber(), callBack, state);
        }

        public static IAsyncResult BeginGetSerialNumber(AsyncCallback callBack)
        {
            return AsyncHelper.BeginMethod<string>(() => GetSerialNumber(), callBack, null);
        }

        public static string EndGetSerialNumber(IAsyncResult asyncResult)
        {
            return AsyncHelper.EndMethod<string>(asyncResult);
        }

        public static void ImportLicense(string filePath, bool overWrite)
        {
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            if (filePath == string.Empty)
                throw new ArgumentException("Parameter guid must not be an empty string", "filePath");

            if (!File.Exists(filePath))
                throw new IOException(string.Format("File {0} does not exist.", filePath));

            Licenser mgr = new Licenser();
            mgr.ImportLicense(filePath, overWrite);

        }

        public static IAsyncResult BeginImportLicense(string filePath, bool overWrite, AsyncCallback callBack, object state)
        {
            return AsyncHelper.BeginMethod<string, bool>(LicenseManager.ImportLicense, filePath, overWrite, callBack, state);
        }

        public static IAsyncResult BeginImportLicense(string filePath, bool overWrite, AsyncCallback callBack)
        {
            return AsyncHelper.BeginMethod<string, bool>(LicenseManager.ImportLicense, filePath, overWrite, callBack, null);
        }

        public static void EndImportLicense(IAsyncResult asyncResult)
        {
            AsyncHelper.EndMethod(asyncResult);
        }

        public static void LicenseOnline()
        {
            Licenser mgr = new Licenser();
            mgr.LicenseOnline();
        }

        public static IAsyncResult BeginLicenseOnline(AsyncCallback callBack, object state)
        {
            return AsyncHelper.BeginMethod(() => LicenseOnline(), callBack, state);
        }

        public static IAsyncResult BeginLicenseOnline(AsyncCallback callBack)
        {
            return AsyncHelper.BeginMethod(() => LicenseOnline(), callBack, null);
        }

        public static void EndLicenseOnline(IAsyncResult asyncResult)
        {
            AsyncHelper.EndMethod(asyncResult);
        }

        public static string FetchLicenseOnline(string guid)
        {
            if (guid == null)
                throw new ArgumentNullException("guid");

            if (guid == string.Empty)
                throw new ArgumentException("Parameter guid must not be an empty string", "guid");

            Licenser mgr = new Licenser();
            return mgr.FetchLicenseOnline(guid);
        }

        #region Added to fix CSCI-3430
        public static IAsyncResult BeginFetchLicenseOnline(string guid, AsyncCallback callBack, object state)
        {
            return AsyncHelper.BeginMethod<string, string>(LicenseManager.FetchLicenseOnline, guid, callBack, state);
        }

        public static IAsyncResult BeginFetchLicenseOnline(string guid, AsyncCallback callBack)
        {
            return AsyncHelper.BeginMethod<string, string>(LicenseManager.FetchLicenseOnline, guid, callBack, null);
        }

        public static string EndFetchLicenseOnline(IAsyncResult asyncResult)
        {
            return AsyncHelper.EndMethod<string>(asyncResult);
        }

        public static void AddProductLicense(ProductLicenseParams productLicenseParams)
        {
            Licenser mgr = new Licenser();
            mgr.AddProductLicense(productLicenseParams);
        }
        #endregion

        public static void AddProductLicense(ProductLicenseParams productLicenseParams, string guid)
        {
            if (guid == null)
                throw new ArgumentNullException("guid");

            if (guid == string.Empty)
                throw new ArgumentException("Parameter guid must not be an empty string", "guid");

            Licenser mgr = new Licenser();
            mgr.AddProductLicense(productLicenseParams, guid);
        }

        public static IAsyncResult BeginAddProductLicense(ProductLicenseParams productLicenseParams, string guid, AsyncCallback callBack, object state)
        {
            return AsyncHelper.BeginMethod<ProductLicenseParams, string>(AddProductLicense, productLicenseParams, guid, callBack, state);
        }

        public static IAsyncResult BeginAddProductLicense(ProductLicenseParams productLicenseParams, string guid, AsyncCallback callBack)
        {
            return BeginAddProductLicense(productLicenseParams, guid, callBack, null);
        }

        public static IAsyncResult BeginAddProductLicense(ProductLicenseParams productLicenseParams, AsyncCallback callBack, object state)
        {
            return AsyncHelper.BeginMethod<ProductLicenseParams>(AddProductLicense, productLicenseParams, callBack, state);
        }

        public static IAsyncResult BeginAddProductLicense(ProductLicenseParams productLicenseParams, AsyncCallback callBack)
        {
            return BeginAddProductLicense(productLicenseParams, callBack, null);
        }

        public static void EndAddProductLicense(IAsyncResult asyncResult)
        {
            AsyncHelper.EndMethod(asyncResult);
        }
    }
}
