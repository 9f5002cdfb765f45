using System;
using System.Text;
using System.Net;
using System.Xml;
using System.IO;

namespace Brimeto.Csi.Licensing
{
    class LicenseWebServiceClient
    {
        #region Exception
        public class LicenseWebServiceException : ApplicationException
        {
            public LicenseWebServiceException(string message) : base(message)
            {
            }

            public LicenseWebServiceException(string message,
                                              Exception exception) :
                base(message, exception)
            {
            }
        }
        #endregion

        const string LIC_REQUEST_URL_BASE = "https://updates.vendor.example//download.php?";
        const string LIC_REQUEST_URL_CHECKSUM = LIC_REQUEST_URL_BASE + "checksum&file=license.xml&serial_no={0}";
        const string LIC_REQUEST_URL_XML = LIC_REQUEST_URL_BASE + "file=license.xml&serial_no={0}&offset=0&size={1}";        

		#region Added to fix CSCI-3430
        private const string FREE_LIC_REQUEST = "https://subscription.vendor.example/LicensingExt/api/v1/devices/{0}/optionallicenses";
		#endregion

        internal static string FetchLicenseXml(string serialNumber)
        {
            try
            {
                WebRequest webRequest = WebRequest.Create(String.Format(LIC_REQUEST_URL_CHECKSUM, serialNumber));
                webRequest.Timeout = 10000;

                Stream requestStream = webRequest.GetResponse().GetResponseStream();

                XmlDocument xmlResponse = new XmlDocument();
                xmlResponse.XmlResolver = null;
                xmlResponse.Load(requestStream);

                XmlNodeList sizeNodeList = xmlResponse.GetElementsByTagName("size");

                if(sizeNodeList.Count == 0)
                {
                    throw new LicenseWebServiceException("Invalid response format");
                }

                string size = sizeNodeList[0].InnerText;

                webRequest = WebRequest.Create(String.Format(LIC_REQUEST_URL_XML, serialNumber, size));
                Stream xmlStream = webRequest.GetResponse().GetResponseStream();
                StreamReader streamReader = new StreamReader(xmlStream);

                string xmlResponseStr = string.Empty;
                string ss = string.Empty;

                while (ss != null)
                {
                    ss = streamReader.ReadLine();
                    xmlResponseStr += ss;
                }

                return xmlResponseStr;
            }
            catch (LicenseWebServiceException)
            {
                throw;    //Exception is already verified, so just rethrow;
            }
            catch (Exception ex)
            {
                throw new LicenseWebServiceException("HTTP Request failed", ex);
            }
        }

		#region Added to fix CSCI-3430
        public static bool AddProductLicense(string username, string password, string partNumber,string serialnumber)
        {
            try
            {
                   
                        string strFreeLic = string.Format(FREE_LIC_REQUEST, serialnumber);
                    

                    HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(String.Format(strFreeLic, serialnumber));
                    webrequest.Method = "POST";
                    webrequest.Headers.Add("Auth-Provider", "brimeto_sso");
                    string authInfo = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(username + ":" + password));
                    webrequest.Headers["AUTHORIZATION"] = "Basic " + authInfo;
                    byte[] postData = Encoding.UTF8.GetBytes(String.Format("{{\"PartNumber\":\"{0}\"}}", partNumber));
                    webrequest.ContentType = "application/json";
                    webrequest.ContentLength = postData.Length;
                    webrequest.Accept = "application/xml";
                    Stream newStream = webrequest.GetRequestStream();
                    newStream.Write(postData, 0, postData.Length);
                    newStream.Close();
                    HttpWebResponse response = (HttpWebResponse)webrequest.GetResponse();
                    Stream xmlStream = response.GetResponseStream();

                    XmlDocument xmlResponse = new XmlDocument();
                    xmlResponse.XmlResolver = null;
                    xmlResponse.Load(xmlStream);

                    XmlNodeList sizeNodeList = xmlResponse.GetElementsByTagName("success");
                    if (sizeNodeList.Count != 0)
                    {
                        if (!sizeNodeList[0].InnerText.Equals("true", StringComparison.OrdinalIgnoreCase))
                        {
                            XmlNodeList errorMessageNode = xmlResponse.GetElementsByTagName("errormessage");
                            if (errorMessageNode.Count != 0)
                            {
                                throw new LicenseWebServiceException("Add Product license failed:" + errorMessageNode[0].InnerText);
                            }
                            else
                            {
                                throw new LicenseWebServiceException("Add Product license failed");
                            }

                        }
                    }
                    else
                    {
                        throw new LicenseWebServiceException("Add Product license failed:Invalid Response format");
                    }

                    return true;                                       
               
            }
            catch (LicenseWebServiceException)
            {
                throw;    //Exception is already verified, so just rethrow;
            }
            catch (Exception ex)
            {
                throw new LicenseWebServiceException("Add Product license failed", ex);
            }
        }
        #endregion
    }
}
