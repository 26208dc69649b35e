/*
 * Reads registration values from the current user's registry, writes them as an indented UTF-8 XML
 * document, and submits that document through the SOAP client. Main parses the flags, calls
 * CreateRegistrationXML, optionally prints verboseData, then calls InternetRegister. verboseData
 * is shared static state that only CreateRegistrationXML fills, so the verbose print is only
 * meaningful after the XML has been built. Both worker methods catch their own exceptions and
 * write the message to the console instead of throwing.
 */
namespace Registration
{
    using System;
    using global::Registration.com.teltatix.webservices;
    using System.Text;
    using Microsoft.Win32;
    using System.Xml;
    using System.IO;

    class Registration
    {
        /// <summary>
        /// Collects one "column = value" line per field written; it is never cleared, so every call
        /// to CreateRegistrationXML appends more lines.
        /// </summary>
        static StringBuilder verboseData = new StringBuilder();

        /// <summary>
        /// Always returns true without contacting the service, so the -ConnectionTest flag always
        /// prints "success".
        /// </summary>
        public static bool ConnectionTest()
        {
            return true;
        }

        /// <summary>
        /// Returns true once SubmitRegData returns without throwing, whatever text the service
        /// sends back; that text ends up in errorMessage. On an exception it returns false.
        /// </summary>
        public static bool InternetRegister(string registrationInfo, out string errorMessage)
        {
            // The out parameter must be assigned before any path can return, including the catch
            // path.
            errorMessage = string.Empty;

            bool ret = false;

            try
            {
                ActRegServices actRegServices = new ActRegServices();
                CSLACredentials cslaCredentials = new CSLACredentials();
                cslaCredentials.UserName = "ActFeed";
                cslaCredentials.Password = "YOUR_PASSWORD";
                // The proxy sends this object as a SOAP header because its field is named in the
                // SoapHeaderAttribute on SubmitRegData.
                actRegServices.CSLACredentialsValue = cslaCredentials;

                // The serial number argument is sent as an empty string.
                errorMessage = actRegServices.SubmitRegData(registrationInfo, String.Empty);

                ret = true;
            }
            catch (Exception ex)
            {
                // if there was a problem registering online, it doesn't matter
                // still register but show an error message
                Console.WriteLine(ex.Message + " " + errorMessage);
            }

            return ret;
        }

