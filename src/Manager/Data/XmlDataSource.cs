/*
 * Fetches data from a manager over HTTP and closes alerts on it. Each public method sets the
 * response timeout, builds a form-encoded action string and passes it to GetOutput, which appends
 * the credentials and picks the target URL. When redundancy data is supplied, GetOutput tracks
 * whether the primary manager is down and, for fifteen minutes after a failed check, sends
 * requests through ConnectSecondaryManager, which prefers the last secondary that answered.
 * GetXmlDocOutput performs the request and returns an XmlDocument only for text/xml responses,
 * recording failures in instance fields that its callers read afterwards. Timeouts, the cut-off
 * factor and the exclude version are static, so changing them affects every instance.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using zenroTia.Common.Config;
using zenroTia.Common.Utilities;

namespace zenroTia.Manager.Data
{
    /// <summary>Class to retrieve data from the manager.</summary>
    public class XmlDataSource
    {
        /// <summary>
        /// Base URL of the primary manager; servlet paths are appended to it, and GetXmlDocOutput
        /// checks failing URLs against it to tell primary from secondary.
        /// </summary>
        private string managerBaseUrl;
        private string userName;
        private string password;
        private string managerVersion;
        /// <summary>
        /// UTC time of the last attempt to reach the primary manager; it is only read while
        /// IsPrimaryMgrDown is set, to decide whether fifteen minutes have passed.
        /// </summary>
        private DateTime primaryManagerLastCheck;
        /// <summary>
        /// Set by GetXmlDocOutput when a request to a primary URL throws a WebException, and
        /// cleared by GetOutput when the primary answers with XML.
        /// </summary>
        private bool IsPrimaryMgrDown;
        /// <summary>
        /// Set by GetXmlDocOutput when an authentication request gets a non-XML body equal to
        /// LICENSE NOT SUPPORTED, ignoring case; AuthenticateUserLogin resets it before each
        /// attempt and reads it afterwards.
        /// </summary>
        private bool licenseError;
        /// <summary>
        /// Base URL of the last secondary manager that returned XML; ConnectSecondaryManager tries
        /// it first, and it is kept even when that manager later fails.
        /// </summary>
        private string previouslyConnectedSecMgrUrl;
        /// <summary>
        /// Static, so shared by every instance; GetDiscoveryData sends it as the cutoff parameter,
        /// so the default gives &amp;cutoff=6.
        /// </summary>
        private static int defaultCutOffFactor = 6;
        /// <summary>
        /// Both timeouts are in milliseconds and static; each public request method copies one of
        /// them into responseTimeout, so a change applies from the next request on every instance.
        /// </summary>
        private static int connectionTimeout = 60000;
        private static int closeAlertConnectionTimeout = 120000;
        /// <summary>
        /// Sent as the excludeVersion parameter by AuthenticateUserLogin.
        /// </summary>
        private static string excludeVersion = "None";

        /// <summary>Timeout to wait for a response from the manager.
        /// It is set to connectionTimeout for regular requests and to closeAlertConnectionTimeout
        /// when closing an alert, because the manager takes a long time to process that request.</summary>
        private int responseTimeout = 60000;

        /// <summary>
        /// Servlet path used for authentication, discovery, state and ini requests;
        /// CloseAlarmServlet below is used only by CloseAlert.
        /// </summary>
        private string XMLConverterServlet = "/final/servlet/com.eg.XMLConverter";

        private string CloseAlarmServlet = "/final/servlet/com.obberex.CloseAlarmServlet";

        /// <summary>XmlDataSource constructor</summary>
        public XmlDataSource(string managerBaseUrl, string userName, string password)
        {
            // Without redundancy data GetOutput never fails over, and managerVersion stays null,
            // so authentication sends an empty version value.
            this.managerBaseUrl = managerBaseUrl;
            this.userName = userName;
            this.password = password;
        }

        /// <summary>XmlDataSource constructor. Overloaded one to pass the manager version.</summary>
        public XmlDataSource(string primaryManagerUrl, string userName, string password, string managerVersion)
        {
            this.managerBaseUrl = primaryManagerUrl;
            this.userName = userName;
            this.password = password;
            this.managerVersion = managerVersion;
        }

        /// <summary>Provides the secondary manager URLs used when the primary manager is down.</summary>
        private IRedundancyDataAccess redundancyData;

        /// <summary>XmlDataSource constructor. Overloaded one to add redundancy data.</summary>
        public XmlDataSource(string primaryManagerUrl, string userName, string password, string managerVersion,
                                IRedundancyDataAccess redundancyData)
        {
            // With redundancyData set, GetOutput falls back to the secondary managers it lists
            // when the primary fails.
            this.managerBaseUrl = primaryManagerUrl;
            this.userName = userName;
            this.password = password;
            this.managerVersion = managerVersion;
            this.redundancyData = redundancyData;
        }

        /// <summary>XmlDataSource constructor.</summary>
        public XmlDataSource(string primaryManagerUrl, string userName, string password, IRedundancyDataAccess redundancyData)
        {
            // Failover is enabled as above, but no manager version is stored, so the version
            // parameter is empty at authentication.
            this.managerBaseUrl = primaryManagerUrl;
            this.userName = userName;
            this.password = password;
            this.redundancyData = redundancyData;
        }

        /// <summary>Gets or sets the number of milliseconds to wait before timing out while connecting to the manager to fetch the configuration data.</summary>
        public static int ConnectionTimeout
        {
            get { return connectionTimeout; }
            set { connectionTimeout = value; }
        }

        /// <summary>Gets or sets the number of milliseconds to wait before timing out while closing an alert in the manager.</summary>
        public static int CloseAlertConnectionTimeout
        {
            get { return closeAlertConnectionTimeout; }
            set { closeAlertConnectionTimeout = value; }
        }

        /// <summary>Gets or sets the window to be considered to determine whether a component is up or down.</summary>
        public static int DefaultCutOffFactor
        {
            get { return defaultCutOffFactor; }
            set { defaultCutOffFactor = value; }
        }

        /// <summary>Gets or sets the version sent to the manager as the version to exclude during authentication.</summary>
        public static string ManagerExcludeVersion
        {
            get { return excludeVersion; }
            set { excludeVersion = value; }
        }

        /// <summary>Authenticates user login with the manager.</summary>
        public string AuthenticateUserLogin()
        {
            // Cleared first so that a license failure from an earlier call does not change the
            // message returned by this one.
            licenseError = false;
            responseTimeout = connectionTimeout;

            // A null managerVersion concatenates as an empty string, giving for example
            // action=Authenticate&version=&excludeVersion=None with the default exclude version.
            string actionToPerform = "action=Authenticate&version=" + managerVersion + "&excludeVersion=" + excludeVersion;
            XmlDocument outputDoc = GetOutput(XMLConverterServlet, actionToPerform);

            if (outputDoc != null)
            {
                // An empty string means success; the comparison ignores case, and any other XML
                // text from the manager is returned as the error message.
                if (outputDoc.InnerText.ToUpper().Equals("LOGIN_SUCCESS"))
                    return string.Empty;
                else
                    return outputDoc.InnerText;
            }
            else
            {
                // A null document means no XML came back: either GetXmlDocOutput flagged a license
                // rejection, or the request failed or returned another non-XML body.
                if (licenseError)
                    return "License Not Supported";
                else
                    return "Orbis Manager could not be reached";
            }
        }

        /// <summary>Gets discovery result from the manager.</summary>
        public XmlDocument GetDiscoveryData()
        {
            responseTimeout = connectionTimeout;

            // The cutoff is read from the static field at call time, e.g.
            // action=ComponentsInfo&configtest=false&cutoff=6.
            string actionToPerform = "action=ComponentsInfo&configtest=false" + "&cutoff=" + defaultCutOffFactor;
            XmlDocument outputDoc = GetOutput(XMLConverterServlet, actionToPerform);

            return outputDoc;
        }

        /// <summary>Gets state information for discovered components from the manager.</summary>
        public XmlDocument GetStateData()
        {
            responseTimeout = connectionTimeout;

            string actionToPerform = "action=StateInfo";
            XmlDocument outputDoc = GetOutput(XMLConverterServlet, actionToPerform);

            return outputDoc;
        }

        /// <summary>
        /// Same request as GetStateData plus includeunknown=true; returns null when no manager
        /// answers with XML.
        /// </summary>
        public XmlDocument GetUnknownStateData()
        {
            responseTimeout = connectionTimeout;

            string actionToPerform = "action=StateInfo&includeunknown=true";
            XmlDocument outputDoc = GetOutput(XMLConverterServlet, actionToPerform);

            return outputDoc;
        }

        /// <summary>Gets configuration file from the manager.</summary>
        public XmlDocument GetConfigData(ConfigType type)
        {
            responseTimeout = connectionTimeout;

            string actionToPerform = "action=IniInfo";

            // Each supported ConfigType maps to one ini file name; any other value sends
            // action=IniInfo with no filename parameter.
            if (type == ConfigType.TablesMapping)
            {
                actionToPerform += "&filename=eg_tables.ini";
            }
            else if (type == ConfigType.SpecsMapping)
            {
                actionToPerform += "&filename=eg_specs.ini";
            }
            else if (type == ConfigType.LanguageMapping)
            {
                actionToPerform += "&filename=eg_lang_en_US.ini";
            }
            else if (type == ConfigType.AggregateMapping)
            {
                actionToPerform += "&filename=eg_aggregate.ini";
            }
            else if (type == ConfigType.AggregateLanguageMapping)
            {
                actionToPerform += "&filename=eg_aggregate_lang_en_US.ini";
            }
            else if (type == ConfigType.CompositeLanguageMapping)
            {
                actionToPerform += "&filename=eg_composite_lang_en_US.ini";
            }

            XmlDocument outputDoc = GetOutput(XMLConverterServlet, actionToPerform);

            return outputDoc;
        }

        /// <summary>Gets UIPublish data from eg_customdashboard.ini file.</summary>
        public XmlDocument GetUIPublishData()
        {
            responseTimeout = connectionTimeout;
            string actionToPerform = "action=IniInfo";
            actionToPerform += "&filename=eg_customdashboard.ini";
            XmlDocument outputDoc = GetOutput(XMLConverterServlet, actionToPerform);
            return outputDoc;
        }

        /// <summary>Gets redundancy details information from eg_managers.ini.</summary>
        public XmlDocument GetRedundancyData()
        {
            responseTimeout = connectionTimeout;

            string actionToPerform = "action=IniInfo";
            actionToPerform += "&filename=eg_managers.ini";

            XmlDocument outputDoc = GetOutput(XMLConverterServlet, actionToPerform);

            return outputDoc;
        }

        /// <summary>Closes an alert in the manager.</summary>
        public string CloseAlert(string componentName, string componentType, string layerName, string testName,
                                string descriptorName, string measure, string site, string measurementHost)
        {
            string result = null;

            // Component name, type, layer, test and measure are required; descriptor, site and
            // measurement host are optional and are left out of the request when null or empty.
            if (!string.IsNullOrEmpty(componentName) && !string.IsNullOrEmpty(componentType) && !string.IsNullOrEmpty(layerName)
                && !string.IsNullOrEmpty(testName) && !string.IsNullOrEmpty(measure))
            {
                // The longer timeout stays in responseTimeout until the next public method resets
                // it.
                responseTimeout = closeAlertConnectionTimeout;
                string actionToPerform = "action=closeAlert";

                // A name with no colon gets a :NULL suffix before going through Crypt.OldEncrypt,
                // so web01 becomes web01:NULL, while a name such as web01:8080 is kept as it is.
                if (!componentName.Contains(":"))
                {
                    componentName += ":NULL";
                }
                componentName = Crypt.OldEncrypt(componentName);
                // Component type, layer and test are appended as given, while component name,
                // descriptor, site and measurement host go through Crypt.OldEncrypt first.
                actionToPerform += "&componentName=" + componentName + "&componentType=" + componentType + "&layer=" + layerName
                                    + "&test=" + testName;

                if (!string.IsNullOrEmpty(descriptorName))
                {
                    actionToPerform += "&descriptor=" + Crypt.OldEncrypt(descriptorName);
                }

                actionToPerform += "&measure=" + measure;

                if (!string.IsNullOrEmpty(site))
                {
                    actionToPerform += "&site=" + Crypt.OldEncrypt(site);
                }

                if (!string.IsNullOrEmpty(measurementHost))
                {
                    actionToPerform += "&msmthost=" + Crypt.OldEncrypt(measurementHost);
                }

                // Uses the same credential and failover path as the other requests, with the
                // longer timeout.
                XmlDocument outputDoc = GetOutput(CloseAlarmServlet, actionToPerform);

                if (outputDoc != null)
                {
                    // A reply starting with RESULT:, ignoring case, counts as success and is
                    // reported as an empty string; other text is returned as the error, and null
                    // means no XML reply or missing arguments.
                    if (outputDoc.InnerText.ToUpper().StartsWith("RESULT:"))
                    {
                        result = string.Empty;  //Success Response
                    }
                    else
                    {
                        result = outputDoc.InnerText;
                    }
                }
                else
                    result = null;
            }
            else
            {
                Logger.Debug("The ComponentName, Type, Layer, Test and Measure values MUST be passed for closing Alerts.");
                result = null;
            }

            return result;
        }

        private XmlDocument GetOutput(string servletPath, string postData)
        {
            // Credentials are appended here, so every request carries them as its last two
            // parameters.
            string url = managerBaseUrl + servletPath;
            postData += "&username=" + Crypt.OldEncrypt(userName) + "&pwd=" + Crypt.OldEncrypt(password);

            // Without redundancy data there is no failover: the primary is tried once and its
            // result returned.
            if (redundancyData == null)
                return GetXmlDocOutput(url, postData);

            else
            {
                // While the primary is marked down, requests within 900 seconds of the last check
                // skip it; e.g. a request 600 seconds after a failed check goes straight to a
                // secondary, while one 960 seconds after retries the primary.
                if (IsPrimaryMgrDown)
                {
                    DateTime currentTime = DateTime.UtcNow;
                    TimeSpan diffTime = currentTime.Subtract(primaryManagerLastCheck);
                    if (diffTime.TotalSeconds < 15 * 60)
                        return ConnectSecondaryManager(servletPath, postData);
                }

                Logger.Debug("Check primary manger is UP or Down.");
                XmlDocument docOutput = GetXmlDocOutput(url, postData);
                // The time is recorded after every primary attempt, successful or not, which
                // restarts the fifteen-minute window.
                primaryManagerLastCheck = DateTime.UtcNow;

                // A null result fails over only when IsPrimaryMgrDown is set, which happens only
                // on a WebException; a primary that answers with non-XML content or fails another
                // way yields null with no secondary tried.
                if (docOutput != null)
                {
                    Logger.Debug("Primary mgr is UP and Connected now.");
                    IsPrimaryMgrDown = false;
                    return docOutput;
                }
                else if (docOutput == null && IsPrimaryMgrDown)
                {
                    return ConnectSecondaryManager(servletPath, postData);
                }
                else
                    return null;
            }

        }

        /// <summary>Connects to a secondary manager, trying the previously connected one first.</summary>
        private XmlDocument ConnectSecondaryManager(string servletPath, string postData)
        {
            // Trying the last working secondary first keeps requests on one secondary rather than
            // walking the list each time.
            if (previouslyConnectedSecMgrUrl != null)
            {
                XmlDocument docOutput = GetXmlDocOutput(previouslyConnectedSecMgrUrl + servletPath, postData);
                if (docOutput != null)
                {
                    Logger.Debug("Previous Secondary mgr connected: " + previouslyConnectedSecMgrUrl);
                    return docOutput;
                }
            }

            Logger.Debug("Going to connect Available Secondary mgrs.");
            // URLs are tried in the order GetSecondaryManagerURLs returns them, skipping the one
            // already tried above; the first that returns XML becomes the preferred secondary, and
            // if all fail null is returned.
            foreach (string secondaryUrl in redundancyData.GetSecondaryManagerURLs())
            {
                if (previouslyConnectedSecMgrUrl == null || !secondaryUrl.Equals(previouslyConnectedSecMgrUrl))
                {
                    string sUrlWtPath = secondaryUrl + servletPath;
                    XmlDocument docOutput = GetXmlDocOutput(sUrlWtPath, postData);

                    if (docOutput != null)
                    {
                        Logger.Debug("Secondary mgr connected: " + sUrlWtPath);
                        previouslyConnectedSecMgrUrl = secondaryUrl;
                        return docOutput;
                    }
                }
            }

            //while all Managers Down
            return null;
        }

        private XmlDocument GetXmlDocOutput(string url, string postData)
        {
            XmlDocument responseDoc = null;

            try
            {
                // ServicePointManager settings are process-wide, so this adds TLS 1.0, 1.1 and 1.2
                // and removes SSL 3 for every HTTP connection in the process, not just this
                // request.
                ServicePointManager.SecurityProtocol = (ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12) & ~SecurityProtocolType.Ssl3;
                // Disabling Expect: 100-continue sends the POST body with the headers instead of
                // waiting for an interim server response.
                ServicePointManager.Expect100Continue = false;
                HttpWebRequest myReq = (HttpWebRequest)HttpWebRequest.Create(url);

                // GetOutput always passes non-null post data, so requests from this class are
                // POSTs; the timeout is only set on this branch.
                if (postData != null) /// Set servicepoint policy method to POST in HTTPRequest
                {
                    myReq.ContentType = "application/x-www-form-urlencoded";
                    myReq.Method = "POST";
                    myReq.Timeout = responseTimeout;
                    byte[] data = Encoding.UTF8.GetBytes(postData);
                    myReq.ContentLength = data.Length;
                    Stream stream = myReq.GetRequestStream();
                    stream.Write(data, 0, data.Length);
                    stream.Close();
                }
                else /// Set servicepoint policy method to GET in HTTPRequest
                {
                    myReq.Method = "GET";
                }
                WebResponse resp = myReq.GetResponse(); //Get response from the servicepoint
                Stream stm = resp.GetResponseStream();
                // Only a content type containing text/xml, in any case, is parsed; anything else
                // is treated as an error body, logged, and leaves the result null.
                string contentType = resp.ContentType;
                /// Response for the servicepoint is "text/xml", then form XmlDocument with that resp stream
                if (!string.IsNullOrEmpty(contentType) && contentType.ToUpper().Contains("TEXT/XML"))
                {
                    responseDoc = new XmlDocument();
                    responseDoc.Load(stm);
                }
                else /// Else response should be "text/html"? Log that error
                {
                    // The body is read as UTF-8 text; when it is the license rejection for an
                    // authentication request, licenseError is set for AuthenticateUserLogin to
                    // read.
                    StreamReader sr = new StreamReader(stm, Encoding.UTF8);
                    string errString = sr.ReadToEnd();
                    sr.Close();
                    /// Set license error as true if authentication is unsuccessful due to license
                    if (postData.StartsWith("action=Authenticate") && !string.IsNullOrEmpty(errString)
                        && errString.ToUpper().Equals("LICENSE NOT SUPPORTED"))
                        licenseError = true;
                    // Markup is stripped so the log shows only the message text.
                    errString = ReplaceTags(errString);
                    Logger.Error("Unable to retrieve data from Orbis manager. " + errString);
                }
                //Closing the streams

                stm.Close();
                resp.Close();

                return responseDoc;
            }
            catch (WebException webEx) //Catch the web exception in this framework
            {
                // Without redundancy data a connection failure is only logged; with it, a failing
                // URL that contains the primary base URL marks the primary down, which GetOutput
                // uses to fail over.
                if (redundancyData == null)
                {
                    Logger.Error("Unable to connect the Orbis manager.");
                    Logger.Debug(webEx.Message);
                }
                else
                {
                    if (url.Contains(managerBaseUrl))
                    {
                        IsPrimaryMgrDown = true;
                        Logger.Debug("Primary manager is down: " + url);
                    }
                    else
                    {
                        Logger.Debug("Secondary manager is down: " + url);
                    }
                }
            }
            catch (Exception ex) //Catch other unaccounted exceptions
            {
                // Other exceptions, such as an XML parse failure, are logged but do not mark the
                // primary down, so GetOutput does not fail over for them.
                Logger.Error("Failed to retrieve data from Orbis manager.");
                Logger.Debug(ex);
            }
            return null;
        }

        /// <summary>Removes tags from the message.</summary>
        private static string ReplaceTags(string input)
        {
            string result = input;
            try
            {
                // Removes every run from a < to the next >, e.g. <b>Error</b> text becomes Error
                // text; if the replace throws, the input is returned unchanged.
                result = Regex.Replace(input, @"\<[^\>]*\>", string.Empty);
            }
            catch
            {
            }
            return result;
        }
    }
}
