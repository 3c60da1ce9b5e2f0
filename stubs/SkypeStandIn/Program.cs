// Stand-in for the Skype desktop client. It speaks the client API over the wire of the user32
// stand-in (stubs/user32): it attaches the windows that send the discover broadcast, answers
// their requests from its own state, and plays the far side from commands on its standard input.
// Its users come from users.tsv beside it; the first one is the current user.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SkypeStandIn
{
    internal static class Program
    {
        /// <summary>
        /// The window handle this client gives in its attach message.
        /// </summary>
        private const long ClientWindow = 0x5C1E;
        /// <summary>
        /// GET SKYPEVERSION always answers with this fixed version, whereas the Skype client
        /// reports its own installed version.
        /// </summary>
        private const string Version = "1.4.0.84";
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
        private static readonly string[] UserStatuses = { "UNKNOWN", "ONLINE", "OFFLINE", "SKYPEME", "AWAY", "NA", "DND", "INVISIBLE", "LOGGEDOUT" };

        private static readonly object Lock = new object();
        private static readonly Dictionary<long, Stream> Windows = new Dictionary<long, Stream>();
        private static readonly Dictionary<string, Dictionary<string, string>> Users = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<int, Dictionary<string, string>> Calls = new Dictionary<int, Dictionary<string, string>>();
        private static readonly Dictionary<int, DateTime> CallStarts = new Dictionary<int, DateTime>();
        private static readonly Dictionary<int, Dictionary<string, string>> Messages = new Dictionary<int, Dictionary<string, string>>();
        private static string _currentUser;
        private static string _connStatus = "ONLINE";
        private static int _nextId = 1;

        private static readonly List<KeyValuePair<Regex, Func<Match, string>>> Requests = new List<KeyValuePair<Regex, Func<Match, string>>>
        {
            Request(@"PROTOCOL (\d+)", m => "PROTOCOL " + Math.Min(int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), 5)),
            Request("GET CONNSTATUS", m => "CONNSTATUS " + _connStatus),
            Request("GET SKYPEVERSION", m => "SKYPEVERSION " + Version),
            Request("GET USERSTATUS", m => "USERSTATUS " + Users[_currentUser]["ONLINESTATUS"]),
            Request(@"SET USERSTATUS (\S+)", m => SetUserStatus(m.Groups[1].Value.ToUpperInvariant())),
            Request("GET CURRENTUSERHANDLE", m => "CURRENTUSERHANDLE " + _currentUser),
            Request(@"SET CURRENTUSERHANDLE (\S+)", m => SetCurrentUser(m.Groups[1].Value)),
            Request("SEARCH FRIENDS", m => "USERS " + string.Join(", ", Users.Keys.Where(h => Users[h]["BUDDYSTATUS"] == "3"))),
            Request(@"SEARCH USERS (.+)", m => ("USERS " + string.Join(", ", Users.Keys.Where(h => h != _currentUser && (Contains(h, m.Groups[1].Value) || Contains(Users[h]["FULLNAME"], m.Groups[1].Value))))).TrimEnd()),
            Request("OPEN ADDAFRIEND", m => "OPEN ADDAFRIEND"),
            Request(@"CALL (\S+)", m => PlaceCall(m.Groups[1].Value)),
            Request(@"SET CALL (\d+) STATUS (\S+)", m => SetCallStatus(m)),
            Request(@"GET CALL (\d+) (\S+)", m => GetProperty("CALL", Calls, m, "ERROR 12 Unknown call", "ERROR 13 Invalid PROP")),
            Request(@"MESSAGE (\S+) (.*)", m => SendChatMessage(m.Groups[1].Value, m.Groups[2].Value)),
            Request(@"SET CHATMESSAGE (\d+) SEEN", m => MarkSeen(m)),
            Request(@"GET CHATMESSAGE (\d+) (\S+)", m => GetProperty("CHATMESSAGE", Messages, m, "ERROR 15 Unknown message", "ERROR 106 Invalid PROP")),
            Request(@"GET USER (\S+) (\S+)", m => GetUser(m.Groups[1].Value, m.Groups[2].Value.ToUpperInvariant())),
        };

        private static KeyValuePair<Regex, Func<Match, string>> Request(string pattern, Func<Match, string> answer)
        {
            return new KeyValuePair<Regex, Func<Match, string>>(new Regex("^" + pattern + "$", Options | RegexOptions.Singleline), answer);
        }

        private static void Main()
        {
            string[] lines = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "users.tsv"));
            string[] columns = lines[0].Split('\t');
            foreach (string line in lines.Skip(1).Where(l => l.Length > 0))
            {
                string[] values = line.Split('\t');
                Users[values[0]] = Enumerable.Range(1, columns.Length - 1).ToDictionary(i => columns[i], i => values[i]);
                if (_currentUser == null)
                {
                    _currentUser = values[0];
                }
            }

            string portSetting = Environment.GetEnvironmentVariable("SKYPE_STANDIN_PORT");
            int port = string.IsNullOrEmpty(portSetting) ? 33033 : int.Parse(portSetting, CultureInfo.InvariantCulture);
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() => { while (true) { Stream stream = listener.AcceptTcpClient().GetStream(); new Thread(() => Serve(stream)) { IsBackground = true }.Start(); } }) { IsBackground = true }.Start();
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "Skype stand-in listening on 127.0.0.1:{0}", port));

            string command;
            while ((command = Console.ReadLine()) != null)
            {
                lock (Lock)
                {
                    Play(command.Trim());
                }
            }
        }

        /// <summary>
        /// Reads one program's messages: the discover broadcast attaches its window, and each text
        /// gets its answer.
        /// </summary>
        private static void Serve(Stream stream)
        {
            try
            {
                string header;
                while ((header = ReadLine(stream)) != null)
                {
                    string[] words = header.Split(' ');
                    lock (Lock)
                    {
                        if (words[0] == "POST" && words[2] == "SkypeControlAPIDiscover")
                        {
                            long window = long.Parse(words[3], CultureInfo.InvariantCulture);
                            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "<- {0}: discover", window));
                            Windows[window] = stream;
                            // Every discover gets a successful attach at once, with the fixed
                            // window as wParam. The Skype client may first answer pending
                            // authorization and wait for its user to allow the program, or answer
                            // refused.
                            Post(window, "SkypeControlAPIAttach", ClientWindow, 0);
                        }
                        else if (words[0] == "COPYDATA")
                        {
                            byte[] text = new byte[int.Parse(words[3], CultureInfo.InvariantCulture)];
                            for (int read = 0; read < text.Length; )
                            {
                                int count = stream.Read(text, read, text.Length - read);
                                if (count <= 0)
                                {
                                    return;
                                }
                                read += count;
                            }
                            long sender = long.Parse(words[2], CultureInfo.InvariantCulture);
                            string request = Encoding.UTF8.GetString(text);
                            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "<- {0}: {1}", sender, request));
                            if (Windows.ContainsKey(sender) && long.Parse(words[1], CultureInfo.InvariantCulture) == ClientWindow)
                            {
                                Send(sender, Answer(request));
                            }
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                lock (Lock)
                {
                    foreach (long window in Windows.Where(w => w.Value == stream).Select(w => w.Key).ToList())
                    {
                        Windows.Remove(window);
                    }
                }
            }
        }

        private static string ReadLine(Stream stream)
        {
            List<byte> line = new List<byte>();
            int next;
            while ((next = stream.ReadByte()) != '\n')
            {
                if (next < 0)
                {
                    return null;
                }
                line.Add((byte)next);
            }
            return Encoding.UTF8.GetString(line.ToArray());
        }

        private static void Post(long window, string message, long wParam, long lParam)
        {
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "-> {0}: {1} {2} {3}", window, message, wParam, lParam));
            Write(window, string.Format(CultureInfo.InvariantCulture, "POST {0} {1} {2} {3}\n", window, message, wParam, lParam), new byte[0]);
        }

        private static void Send(long window, string text)
        {
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "-> {0}: {1}", window, text));
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            Write(window, string.Format(CultureInfo.InvariantCulture, "COPYDATA {0} {1} {2}\n", window, ClientWindow, bytes.Length), bytes);
        }

        private static void Write(long window, string header, byte[] text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(header).Concat(text).ToArray();
            try
            {
                Windows[window].Write(bytes, 0, bytes.Length);
            }
            catch (IOException)
            {
                Windows.Remove(window);
            }
        }

        /// <summary>
        /// Sends a notification to every window attached.
        /// </summary>
        private static void Notify(string text)
        {
            foreach (long window in Windows.Keys.ToList())
            {
                Send(window, text);
            }
        }

        private static string Answer(string request)
        {
            foreach (KeyValuePair<Regex, Func<Match, string>> entry in Requests)
            {
                Match match = entry.Key.Match(request);
                if (match.Success)
                {
                    return entry.Value(match);
                }
            }
            if (request.StartsWith("GET ", StringComparison.OrdinalIgnoreCase))
            {
                return "ERROR 7 GET: invalid WHAT";
            }
            return request.StartsWith("SET ", StringComparison.OrdinalIgnoreCase) ? "ERROR 18 SET: invalid WHAT" : "ERROR 2 Unknown command";
        }

        private static bool Contains(string text, string part)
        {
            return text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static string SetUserStatus(string status)
        {
            if (!UserStatuses.Contains(status))
            {
                return "ERROR 28 Unknown userstatus";
            }
            Users[_currentUser]["ONLINESTATUS"] = status;
            return "USERSTATUS " + status;
        }

        private static string SetCurrentUser(string handle)
        {
            if (!Users.ContainsKey(handle))
            {
                return "ERROR 9 Unknown user";
            }
            // A new current user starts offline.
            _currentUser = Users.Keys.First(h => string.Equals(h, handle, StringComparison.OrdinalIgnoreCase));
            Users[_currentUser]["ONLINESTATUS"] = "OFFLINE";
            return "CURRENTUSERHANDLE " + _currentUser;
        }

        private static string GetUser(string handle, string property)
        {
            if (!Users.ContainsKey(handle))
            {
                return "ERROR 9 Unknown user";
            }
            string value;
            return Users[handle].TryGetValue(property, out value) ? string.Format(CultureInfo.InvariantCulture, "USER {0} {1} {2}", handle, property, value) : "ERROR 10 Invalid PROP";
        }

        private static int NewCall(string partner, string type, string status)
        {
            int id = _nextId++;
            Dictionary<string, string> user = Users[partner];
            Calls[id] = new Dictionary<string, string>
            {
                { "PARTNER_HANDLE", partner }, { "PARTNER_DISPNAME", user["DISPLAYNAME"] }, { "CONF_ID", "0" }, { "TYPE", type },
                { "STATUS", status }, { "FAILUREREASON", "0" }, { "SUBJECT", "" }, { "PSTN_NUMBER", user["PHONE_MOBILE"] },
                { "DURATION", "0" }, { "PSTN_STATUS", "" },
            };
            return id;
        }

        private static string PlaceCall(string handle)
        {
            if (!Users.ContainsKey(handle))
            {
                return "ERROR 9 Unknown user";
            }
            // A placed call stays at ROUTING until a "call" command on standard input moves it on.
            // The Skype client moves a call on by itself as the other side rings and answers.
            int id = NewCall(handle, "OUTGOING_P2P", "ROUTING");
            return string.Format(CultureInfo.InvariantCulture, "CALL {0} STATUS ROUTING", id);
        }

        private static void ChangeCall(int id, string status)
        {
            if (status == "INPROGRESS" && !CallStarts.ContainsKey(id))
            {
                CallStarts[id] = DateTime.UtcNow;
            }
            if (status == "FINISHED" && CallStarts.ContainsKey(id))
            {
                Calls[id]["DURATION"] = ((int)(DateTime.UtcNow - CallStarts[id]).TotalSeconds).ToString(CultureInfo.InvariantCulture);
            }
            Calls[id]["STATUS"] = status;
        }

        private static string SetCallStatus(Match m)
        {
            int id = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            string status = m.Groups[2].Value.ToUpperInvariant();
            if (!Calls.ContainsKey(id))
            {
                return "ERROR 20 Unknown call";
            }
            if (status != "INPROGRESS" && status != "ONHOLD" && status != "FINISHED")
            {
                return "ERROR 21 Unknown/disallowed call prop";
            }
            ChangeCall(id, status == "ONHOLD" ? "LOCALHOLD" : status);
            return string.Format(CultureInfo.InvariantCulture, "CALL {0} STATUS {1}", id, Calls[id]["STATUS"]);
        }

        /// <summary>
        /// Answers GET CALL or GET CHATMESSAGE: the object, id and property, then the value.
        /// </summary>
        private static string GetProperty(string kind, Dictionary<int, Dictionary<string, string>> table, Match m, string unknown, string invalid)
        {
            int id = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            string property = m.Groups[2].Value.ToUpperInvariant();
            string value;
            if (!table.ContainsKey(id))
            {
                return unknown;
            }
            return table[id].TryGetValue(property, out value) ? string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", kind, id, property, value) : invalid;
        }

        private static int NewChatMessage(string from, string to, string body, string status)
        {
            int id = _nextId++;
            Messages[id] = new Dictionary<string, string>
            {
                { "CHATNAME", string.Format(CultureInfo.InvariantCulture, "#{0}/${1}", from, to) },
                { "TIMESTAMP", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture) },
                { "FROM_HANDLE", from }, { "FROM_DISPLAYNAME", Users[from]["DISPLAYNAME"] }, { "TYPE", "SAID" },
                { "USERS", from + " " + to }, { "LEAVEREASON", "" }, { "BODY", body }, { "STATUS", status },
            };
            return id;
        }

        private static string SendChatMessage(string handle, string body)
        {
            if (!Users.ContainsKey(handle))
            {
                return "ERROR 9 Unknown user";
            }
            // A sent message stays at SENDING until a "chat" command on standard input changes it.
            // The Skype client moves a message on to SENT by itself once it is delivered.
            int id = NewChatMessage(_currentUser, handle, body, "SENDING");
            return string.Format(CultureInfo.InvariantCulture, "CHATMESSAGE {0} STATUS SENDING", id);
        }

        private static string MarkSeen(Match m)
        {
            int id = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            if (!Messages.ContainsKey(id))
            {
                return "ERROR 31 Unknown message id";
            }
            Messages[id]["STATUS"] = "READ";
            return string.Format(CultureInfo.InvariantCulture, "CHATMESSAGE {0} STATUS READ", id);
        }

        /// <summary>
        /// Plays one command of the far side: changes the state and notifies every window.
        /// </summary>
        private static void Play(string command)
        {
            string[] words = command.Split(new[] { ' ' }, 3);
            string verb = words[0].ToLowerInvariant();
            string argument = words.Length > 1 ? words[1] : "";
            string rest = words.Length > 2 ? words[2] : "";
            int id;
            bool isId = int.TryParse(argument, NumberStyles.None, CultureInfo.InvariantCulture, out id);

            if ((verb == "ring" || verb == "say" || verb == "add" || verb == "remove" || verb == "user") && !Users.ContainsKey(argument))
            {
                Console.WriteLine("unknown user: " + argument);
            }
            else if ((verb == "call" || verb == "fail") && !(isId && Calls.ContainsKey(id)) || verb == "chat" && !(isId && Messages.ContainsKey(id)))
            {
                Console.WriteLine("unknown id: " + argument);
            }
            else if (verb == "ring")
            {
                Notify(string.Format(CultureInfo.InvariantCulture, "CALL {0} STATUS RINGING", NewCall(argument, "INCOMING_P2P", "RINGING")));
            }
            else if (verb == "call" && rest.Length > 0)
            {
                ChangeCall(id, rest.ToUpperInvariant());
                Notify(string.Format(CultureInfo.InvariantCulture, "CALL {0} STATUS {1}", id, Calls[id]["STATUS"]));
            }
            else if (verb == "fail" && rest.Length > 0)
            {
                Calls[id]["FAILUREREASON"] = rest;
                ChangeCall(id, "FAILED");
                Notify(string.Format(CultureInfo.InvariantCulture, "CALL {0} FAILUREREASON {1}", id, rest));
                Notify(string.Format(CultureInfo.InvariantCulture, "CALL {0} STATUS FAILED", id));
            }
            else if (verb == "say" && rest.Length > 0)
            {
                Notify(string.Format(CultureInfo.InvariantCulture, "CHATMESSAGE {0} STATUS RECEIVED", NewChatMessage(argument, _currentUser, rest, "RECEIVED")));
            }
            else if (verb == "chat" && rest.Length > 0)
            {
                Messages[id]["STATUS"] = rest.ToUpperInvariant();
                Notify(string.Format(CultureInfo.InvariantCulture, "CHATMESSAGE {0} STATUS {1}", id, Messages[id]["STATUS"]));
            }
            else if (verb == "add" || verb == "remove")
            {
                Users[argument]["BUDDYSTATUS"] = verb == "add" ? "3" : "1";
                Notify(string.Format(CultureInfo.InvariantCulture, "USER {0} BUDDYSTATUS {1}", argument, Users[argument]["BUDDYSTATUS"]));
            }
            else if (verb == "user" && rest.Length > 0)
            {
                Users[argument]["ONLINESTATUS"] = rest.ToUpperInvariant();
                Notify(string.Format(CultureInfo.InvariantCulture, "USER {0} ONLINESTATUS {1}", argument, Users[argument]["ONLINESTATUS"]));
            }
            else if (verb == "me" && argument.Length > 0)
            {
                Users[_currentUser]["ONLINESTATUS"] = argument.ToUpperInvariant();
                Notify("USERSTATUS " + Users[_currentUser]["ONLINESTATUS"]);
            }
            else if (verb == "conn" && argument.Length > 0)
            {
                _connStatus = argument.ToUpperInvariant();
                Notify("CONNSTATUS " + _connStatus);
            }
            else if (verb == "error" && argument.Length > 0)
            {
                Notify(string.Format(CultureInfo.InvariantCulture, "ERROR {0} {1}", argument, rest).TrimEnd());
            }
            else if (command.Length > 0)
            {
                Console.WriteLine("commands: ring <handle>, call <id> <STATUS>, fail <id> <code>, say <handle> <text>, chat <id> <STATUS>, add <handle>, remove <handle>, user <handle> <STATUS>, me <STATUS>, conn <STATUS>, error <code> [text]");
            }
        }
    }
}