        public static string CreateRegistrationXML(string strProduct)
        {
            string ret = "";

            try
            {
                // get the registry data
                string subKey = "software\\ACT Link for " + strProduct + "\\RegistrationData";

                // CreateSubKey opens the key or creates it, so a missing key gives an empty key
                // whose GetValue calls return null, which produces empty Field elements.
                RegistryKey hInstalledKeys = Registry.CurrentUser.CreateSubKey(subKey);

                // This array and arrFields are parallel: the column at index i reads the registry
                // value named at index i. For example, "Address1" reads "address", and both
                // "Phone" and "@Phone" read "phone".
                string[] arrColumns = new string[]{"Company", "Address2", "Address1", "City", 
																					"Country", "Phone", "Fax", "LastName", "StateProvince", "FirstName", 
																					"ZipPostalCode", "Email", "SecurityCode", "ActivationCode", 
																					"@Industry", "@Upgrade", "@Device", "@Phone", 
																					"@Which_Accounting", "@Volume_Licensing", "@Support_Plan"};

                string[] arrFields = new string[] {"company", "address2", "address", "city",
																					"country", "phone", "fax", "last name", "state", "first name", 
																					"postal code", "email", "security code", "activation code",
																					"industry", "upgrade", "device", "phone", 
																					"which accounting", "volume licensing", "support plan"};

                // 40 KB is only the starting capacity; the stream grows if the document is larger.
                MemoryStream ms = new MemoryStream(40 * 1024);
                ms.Seek(0, System.IO.SeekOrigin.Begin);

                Encoding objEncodingUTF8 = Encoding.UTF8;

                XmlTextWriter xw = new XmlTextWriter(ms, objEncodingUTF8);
                xw.Formatting = Formatting.Indented;

                xw.WriteStartDocument();
                xw.WriteStartElement("EndUser");
                xw.WriteAttributeString("version", "1.0");

                foreach (string column in arrColumns)
                {
                    if ((column == null))
                        continue;

                    // Both arrays have 21 entries, so this check passes and every column is
                    // written.
                    if (arrFields.Length >= arrColumns.Length)
                    {
                        // IndexOf returns the first match; the column names are distinct, so this
                        // gives the column's own position.
                        string strField = arrFields[Array.IndexOf(arrColumns, column)];
                        if ((strField == null))
                            continue;

                        object strValue = hInstalledKeys.GetValue(strField);

                        // The registry value for "device" is always replaced by this fixed string.
                        if( strField == "device" )
                        {
                            strValue = "ACT! Link For Pocket PC 2.0";
                        }

                        string strFieldValue = string.Empty;
                        if (strValue != null)
                            strFieldValue = strValue.ToString();

                        xw.WriteStartElement("Field");
                        xw.WriteAttributeString("Column", column);

                        verboseData.Append(column + " = " + strFieldValue + "\n");

                        // This Unicode-to-UTF-8 round trip gives back the same characters for
                        // well-formed strings; lone surrogates become the replacement character.
                        byte[] rgb = System.Text.Encoding.Unicode.GetBytes(strFieldValue);
                        rgb = System.Text.Encoding.Convert(System.Text.Encoding.Unicode, System.Text.Encoding.UTF8, rgb);
                        char[] x = objEncodingUTF8.GetChars(rgb);

                        // XmlTextWriter doesn't like it when we write single characters that are illegal
                        // as UTF-8 encoded characters
                        foreach (char c in x)
                        {
                            // Every character, even a plain letter, is written as a numeric
                            // entity, so "A" becomes &#x41;.
                            xw.WriteCharEntity(c);																	
                        }
												
                        xw.WriteEndElement();
                    }
                }

                xw.WriteEndElement();

                // Flush pushes the writer's buffered output into ms before it is read back.
                xw.Flush();

                // The stream must be rewound to the start; otherwise ReadToEnd returns an empty
                // string.
                ms.Position = 0;
                {
                    // StreamReader detects the UTF-8 byte order mark the writer emitted and leaves
                    // it out of the returned string.
                    StreamReader sr = new StreamReader(ms);
                    ret = sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                // If a failure happens before the read-back, the method returns an empty string.
                Console.WriteLine(ex.Message);
            }

            return ret;
        }

        [STAThread]
        static void Main(string[] args)
        {
            bool fVerbose = false;

            // The product name picks the registry subkey; "-PDesk" would change it to "Desk".
            string strProduct = "Palm"; 

            try
            {
                // parse the command line
                foreach (string arg in args)
                {
                    // -V for verbose
                    if (arg.StartsWith("-V"))
                    {
                        fVerbose = true;
                    }
                    else if (arg.StartsWith("-v"))
                    {
                        fVerbose = true;
                    }
                    
                    // -P for product
                    if (arg.StartsWith("-P"))
                    {
                        // Substring(2) removes the two-character flag, so a bare "-P" gives an
                        // empty product name. A later -P argument overrides an earlier one.
                        strProduct = arg.Substring(2);
                    }
                    else if (arg.StartsWith("-p"))
                    {
                        strProduct = arg.Substring(2);
                    }

                    // if you just need to test the managed registration code, call it with this argument.
                    if (arg.StartsWith("-ConnectionTest"))
                    {
                        if ( ConnectionTest() )
                        {
                            System.Console.WriteLine("success");
                        }
                        else
                        {
                            System.Console.WriteLine("failure");
                        }

                        // The test flag ends the program at once, before any XML is built, even if
                        // other flags came earlier.
                        return;
                    }
                }
            }
            catch
            {
            }

            {
				{
					string strErrorMessage;

					// This call must come before the verbose print, because it is what fills
					// verboseData.
					string xml = CreateRegistrationXML(strProduct);

					if (fVerbose)
						Console.Write(verboseData.ToString());

					// The XML is submitted even when it is empty after a failure in
					// CreateRegistrationXML.
					bool fRegisterOnline = InternetRegister(xml, out strErrorMessage);
				}
            }
        }
    }
}
