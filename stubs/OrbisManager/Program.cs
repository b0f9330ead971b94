// Stand-in for the Orbis monitoring manager, not the product: it serves the data of its data/
// folder on 127.0.0.1 the way the client (XmlDataSource) asks for it, so that the library
// can be run and tested here. See the README.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace OrbisManager
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 7077;
            string dataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "data");
            string user = "connector";
            string password = "secret";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--data") dataFolder = args[i + 1];
                else if (args[i] == "--user") user = args[i + 1];
                else if (args[i] == "--password") password = args[i + 1];
                else throw new ArgumentException("unknown option " + args[i] + "; use --port, --data, --user, --password");
            }
            Server manager = new Server(port, dataFolder, user, password);
            manager.Start();
            Console.WriteLine("Orbis manager stand-in listening on http://127.0.0.1:" + port + " with data from " + Path.GetFullPath(dataFolder));
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>The stand-in's HTTP server: the XMLConverter and CloseAlarm servlets.</summary>
    public class Server
    {
        private const string XmlConverter = "/final/servlet/com.eg.XMLConverter";
        private const string CloseAlarm = "/final/servlet/com.obberex.CloseAlarmServlet";

        private readonly int port;
        private readonly string dataFolder, user, password;
        private readonly XmlDocument state = new XmlDocument();
        private HttpListener listener;

        public Server(int port, string dataFolder, string user, string password)
        {
            this.port = port;
            this.dataFolder = dataFolder;
            this.user = user;
            this.password = password;
            state.Load(Path.Combine(dataFolder, "StateInfo.xml"));
        }

        public void Start()
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            HttpListener current = listener;
            new Thread(() => Serve(current)) { IsBackground = true }.Start();
        }

        /// <summary>Stops listening; the alerts closed so far stay closed if it is started again.</summary>
        public void Stop()
        {
            listener.Close();
        }

        private void Serve(HttpListener current)
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = current.GetContext(); }
                catch (Exception) { return; }
                try { Handle(context); }
                catch (Exception ex) { Reply(context, "text/plain", "Internal error: " + ex.Message); }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            Dictionary<string, string> form = ReadForm(context.Request);
            string path = context.Request.Url.AbsolutePath;
            string action = Field(form, "action");
            bool loggedIn = Decrypt(Field(form, "username")) == user && Decrypt(Field(form, "pwd")) == password;

            if (path == XmlConverter && action == "Authenticate")
                Reply(context, "text/xml", Result(loggedIn ? "LOGIN_SUCCESS" : "Invalid user name or password"));
            else if (!loggedIn)
                Reply(context, "text/plain", "Invalid user name or password");
            else if (path == XmlConverter && action == "ComponentsInfo")
                ReplyFile(context, "ComponentsInfo.xml", File.ReadAllText);
            else if (path == XmlConverter && action == "StateInfo")
                Reply(context, "text/xml", StateInfo(Field(form, "includeunknown") == "true"));
            else if (path == XmlConverter && action == "IniInfo")
                ReplyFile(context, Path.GetFileName(Field(form, "filename")), IniToXml);
            else if (path == CloseAlarm && action == "closeAlert")
                Reply(context, "text/xml", Result(CloseAlert(form)));
            else
                Reply(context, "text/plain", "Unknown request: " + path + " action=" + action);
        }

        private string StateInfo(bool includeUnknown)
        {
            lock (state)
            {
                XmlDocument copy = (XmlDocument)state.CloneNode(true);
                XmlNode unknown = copy.SelectSingleNode("/StateData/UnknownMeasures");
                if (!includeUnknown && unknown != null)
                    unknown.ParentNode.RemoveChild(unknown);
                return copy.OuterXml;
            }
        }

        /// <summary>Removes the bad measures that match the alert; the descriptor counts only when sent.</summary>
        private string CloseAlert(Dictionary<string, string> form)
        {
            string component = Decrypt(Field(form, "componentName"));
            string descriptor = form.ContainsKey("descriptor") ? Decrypt(form["descriptor"]) : null;
            int closed = 0;
            lock (state)
            {
                foreach (XmlNode measure in state.SelectNodes("/StateData/BadMeasures/Measure"))
                {
                    if (Child(measure, "Component") == component && Child(measure, "ComponentType") == Field(form, "componentType")
                        && Child(measure, "Test") == Field(form, "test") && Child(measure, "Name") == Field(form, "measure")
                        && (descriptor == null || Child(measure, "Descriptor") == descriptor))
                    {
                        measure.ParentNode.RemoveChild(measure);
                        closed++;
                    }
                }
            }
            return closed > 0 ? "RESULT: " + closed + " alert(s) closed" : "No open alert matches " + component + "/" + Field(form, "test") + "/" + Field(form, "measure");
        }

        /// <summary>Converts an ini file to Sections XML: one item per key=value line of each [SECTION].</summary>
        private static string IniToXml(string file)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement sections = doc.CreateElement("Sections");
            doc.AppendChild(sections);
            XmlElement section = null;
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = doc.CreateElement("Section");
                    section.SetAttribute("name", line.Substring(1, line.Length - 2));
                    sections.AppendChild(section);
                }
                else if (section != null && equals > 0)
                {
                    XmlElement item = doc.CreateElement("item");
                    item.SetAttribute("key", line.Substring(0, equals).Trim());
                    item.InnerText = line.Substring(equals + 1).Trim();
                    section.AppendChild(item);
                }
            }
            return doc.OuterXml;
        }

        private void ReplyFile(HttpListenerContext context, string name, Func<string, string> read)
        {
            string file = Path.Combine(dataFolder, name);
            if (File.Exists(file))
                Reply(context, "text/xml", read(file));
            else
                Reply(context, "text/plain", "File not found: " + name);
        }

        private static void Reply(HttpListenerContext context, string contentType, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.ContentType = contentType + "; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string Result(string text)
        {
            return "<Result>" + System.Security.SecurityElement.Escape(text) + "</Result>";
        }

        private static Dictionary<string, string> ReadForm(HttpListenerRequest request)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            foreach (string pair in body.Split('&'))
            {
                int equals = pair.IndexOf('=');
                if (equals > 0)
                    form[pair.Substring(0, equals)] = Uri.UnescapeDataString(pair.Substring(equals + 1));
            }
            return form;
        }

        private static string Field(Dictionary<string, string> form, string name)
        {
            string value;
            return form.TryGetValue(name, out value) ? value : "";
        }

        private static string Child(XmlNode measure, string name)
        {
            XmlNode child = measure.SelectSingleNode(name);
            return child == null ? "" : child.InnerText;
        }

        /// <summary>Reverses the client's Crypt.OldEncrypt: hex digits of UTF-8 bytes XORed with the key.</summary>
        private static string Decrypt(string hex)
        {
            byte[] key = Encoding.ASCII.GetBytes("zenroTia");
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = (byte)(Convert.ToByte(hex.Substring(2 * i, 2), 16) ^ key[i % key.Length]);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
