using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace Brimeto.Csi.Licensing
{
	static class Licensing
	{
		public class LicensingException : System.ApplicationException
		{
			public ErrorCodes ErrorCode = ErrorCodes.S_OK;
			public LicensingException(string message, ErrorCodes failureReason): base(message)
			{
				this.ErrorCode = failureReason;
			}
		}

		public enum ErrorCodes : int
		{
			S_OK = 0,
			E_FAIL = -2147467259,
			E_INVALIDARG = -2147024809,
			E_LICENSEFILE_NOTFOUND = -2147220991,
			E_LICENSEFILE_INVALID = -2147220990,
			E_LICENSEFILE_INVALIDSIGNATURE = -2147220989,
			E_LICENSEFILE_INVALIDSERIALNUMBER = -2147220988,
			E_LICENSINGDLL_REGISTRYKEYNOTFOUND = -2147220987,
			E_LICENSINGDLL_NOTFOUND = -2147220986,
			E_LICENSINGDLL_INVALID = -2147220985,
			E_LICENSINGFILE_EXISTS = -2147220984,
		}

		const int signaturelength = 64;

        [DllImport("trmlslic.dll", CharSet = CharSet.Unicode)]
        private static extern ErrorCodes
            GetDefaultLicenseFile(StringBuilder license,
            ref int licensesize);

        [DllImport("trmlslic.dll", CharSet = CharSet.Unicode)]
        private static extern ErrorCodes
            GetSerialNumber(StringBuilder serialnumber,
            ref int serialnumbersize);

		private static string GetLicenseFilePath()
		{
			string licensePath = null;
			try
			{
				licensePath = Registry.GetValue(REGISTRY_KEY_LIC_FILE_WIN32, REGISTRY_VALUE_LIC_FILE, string.Empty) as string;
				if(string.IsNullOrEmpty(licensePath))
				{
					licensePath = Registry.GetValue(REGISTRY_KEY_LIC_FILE_WIN64, REGISTRY_VALUE_LIC_FILE, string.Empty) as string;
				}

				if(string.IsNullOrEmpty(licensePath))
				{
					string licFilePath = Registry.GetValue(REGISTRY_KEY_LIC_DLL_WIN32, REGISTRY_VALUE_LIC_DLL, string.Empty) as string;
					if(string.IsNullOrEmpty(licFilePath))
					{
						licFilePath = Registry.GetValue(REGISTRY_KEY_LIC_DLL_WIN64, REGISTRY_VALUE_LIC_DLL, string.Empty) as string;
					}
					if (!string.IsNullOrEmpty(licFilePath))
					{
						FileInfo fi = new FileInfo(licFilePath);
						if (fi.Directory != null)
							licensePath = fi.Directory.FullName + "\\license.xml";
					}
				}
			}
			catch
			{
				// Not handled
				licensePath = null;
			}

			if(string.IsNullOrEmpty(licensePath))
			{
                licensePath = null;
            }

			return licensePath;
		}

        // Call the licensing DLL and returns the serial number.
        // This first validates the licensing DLL to make sure
        // it is not tampered with.
        public static string GetSerialNumber()
        {
            int serialnumberlength = 0;
            string serialnumber = null;
            IntPtr hModule = IntPtr.Zero;

            hModule = LoadLicensingDLL();
            if (hModule == IntPtr.Zero)
            {
                throw new LicensingException("Error", ErrorCodes.E_LICENSINGDLL_INVALID);
            }

            IntPtr prc = GetProcAddress(hModule, "GetSerialNumber");
            if (prc == IntPtr.Zero)
            {
                throw new LicensingException("Error", ErrorCodes.E_LICENSINGDLL_INVALID);
            }

            ErrorCodes ec = GetSerialNumber(null, ref serialnumberlength);
            if (ec == ErrorCodes.S_OK)
            {
                StringBuilder sb = new StringBuilder(serialnumberlength);
                GetSerialNumber(sb, ref serialnumberlength);
                serialnumber = sb.ToString();
                FreeLibrary(hModule);
            }
            else
            {
                FreeLibrary(hModule);
				throw new LicensingException("Error", ec);
			}

            return serialnumber;
        }

		private static string licensingDllPath = null;

		private static IntPtr LoadLicensingDLL()
		{
			IntPtr hModule = IntPtr.Zero;

			if (licensingDllPath != null)
				hModule = LoadLibrary(licensingDllPath);
			else
				hModule = ValidateAndLoadLicensingDLL();

			return hModule;
		}

		[DllImport("kernel32.dll", SetLastError = true, EntryPoint = "LoadLibrary")]
		static extern IntPtr LoadLibraryPC(string dllname);

		[DllImport("coredll.dll", SetLastError = true, EntryPoint = "LoadLibrary")]
		static extern IntPtr LoadLibraryCE(string dllname);

		[DllImport("kernel32.dll", SetLastError = true, EntryPoint="GetProcAddress")]
		static extern IntPtr GetProcAddressPC(IntPtr hModule, string procname);
		[DllImport("coredll.dll", SetLastError = true, EntryPoint = "GetProcAddress")]
		static extern IntPtr GetProcAddressCE(IntPtr hModule, string procname);

		[DllImport("kernel32.dll", SetLastError = true, EntryPoint = "FreeLibrary")]
		static extern bool FreeLibraryPC(IntPtr dll);

		[DllImport("coredll.dll", SetLastError = true, EntryPoint = "FreeLibrary")]
		static extern bool FreeLibraryCE(IntPtr dll);

		static IntPtr LoadLibrary(string dllname)
		{
			bool isWinCE = (Environment.OSVersion.Platform == PlatformID.WinCE);
			if (!isWinCE)
			{
				return LoadLibraryPC(dllname);
			}
			else
			{
				return LoadLibraryCE(dllname);
			}
		}

		static IntPtr GetProcAddress(IntPtr hModule, string procname)
		{
			bool isWinCE = (Environment.OSVersion.Platform == PlatformID.WinCE);
			if (!isWinCE)
			{
				return GetProcAddressPC(hModule, procname);
			}
			else
			{
				return GetProcAddressCE(hModule, procname);
			}
		}

		static bool FreeLibrary(IntPtr dll)
		{
			bool isWinCE = (Environment.OSVersion.Platform == PlatformID.WinCE);
			if (!isWinCE)
			{
				return FreeLibraryPC(dll);
			}
			else
			{
				return FreeLibraryCE(dll);
			}
		}

		private const string REGISTRY_KEY_LIC_DLL_WIN32 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Brimeto Mobile\Activation";
		private const string REGISTRY_KEY_LIC_DLL_WIN64 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Brimeto Mobile\Activation";
		private const string REGISTRY_VALUE_LIC_DLL = "Dll";
		private const string REGISTRY_KEY_LIC_FILE_WIN32 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Brimeto Mobile\Files";
		private const string REGISTRY_KEY_LIC_FILE_WIN64 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Brimeto Mobile\Files";
		private const string REGISTRY_VALUE_LIC_FILE = "License";


		private static IntPtr ValidateAndLoadLicensingDLL()
		{
			string dllpath;
			try
			{
				dllpath = Registry.GetValue(REGISTRY_KEY_LIC_DLL_WIN32, REGISTRY_VALUE_LIC_DLL, string.Empty) as string;
				if (dllpath == null)
					dllpath = Registry.GetValue(REGISTRY_KEY_LIC_DLL_WIN64, REGISTRY_VALUE_LIC_DLL, string.Empty) as string;
			}
			catch
			{
				dllpath = null;
			}

			if (string.IsNullOrEmpty(dllpath))
			{
				throw new LicensingException("Licensing DLL registry key was not found.", ErrorCodes.E_LICENSINGDLL_REGISTRYKEYNOTFOUND);
			}

			if (!System.IO.File.Exists(dllpath))
			{
				throw new LicensingException("Licensing DLL was not found.", ErrorCodes.E_LICENSINGDLL_NOTFOUND);
			}

			byte[] buffer = ReadAllBytes(dllpath);

			if (buffer.Length < signaturelength)
			{
				throw new LicensingException("Licensing DLL is invalid - too small.", ErrorCodes.E_LICENSINGDLL_INVALID);
			}
			{
				// Extract buffer... exclude signature
				byte[] buffercopy = new byte[buffer.Length - signaturelength];
				Array.Copy(buffer, 0, buffercopy, 0, buffercopy.Length);

				// Extract signature
				byte[] signature = new byte[signaturelength];
				Array.Copy(buffer, buffer.Length - signaturelength, signature, 0, signaturelength);

				// Create MemoryStream with length and readonly parameters...
				using (MemoryStream ms = new MemoryStream(buffercopy, 0, buffercopy.Length, false, true))
				{
					SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
					// Calculate SHA-1 hash of the DLL content without the signature
					byte[] hash = sha1.ComputeHash(ms.GetBuffer());

					// Import the public key
					RSACryptoServiceProvider pk = new RSACryptoServiceProvider();
					pk.ImportCspBlob(publicblob);
					// Compare hash match
					if (!pk.VerifyHash(hash, CryptoConfig.MapNameToOID("SHA1"), signature))
					{
						throw new LicensingException("Licensing DLL is invalid - invalid signature.", ErrorCodes.E_LICENSINGDLL_INVALID);
					}
				}
			}

			IntPtr hModule = LoadLibrary(dllpath);

			if (hModule == IntPtr.Zero)
			{
				throw new LicensingException("Error", ErrorCodes.E_LICENSINGDLL_INVALID);
			}

			licensingDllPath = dllpath;
			return hModule;
		}

		public static byte[] ReadAllBytes(string path)
		{
			byte[] buffer;

			using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				long totalBytesToRead = fs.Length;
				buffer = new byte[totalBytesToRead];
				int offset = 0;
				while (totalBytesToRead > 0)
				{
					int bytesRead = fs.Read(buffer, offset, (int)totalBytesToRead);
					offset += bytesRead;
					totalBytesToRead -= bytesRead;
				}
			}

			return buffer;
		}

		internal static void ImportLicense(string filePath, bool overWrite)
		{
            if (!overWrite && File.Exists(GetLicenseFilePath()))
            {
                throw new LicensingException("Error", ErrorCodes.E_LICENSINGFILE_EXISTS);
            }

			if (filePath == null)
				throw new LicensingException("Unable to fine the license filePath",ErrorCodes.E_INVALIDARG);

			File.Copy(filePath, GetLicenseFilePath(),true);
		}
		internal static void CreateLicenseXml(string licenseXml)
		{
			if (licenseXml == null)
                throw new LicensingException("Error", ErrorCodes.E_INVALIDARG);

            string licensePath = GetLicenseFilePath();
			if (licensePath == null)
				throw new LicensingException("Unable to fine the license filePath", ErrorCodes.E_INVALIDARG);


			FileStream fs = File.Create(licensePath);
			fs.Write(Encoding.ASCII.GetBytes(licenseXml), 0, Encoding.ASCII.GetByteCount(licenseXml));
			fs.Close();
		}

		// Public key blob used to verify the licensing DLL signature (placeholder)
		static byte[] publicblob =
			{
		0x00
			};

	}
}
