/*
 * Reads and edits repository XML documents that describe releases, packages and MEDIA entries,
 * using XPath queries built by joining caller-supplied values into attribute and element
 * predicates. Most lookups first narrow to a repository element by its url attribute and then
 * descend to release, package, MEDIA, PRODUCT or file elements. GetXMLData fetches the XML with
 * network credentials and returns a reader over an in-memory copy. CompareAndUpdateXmlFiles merges
 * a freshly extracted document with the main one into a diff document, and the GUID and
 * details-file helpers read values back out of MEDIA nodes. Error handlers check a global
 * silent-installation flag to choose between writing to the log and showing a message box.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Windows;
using System.Collections.Generic;

namespace MelleTor
{
    class XMLProcessing
    {
        /// <summary>
        /// Returns true if any repository element anywhere in the document has a url attribute
        /// exactly equal to filePath, using case-sensitive ordinal string equality. A repository
        /// element without a url attribute makes the Attributes indexer return null, and reading
        /// .Value then throws.
        /// </summary>
        public static bool CheckExistingRepositoryTag(XmlDocument xmlDoc, string filePath)
        {
            int numRepoNodes = xmlDoc.SelectNodes("//repository").Count;
            if (numRepoNodes > 0)
            {
                for (int i = 0; i < numRepoNodes; i++)
                {
                    // The query is run again on each pass, and its results are in document order,
                    // so index i always refers to the i-th repository element counted above.
                    string urlValue = xmlDoc.SelectNodes("//repository")[i].Attributes["url"].Value;
                    if (urlValue == filePath)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This function returns the list of family names from Repository 
        /// </summary>
        public static List<string> GetFamilyNames(XmlDocument xmlDocument, string RepositoryName)
        {
            // The // before release matches release elements at any depth under the matching
            // repository. A name that matches no repository gives an empty list. Duplicate family
            // values are kept, one entry per release element, and a release without a family
            // attribute throws.
            List<string> FamilyNames = new List<string>();

            //Select release nodes of the given repository
            XmlNodeList releaseNodes = xmlDocument.SelectNodes("//repository[@url='" + RepositoryName + "']//release");

            foreach (XmlNode releaseNode in releaseNodes)
            {
                FamilyNames.Add(releaseNode.Attributes["family"].Value);
            }

            return FamilyNames;
        }

        /// <summary>
        /// This function returns the list of package names available in the repository 
        /// </summary>
        public static List<XmlNode> GetPackageNames(XmlDocument xmlDoc, List<string> FamilyNames,string RepositoryName)
        {
            // Collects the server elements, not the package elements, found under package elements
            // of each listed family's releases in the named repository. The result follows the
            // order of FamilyNames, then document order within each family, and a family listed
            // twice adds its servers twice.
            List<XmlNode> packageNodes = new List<XmlNode>();

            XmlNodeList serverNodes;

            foreach (string familyName in FamilyNames)
            {
                // For repository "R" and family "F" the query becomes
                // //repository[@url='R']//release[@family='F']//package//server.
                serverNodes = xmlDoc.SelectNodes("//repository[@url='" + RepositoryName + "']//release[@family='" + familyName + "']//package//server");
                
                foreach (XmlNode packageNode in serverNodes)
                {
                    packageNodes.Add(packageNode);
                }
            }

            return packageNodes;
        }

        /// <summary>
        /// Reads the XML file at local or network location
        /// </summary>
        public static XmlTextReader GetXMLData(string url, string strUserName, string strPassword)
        {
            // Downloads the whole resource at url into memory with the given credentials, then
            // returns an XmlTextReader over that copy. The reader is not advanced, so the caller
            // starts reading from the beginning of the document.
            using (WebClient web = new WebClient())
            {
                web.Credentials = new NetworkCredential(strUserName, strPassword);
                XmlTextReader objXml = null;
                MemoryStream ms = null;

                try
                {
                    ms = new MemoryStream(web.DownloadData(url));
                    objXml = new XmlTextReader(ms);
                    // With a null resolver the reader does not fetch external entities or DTDs
                    // referenced by the downloaded XML.
                    objXml.XmlResolver = null;
                    ms = null;
                }
                catch (Exception ex)
                {
                    // In a silent installation the failure is only logged. Otherwise it is logged
                    // and also shown to the user in a message box.
                    if (GlobalVariables.bSilentInstallation)
                    {
                        Logger.WriteToLog("Silent Installation Error: An error occurred while reading the xml. Application will exit now: " + ex.Message);
                    }
                    else
                    {
                        Logger.WriteToLog("An error occurred while reading the xml. Application will exit now: " + ex.Message);
                        TIMessageBox.Show("Unable to start the installation because the required files cannot be read from the server. Try again later. In case the problem persists, contact your local IT Support.", "PSpice for Contoso", TIMessageBoxButton.OK, TIMessageBoxImage.Error);
                    }
                    // The process ends here with exit code 1, so a failed download never returns a
                    // null reader to the caller.
                    System.Environment.Exit(1);
                    System.Windows.Application.Current.Shutdown();
                }
                return objXml;
            }
        }



        /// <summary>
        /// Updates the Xml to indicate the download status of an archive.
        /// </summary>
        /// <param name="mainXmlDoc">Xml doc where the download status elements are to be added</param>
        private static void AddDownloadStatusToPackage(XmlDocument mainXmlDoc, string localRepositoryPath, string productName, string status)
        {
            try
            {
                // Overwrites the text of the first DownloadStatus element under the named PRODUCT
                // in the given repository. If that element does not exist, SelectSingleNode
                // returns null and the assignment throws; the catch reports the error and leaves
                // the document unchanged.
                mainXmlDoc.SelectSingleNode("//repository[@url='" + localRepositoryPath + "']//PRODUCT[@name='"+productName+"']//DownloadStatus").InnerText = status;
            }
            catch (Exception e)
            {
                if (GlobalVariables.bSilentInstallation)
                {
                    Logger.WriteToLog("Silent Installation Error: " + e.Message);
                }
                else
                {
                    TIMessageBox.Show(e.Message, "PSpice for Contoso", TIMessageBoxButton.OK, TIMessageBoxImage.Error);
                }
            }
        }


        /// <summary>
        /// Makes sure the first LocalMachineInfo element holds a Product child keyed by
        /// productName, then sets its DisplayName and DisplayVersion. Calling it twice with the
        /// same productName updates one Product element instead of adding a second one.
        /// </summary>
        private static void CreateOrUpdateLocalMachineInfoNodeInXml(XmlDocument mainXmlDoc, string productName, string displayName, string displayVersion)
        {
            XmlNode localMachineInfoNode = mainXmlDoc.SelectSingleNode("//LocalMachineInfo");
            if (localMachineInfoNode == null)
            {
                localMachineInfoNode = mainXmlDoc.CreateNode(XmlNodeType.Element, "LocalMachineInfo", null);
                // A new LocalMachineInfo element is appended under the document's root element, so
                // the document must already have a root element.
                mainXmlDoc.DocumentElement.AppendChild(localMachineInfoNode);

            }

            // The ./ prefix restricts the search to direct Product children of LocalMachineInfo.
            XmlNode productNode = localMachineInfoNode.SelectSingleNode("./Product[@name='" + productName + "']");
            if (productNode == null)
            {
                productNode = mainXmlDoc.CreateNode(XmlNodeType.Element, "Product", null);
                localMachineInfoNode.AppendChild(productNode);
            }


            // A Product found by name already carries this attribute, so it is only written for a
            // Product element created just above.
            XmlAttribute productNameAttribute = productNode.Attributes["name"];
            if (productNameAttribute == null)
            {
                productNameAttribute = mainXmlDoc.CreateAttribute("name");
                productNameAttribute.Value = productName;
                productNode.Attributes.Append(productNameAttribute);
            }


            XmlAttribute displayNameAttribute = productNode.Attributes["DisplayName"];
            if (displayNameAttribute == null)
            {
                displayNameAttribute = mainXmlDoc.CreateAttribute("DisplayName");
                productNode.Attributes.Append(displayNameAttribute);
            }
            // DisplayName and DisplayVersion are overwritten on every call, whether the attribute
            // was just created or already existed.
            displayNameAttribute.Value = displayName;


            XmlAttribute displayVersionAttribute = productNode.Attributes["DisplayVersion"];
            if (displayVersionAttribute == null)
            {
                displayVersionAttribute = mainXmlDoc.CreateAttribute("DisplayVersion");
                productNode.Attributes.Append(displayVersionAttribute);
            }
            displayVersionAttribute.Value = displayVersion;

        }


        /// <summary>
        /// Gets Single node for specified Xpath
        /// </summary>
        public static XmlNode GetXmlNodeFromXPath(XmlDocument documentToSearch, string xPath)
        {
            try
            {
                // Errors such as a malformed XPath expression are caught and reported, and null is
                // returned, so a null result can mean either no match or a failed query.
                return documentToSearch.SelectSingleNode(xPath);
            }
            catch (Exception ex)
            {
                if (GlobalVariables.bSilentInstallation)
                {
                    Logger.WriteToLog("Silent Installation Error: " + ex.Message);
                }
                else
                {
                    TIMessageBox.Show(ex.Message, "PSpice for Contoso", TIMessageBoxButton.OK, TIMessageBoxImage.Error);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets List of Nodes for specified Xpath
        /// </summary>
        public static XmlNodeList GetXmlNodeListFromXPath(XmlDocument documentToSearch, string xPath)
        {
            try
            {
                // An empty list means no match. Null is returned only when the query itself
                // throws.
                return documentToSearch.SelectNodes(xPath);
            }
            catch (Exception ex)
            {
                if (GlobalVariables.bSilentInstallation)
                {
                    Logger.WriteToLog("Silent Installation Error: " + ex.Message);
                }
                else
                {
                    TIMessageBox.Show(ex.Message, "PSpice for Contoso", TIMessageBoxButton.OK, TIMessageBoxImage.Error);
                }

                return null;
            }
        }

        /// <summary>
        /// Compare downloaded xml with main xml node by node. 
        /// If any media tag is added or modified that tag must be copied to diff xml otherwise if any media tag is deleted but not found in extracted xml that needs to set as EOL
        /// </summary>
        public static bool CompareAndUpdateXmlFiles(XmlDocument mainXmlDoc, XmlDocument tempXmlDoc, XmlDocument diffXmlDoc)
        {
            // Becomes true when any MEDIA entry is added, changed or marked EOL. If both documents
            // match, it stays false, but the diff still receives copies of the unchanged entries.
            bool isRepositoryModified = false;

            string xPath = "//repository";

            // Only the first repository element of the extracted document is used, and all three
            // attributes must be present or reading .Value throws.
            string repositoryPath = tempXmlDoc.SelectSingleNode(xPath).Attributes["url"].Value;
            string repositoryId = tempXmlDoc.SelectSingleNode(xPath).Attributes["localid"].Value;
            string repositoryType = tempXmlDoc.SelectSingleNode(xPath).Attributes["type"].Value;

            // A shallow import copies the repository element and its attributes but no children,
            // so the diff gets an empty repository shell for MEDIA entries to be appended to.
            XmlNode importNode = diffXmlDoc.ImportNode(tempXmlDoc.SelectSingleNode(xPath), false);


            // The diff document must already contain a root element, otherwise SelectSingleNode
            // returns null and AppendChild throws.
            diffXmlDoc.SelectSingleNode("//root").AppendChild(importNode);

            string mediaXPath = "//repository[@url='" + repositoryPath + "']/MEDIA";

            XmlNodeList extractedXmlItemNodes = tempXmlDoc.SelectNodes(mediaXPath);

            foreach (XmlNode extractedXmlItemNode in extractedXmlItemNodes)
            {
                bool isMediaModified = false;

                string id = extractedXmlItemNode.Attributes["id"].Value;
                string product = extractedXmlItemNode.SelectSingleNode("descendant::PRODUCT").InnerText;
                string type = extractedXmlItemNode.Attributes["TYPE"].Value;
                string release_version = extractedXmlItemNode.SelectSingleNode("descendant::RELEASE_VERSION").InnerText;
                string release_date = extractedXmlItemNode.SelectSingleNode("descendant::RELEASE_DATE").InnerText;

                // A MEDIA entry is identified by id, TYPE, PRODUCT text and RELEASE_VERSION text;
                // RELEASE_DATE is not part of the key. For example, if version 1.0 becomes 1.1 in
                // the extracted document, no key in the main document matches, the 1.1 entry is
                // added here as new, and the second loop marks the 1.0 entry EOL.
                string mediaTagXpath = "//repository[@url='" + repositoryPath + "']/MEDIA[@id='" + id + "'][@TYPE='" + type + "'][PRODUCT='" + product + "' and RELEASE_VERSION='" + release_version + "']";

                XmlNode mediaItemNode = mainXmlDoc.SelectSingleNode(mediaTagXpath);

                if (mediaItemNode == null)
                {
                    XmlNode newNode = diffXmlDoc.ImportNode(extractedXmlItemNode, true);
                    // Entries are appended to the first repository element in the diff document,
                    // which is the shell added above when the diff document held no repository
                    // before.
                    diffXmlDoc.SelectSingleNode(xPath).AppendChild(newNode);
                    isRepositoryModified = true;
                    continue;
                }

                XmlNodeList extractedFileItemNodes = extractedXmlItemNode.SelectNodes("descendant::file");
                XmlNodeList mainMediaItemNodes = mediaItemNode.SelectNodes("descendant::file");

                // When the file counts are equal, each extracted file must be found in the main
                // entry with the same checksum and name. For example, if three files match by name
                // but one checksum differs, the lookup returns null and the entry counts as
                // modified. When the counts differ, the entry counts as modified without checking
                // individual files.
                if (extractedFileItemNodes.Count == mainMediaItemNodes.Count)
                {

                    foreach (XmlNode extractedFileItemNode in extractedFileItemNodes)
                    {
                        string name = extractedFileItemNode.InnerText;
                        string checkSum = extractedFileItemNode.Attributes["checksum"].Value;

                        string fileXpath = "descendant::file[@checksum='" + checkSum + "'][text()='" + name + "']";

                        XmlNode mainFileItemNode = mediaItemNode.SelectSingleNode(fileXpath);

                        if (mainFileItemNode == null)
                        {
                            isRepositoryModified = true;
                            isMediaModified = true;
                            break;
                        }
                    }
                }
                else
                {
                    isMediaModified = true;
                    isRepositoryModified = true;
                }

                // A modified entry takes the extracted copy, and an unchanged entry keeps the main
                // document's copy, so any content present only on the main entry is carried into
                // the diff.
                if (isMediaModified)
                {
                    // add missing or modified media tags
                    XmlNode newNode = diffXmlDoc.ImportNode(extractedXmlItemNode, true);
                    diffXmlDoc.SelectSingleNode(xPath).AppendChild(newNode);
                }
                else
                {
                    // keep unchanged media tags
                    XmlNode newNode = diffXmlDoc.ImportNode(mediaItemNode, true);
                    diffXmlDoc.SelectSingleNode(xPath).AppendChild(newNode);
                }
            }


            // The second pass finds main entries for the same repository url whose key has no
            // match in the extracted document. These entries are copied with their first
            // MEDIASTATUS descendant set to EOL, and an entry without a MEDIASTATUS element
            // throws.
            XmlNodeList mainXmlItemNodes = mainXmlDoc.SelectNodes(mediaXPath);

            foreach (XmlNode mainXmlItemNode in mainXmlItemNodes)
            {
                string product = mainXmlItemNode.SelectSingleNode("descendant::PRODUCT").InnerText;
                string id = mainXmlItemNode.Attributes["id"].Value;
                string type = mainXmlItemNode.Attributes["TYPE"].Value;
                string release_version = mainXmlItemNode.SelectSingleNode("descendant::RELEASE_VERSION").InnerText;
                string release_date = mainXmlItemNode.SelectSingleNode("descendant::RELEASE_DATE").InnerText;

                string mediaTagXpath = "//repository[@url='" + repositoryPath + "']/MEDIA[@id='" + id + "'][@TYPE='" + type + "'][PRODUCT='" + product + "' and RELEASE_VERSION='" + release_version + "']";

                XmlNode tempMediaItemNode = tempXmlDoc.SelectSingleNode(mediaTagXpath);

                if (tempMediaItemNode == null)
                {
                    XmlNode newNode = diffXmlDoc.ImportNode(mainXmlItemNode, true);
                    newNode.SelectSingleNode("descendant::MEDIASTATUS").InnerText = "EOL";
                    diffXmlDoc.SelectSingleNode(xPath).AppendChild(newNode);

                    isRepositoryModified = true;
                }
            }

            return isRepositoryModified;
        }


        /// <summary>
        /// This function returns the latest Hotfix version of the product found on the server
        /// </summary>
        public static string GetUpdateVersionOnServer(XmlDocument relXmlDocAtServer, string strProductGuid)
        {
            string strUpdatedVersion = string.Empty;

            // Picks the first HOTFIX MEDIA entry in document order whose GUID child equals
            // strProductGuid and reads its RELEASE_VERSION. No versions are compared, and an empty
            // string is returned when no entry matches.
            string strxPath = "//MEDIA[@TYPE='HOTFIX'][GUID='" + strProductGuid + "']/RELEASE_VERSION";

            //Get the HOTFIX Node containing this Product's GUID
            XmlNode updateVersionNode = relXmlDocAtServer.SelectSingleNode(strxPath);

            if (updateVersionNode != null)
            {
                //Read the version for this HOTFIX
                strUpdatedVersion = updateVersionNode.InnerText;
            }

            return strUpdatedVersion;
        }


        public static void GetProductNameAndVersionFromGuid(XmlDocument xmlDoc, string guid, ref string productName, ref string version)
        {
            // When no BASE MEDIA entry has this GUID, both ref arguments are left exactly as the
            // caller passed them, so callers should set them to defaults before calling.
            string strxPath = "//MEDIA[@TYPE='BASE'][GUID='" + guid + "']";
            XmlNode baseMediaNode = xmlDoc.SelectSingleNode(strxPath);

            if (baseMediaNode != null)
            {
                productName = baseMediaNode.SelectSingleNode("descendant::PRODUCT").InnerText;
                version = baseMediaNode.SelectSingleNode("descendant::RELEASE_VERSION").InnerText;
            }
        }

        /// <summary>
        /// This function returns Product Name for the GUID passed
        /// </summary>
        public static string GetProductNameFromGuid(XmlDocument xmlDoc, string guid)
        {
            string productName = string.Empty;

            // Uses the same BASE lookup as GetProductNameAndVersionFromGuid but returns only the
            // product name, or an empty string when no entry matches.
            string strxPath = "//MEDIA[@TYPE='BASE'][GUID='" + guid + "']";

            //Get the BASE Node for this GUID
            XmlNode baseMediaNode = xmlDoc.SelectSingleNode(strxPath);
            if (baseMediaNode != null)
            {
                productName = baseMediaNode.SelectSingleNode("descendant::PRODUCT").InnerText;
            }

            return productName;
        }


        /// <summary>
        /// This function checks and returns true if Details file has been set else returns false.
        /// </summary>
        public static bool IsDetailsFileAvailable(XmlNode mediaNode)
        {
            bool isDetailFileSet = false;
            // Only the first DETAILSFILE descendant is used. When it is missing or empty, the
            // check falls back to looking for Release_Notes.pdf.
            XmlNode detailFileNode = mediaNode.SelectSingleNode("descendant::DETAILSFILE");
            if (detailFileNode != null)
            {
                string detailFileName = detailFileNode.InnerText;

                XmlNodeList fileNodes = mediaNode.SelectNodes("descendant::file");

                //If file node for details file is set then return true
                if (!string.IsNullOrEmpty(detailFileName))
                {
                    foreach (XmlNode fileNode in fileNodes)
                    {
                        // The comparison ignores case. For example, DETAILSFILE "Notes.txt"
                        // matches a file element whose text is "NOTES.TXT", while a file listed
                        // only under another name returns false.
                        if (fileNode.InnerText.Equals(detailFileName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            isDetailFileSet = true;
                            break;
                        }
                    }
                }
                else
                {
                    //For older installers which do not have detail file entry, Release_Notes.pdf is mandatory
                    foreach (XmlNode fileNode in fileNodes)
                    {
                        if (fileNode.InnerText.Equals("Release_Notes.pdf", StringComparison.InvariantCultureIgnoreCase))
                        {
                            isDetailFileSet = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                // Without a DETAILSFILE element the result depends only on whether a
                // Release_Notes.pdf file element exists, using the same case-insensitive
                // comparison as the other branches.
                XmlNodeList fileNodes = mediaNode.SelectNodes("descendant::file");

                //For older installers which do not have detail file entry, Release_Notes.pdf is mandatory
                foreach (XmlNode fileNode in fileNodes)
                {
                    if (fileNode.InnerText.Equals("Release_Notes.pdf", StringComparison.InvariantCultureIgnoreCase))
                    {
                        isDetailFileSet = true;
                        break;
                    }
                }
            }

            return isDetailFileSet;
        }

    }
}
