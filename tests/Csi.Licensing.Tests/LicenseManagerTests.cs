using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using Xunit;

// The registry is machine-wide: the tests that write the device's entries run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brimeto.Csi.Licensing.Tests
{
    // Starts the licence-server stand-in of stubs/ and makes it the library's proxy.
    public sealed class LicenceServerStandIn : IDisposable
    {
        const int Port = 8731;
        readonly Process server;

        public LicenceServerStandIn()
        {
            string script = Path.Combine(LicenseManagerTests.Stubs, "licence_server.py");
            server = Process.Start(new ProcessStartInfo("python3", string.Format("\"{0}\" {1}", script, Port)) { UseShellExecute = false });
            for (int tries = 1; ; tries++)
            {
                try
                {
                    new TcpClient("127.0.0.1", Port).Close();
                    break;
                }
                catch (SocketException) when (tries < 50)
                {
                    Thread.Sleep(100);
                }
            }
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", Port);
        }

        public void Dispose()
        {
            server.Kill();
        }
    }

    public class LicenseManagerTests : IClassFixture<LicenceServerStandIn>, IDisposable
    {
        internal static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs"));
        const string DeviceKey = @"SOFTWARE\Brimeto Mobile";
        readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        readonly ProductLicenseParams product = new ProductLicenseParams { UserName = "u", Password = "p", PartNumber = "PN-1" };

        // Writes a value of the device's entries, as its installer would.
        static void SetDeviceValue(string key, string name, string value)
        {
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + DeviceKey + @"\" + key, name, value);
        }

        string WriteFile(string name, string text)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        static void AssertLicensingError(Licensing.ErrorCodes expected, Action call)
        {
            Assert.Equal(expected, Assert.Throws<Licensing.LicensingException>(call).ErrorCode);
        }

        static void AssertRefusedByLicenceServer(string message, Action call)
        {
            LicenseWebServiceClient.LicenseWebServiceException ex = Assert.Throws<LicenseWebServiceClient.LicenseWebServiceException>(call);
            Assert.Equal(message, ex.Message);
            Assert.Equal(WebExceptionStatus.ProtocolError, Assert.IsType<WebException>(ex.InnerException).Status);
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(DeviceKey, false);
            Directory.Delete(folder, true);
        }

        [Theory]
        [InlineData(null, Licensing.ErrorCodes.E_LICENSINGDLL_REGISTRYKEYNOTFOUND)]
        [InlineData("missing.dll", Licensing.ErrorCodes.E_LICENSINGDLL_NOTFOUND)]
        [InlineData("small.dll", Licensing.ErrorCodes.E_LICENSINGDLL_INVALID)]
        public void GetSerialNumber_RefusesALicensingDllThatIsNotThereOrTooSmall(string dll, object expected)
        {
            WriteFile("small.dll", new string('x', 63));
            if (dll != null)
                SetDeviceValue("Activation", "Dll", Path.Combine(folder, dll));

            AssertLicensingError((Licensing.ErrorCodes)expected, () => LicenseManager.GetSerialNumber());
            AssertLicensingError((Licensing.ErrorCodes)expected, () => LicenseManager.EndGetSerialNumber(LicenseManager.BeginGetSerialNumber(null)));
        }

        [Fact]
        public void GetSerialNumber_EndsAtTheSignatureCheckOfAnUnsignedDll()
        {
            SetDeviceValue("Activation", "Dll", Path.Combine(Stubs, "trmlslic.dll"));

            // Past the registry, file and size checks: the placeholder public key refuses it.
            Exception plain = Assert.ThrowsAny<Exception>(() => LicenseManager.GetSerialNumber());
            Assert.IsNotType<Licensing.LicensingException>(plain);
            Exception ended = Assert.ThrowsAny<Exception>(() => LicenseManager.EndGetSerialNumber(LicenseManager.BeginGetSerialNumber(null)));
            Assert.Equal(plain.GetType(), ended.GetType());
        }

        [Fact]
        public void ImportLicense_CopiesTheFileAndReplacesALicenceOnlyWhenAskedTo()
        {
            string license = Path.Combine(folder, "license.xml");
            SetDeviceValue("Files", "License", license);

            LicenseManager.ImportLicense(WriteFile("first.xml", "<license>1</license>"), false);
            Assert.Equal("<license>1</license>", File.ReadAllText(license));

            string second = WriteFile("second.xml", "<license>2</license>");
            AssertLicensingError(Licensing.ErrorCodes.E_LICENSINGFILE_EXISTS, () => LicenseManager.ImportLicense(second, false));
            Assert.Equal("<license>1</license>", File.ReadAllText(license));

            ManualResetEvent called = new ManualResetEvent(false);
            IAsyncResult result = LicenseManager.BeginImportLicense(second, true, r => called.Set(), "state");
            LicenseManager.EndImportLicense(result);
            Assert.True(called.WaitOne(10000));
            Assert.Equal("state", result.AsyncState);
            Assert.Equal("<license>2</license>", File.ReadAllText(license));
        }

        [Theory]
        [InlineData(null, typeof(ArgumentNullException))]
        [InlineData("", typeof(ArgumentException))]
        [InlineData("no-such-licence.xml", typeof(IOException))]
        public void ImportLicense_RefusesAMissingFile(string filePath, Type expected)
        {
            Assert.Throws(expected, () => LicenseManager.ImportLicense(filePath, true));
        }

        [Fact]
        public void LicenseOnline_EndsAtTheSerialNumberBeforeAnyRequest()
        {
            AssertLicensingError(Licensing.ErrorCodes.E_LICENSINGDLL_REGISTRYKEYNOTFOUND, () => LicenseManager.LicenseOnline());
            AssertLicensingError(Licensing.ErrorCodes.E_LICENSINGDLL_REGISTRYKEYNOTFOUND, () => LicenseManager.EndLicenseOnline(LicenseManager.BeginLicenseOnline(null)));
        }

        [Fact]
        public void FetchLicenseOnline_IsRefusedByTheLicenceServer()
        {
            AssertRefusedByLicenceServer("HTTP Request failed", () => LicenseManager.FetchLicenseOnline("SN-1"));
            AssertRefusedByLicenceServer("HTTP Request failed", () => LicenseManager.EndFetchLicenseOnline(LicenseManager.BeginFetchLicenseOnline("SN-1", null)));
        }

        [Theory]
        [InlineData(null, typeof(ArgumentNullException))]
        [InlineData("", typeof(ArgumentException))]
        public void FetchLicenseOnline_RefusesAnEmptySerial(string guid, Type expected)
        {
            Assert.Throws(expected, () => LicenseManager.FetchLicenseOnline(guid));
        }

        [Fact]
        public void AddProductLicense_ForASerialIsRefusedByTheLicensingServer()
        {
            AssertRefusedByLicenceServer("Add Product license failed", () => LicenseManager.AddProductLicense(product, "SN-1"));
            AssertRefusedByLicenceServer("Add Product license failed", () => LicenseManager.EndAddProductLicense(LicenseManager.BeginAddProductLicense(product, "SN-1", null)));
        }

        [Fact]
        public void AddProductLicense_ForThisDeviceEndsAtTheSerialNumber()
        {
            AssertLicensingError(Licensing.ErrorCodes.E_LICENSINGDLL_REGISTRYKEYNOTFOUND, () => LicenseManager.AddProductLicense(product));
            AssertLicensingError(Licensing.ErrorCodes.E_LICENSINGDLL_REGISTRYKEYNOTFOUND, () => LicenseManager.EndAddProductLicense(LicenseManager.BeginAddProductLicense(product, null)));
        }
    }
}
