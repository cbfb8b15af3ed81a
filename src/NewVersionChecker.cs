using System;
using System.Xml;

namespace ASCOM.PyxisLE_ASCOM
{
    /// <summary>
    /// This class will check the vendor website to see if there is a newer version of the software available
    /// </summary>
    public static class NewVersionChecker
    {

        /// <summary>
        /// This enum will allow us to check for only the products we need
        /// </summary>
        public enum ProductType
        {
            PyxisLE
        }

        /// <summary>
        /// Stays empty until a "url" element is read, and the empty value is what makes the check
        /// fail.
        /// </summary>
        private static string _url = "";
        /// <summary>
        /// Starts as version 0.0, so comparing before a successful check never reports a newer
        /// version.
        /// </summary>
        private static Version _LatestVersionNumber = new Version();
        private static bool _NewerVersionAvailable = false;


        /// <summary>
        /// Shows whether a newer version is available
        /// </summary>
        public static bool NewerVersionAvailable
        {
            get { return _NewerVersionAvailable; }
        }


        /// <summary>
        /// This is the URL to the latest version on the vendor website
        /// </summary>
        public static string NewerVersionURL
        {
            get { return _url; }
        }


        /// <summary>
        /// The latest version number
        /// </summary>
        public static string NewerVersionNumber
        {
            get { return _LatestVersionNumber.ToString(); }
        }


        /// <summary>
        /// Checks for the latest version of software via an online XML file
        /// </summary>
        /// <param name="Product">The product to check</param>
        public static bool CheckLatestVerisonNumber(ProductType Product)
        {
            XmlTextReader textReader = null;

            try
            {
                //The XML file to check the latest version number holding the software page URL and version number
                string uri = "http://www.vendor-updates.example/astronomy/software/download/ascom/CurrentAppVersion.xml";

                bool foundProduct = false;

                //Open the XML text reader
                textReader = new XmlTextReader(uri);
                // Ignoring the DTD keeps a DOCTYPE in the downloaded file from being processed
                // instead of making the read fail.
                textReader.DtdProcessing = DtdProcessing.Ignore;

                // Skips the declaration, comments and whitespace so the first check sees the root
                // element; any other root name falls through and the method returns false.
                textReader.MoveToContent();

                string name = "";
                if ((textReader.NodeType == XmlNodeType.Element) && (textReader.Name == "versionGetter"))
                {
                    while (textReader.Read())
                    {
                        //Search for the product in the XML file
                        if (textReader.NodeType == XmlNodeType.Element && textReader.Name == Product.ToString())
                        {
                            foundProduct = true;
                            break;
                        }
                    }

                    //Once we've found the product we can retrieve the version number and url for the software page
                    if (foundProduct)
                    {
                        while (textReader.Read() && !(textReader.NodeType == XmlNodeType.EndElement && textReader.Name == Product.ToString()))
                        {

                            //Mark the node
                            if (textReader.NodeType == XmlNodeType.Element)
                            {
                                // Remembers the most recent element name so the text node that
                                // follows can be matched to it; text under any other element is
                                // ignored.
                                name = textReader.Name;
                            }
                            else if (textReader.NodeType == XmlNodeType.Text && textReader.HasValue)
                            {
                                //For that node, get the version number and product web page URL
                                switch (name)
                                {
                                    case "version":
                                        // Throws FormatException or ArgumentException when the
                                        // text is not a dotted version such as "1.2.3"; the
                                        // exception reaches the caller through the rethrow below.
                                        _LatestVersionNumber = new Version(textReader.Value);
                                        break;
                                    case "url":
                                        _url = textReader.Value;
                                        break;
                                }
                            }
                        }

                        //Check to make sure we have a version number and url
                        if (_LatestVersionNumber != null && _url != "")
                            return true;
                        else
                            return false;
                    }
                    else
                    {   //If we can't find an entry for this product fail 
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (textReader != null)
                    textReader.Close();
            }
            // Reached only when the root element is not "versionGetter".
            return false;
        }

        
        /// <summary>
        /// Checks whether the version number passed in is smaller than the latest version
        /// number found on the update server.
        /// </summary>
        internal static void CompareToLatestVersion(Version CurrentVersionNumber)
        {
            //If passed in version number is smaller than server version number
            //then set internal variable to newer version available
            if (CurrentVersionNumber.CompareTo(_LatestVersionNumber) < 0)
            {
                // The flag is only ever set and never cleared, so once a newer version is seen it
                // stays true for the life of the process.
                _NewerVersionAvailable = true;
            }
        }

    }
}
