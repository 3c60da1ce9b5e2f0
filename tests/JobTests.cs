/*
 * Exercises the library end to end. Each test opens a SkypeManager, one of the sample forms or the
 * console server process, and drives it. It then uses StandIn to push lines from the client side
 * and to wait for commands the client received. Events arrive through the message loop, so every
 * wait on a handler's result goes through StandIn.PumpUntil rather than a bare assertion. All
 * tests share one StandIn through the "client" collection, so they run one at a time. Each test
 * puts back any status or handle it changed before disposing its manager.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace ZaldeNo.Skype.Tests
{
    /// <summary>
    /// One test a job, through the library and the programs as they are joined, with the client
    /// stand-in playing the client.
    /// </summary>
    [Collection("client")]
    public class JobTests
    {
        /// <summary>
        /// Injected by xUnit from the "client" collection fixture, so every test in that collection
        /// sees the same instance.
        /// </summary>
        private readonly StandIn _standIn;

        public JobTests(StandIn standIn)
        {
            _standIn = standIn;
        }

        [Fact]
        public void ConnectsToTheClient()
        {
            using (SkypeManager skype = new SkypeManager())
            {
                // No wait is needed: the state is already Connected when the constructor returns.
                Assert.Equal(SkypeApiConnectionState.Connected, skype.SkypeApiState);
            }
        }

        [Fact]
        public void WithNoClientAnsweringConnectingThrowsSkypeNotAvailableException()
        {
            // Binding port 0 lets the operating system pick a free port. Stopping the listener at
            // once leaves a port with nothing listening on it.
            TcpListener unused = new TcpListener(IPAddress.Loopback, 0);
            unused.Start();
            string port = ((IPEndPoint)unused.LocalEndpoint).Port.ToString();
            unused.Stop();
            // The server gets that dead port as its argument. ReadToEnd returns only once the
            // process closes its error stream, so the test waits for the server to give up and
            // write the exception's type name.
            using (Process server = StandIn.Mono("ZaldeNo.Skype.ConsoleServerSampleJS.exe", port))
            {
                Assert.Contains("ZaldeNo.Skype.SkypeNotAvailableException", server.StandardError.ReadToEnd());
            }
        }

        [Fact]
        public void ReadsAndSetsTheClientsState()
        {
            using (SkypeManager skype = new SkypeManager())
            {
                Assert.Equal(SkypeServiceConnectionState.Online, skype.SkypeServiceState);
                Assert.Matches(@"^\d+(\.\d+)+$", skype.SkypeVersion);
                Assert.Equal("sam.taylor", skype.CurrentUserHandle);
                skype.CurrentUserHandle = "anna.berg";
                Assert.Equal("anna.berg", skype.CurrentUserHandle);
                // Restores the handle before the status checks so later tests in the shared
                // collection start from the same user.
                skype.CurrentUserHandle = "sam.taylor";
                skype.UserStatus = SkypeOnlineStatus.DND;
                Assert.Equal(SkypeOnlineStatus.DND, skype.UserStatus);
                // Status is set back to Online for the same reason, and that also checks a second
                // value round-trips.
                skype.UserStatus = SkypeOnlineStatus.Online;
                Assert.Equal(SkypeOnlineStatus.Online, skype.UserStatus);
            }
        }

        [Fact]
        public void ListsTheContactsAndReadsTheirProfiles()
        {
            using (SkypeManager skype = new SkypeManager())
            {
                SkypeUser[] contacts = skype.Contacts;
                Assert.Equal(new[] { "anna.berg", "ben.okafor", "carla.diaz" }, contacts.Select(user => user.Handle));
                // Checks reference identity: reading Contacts again must give back the same
                // SkypeUser object at that index, not an equal copy.
                Assert.Same(contacts[1], skype.Contacts[1]);
                Assert.Equal("Ben Okafor", contacts[1].FullName);
            }
        }

        [Fact]
        public void FindsAddsAndFollowsContacts()
        {
            using (SkypeManager skype = new SkypeManager())
            {
                SkypeUser[] found = null;
                SkypeUser added = null, removed = null;
                bool changed = false;
                // Each handler only records its event's data; the PumpUntil calls below wait for
                // these locals to change.
                skype.SearchResults += (sender, e) => found = e.SearchResults;
                skype.ContactAdded += (sender, e) => added = e.User;
                skype.ContactRemoved += (sender, e) => removed = e.User;
                SkypeUser anna = skype.Contacts[0];
                anna.ContactStatusChanged += (sender, e) => changed = true;

                skype.SearchUsers("volkov");
                // The search answer comes back as an event, so the loop is pumped until the
                // handler has run; found would still be null right after SearchUsers.
                StandIn.PumpUntil(() => found != null);
                Assert.Equal("dmitri.volkov", found.Single().Handle);

                skype.AddContact();
                _standIn.Play("add dmitri.volkov");
                // ContactAdded fires only after the add line is played, and only then is the new
                // contact's handle checked.
                StandIn.PumpUntil(() => added != null);
                Assert.Equal("dmitri.volkov", added.Handle);
                _standIn.Play("remove dmitri.volkov");
                StandIn.PumpUntil(() => removed != null);
                // The removal hands back the very object the add created, not a new SkypeUser for
                // the same handle.
                Assert.Same(added, removed);

                _standIn.Play("user anna.berg AWAY");
                StandIn.PumpUntil(() => changed);
                Assert.Equal(SkypeOnlineStatus.Away, anna.UserOnlineStatus);
                // Puts the contact's status back for later tests; nothing waits on it because the
                // assertions are done.
                _standIn.Play("user anna.berg ONLINE");
            }
        }

        [Fact]
        public void PlacesCallsAndTakesIncomingOnes()
        {
            using (SkypeManager skype = new SkypeManager())
            {
                IncomingCallEventArgs incoming = null;
                int changes = 0;
                skype.IncomingCall += (sender, e) => incoming = e;

                SkypeCall call = skype.Call("ben.okafor");
                call.CallStatusChanged += (sender, e) => changes++;
                // Right after Call returns the status is still Routing. Each later status update
                // bumps changes once, so the counter shows which update has landed.
                Assert.Equal(SkypeCallStatus.Routing, call.Status);
                _standIn.Play("call " + call.CallId + " INPROGRESS");
                StandIn.PumpUntil(() => changes == 1);
                Assert.Equal(SkypeCallStatus.InProgress, call.Status);
                call.HangUp();
                // HangUp's Finished status arrives as the second status change, hence the wait for
                // 2.
                StandIn.PumpUntil(() => changes == 2);
                Assert.Equal(SkypeCallStatus.Finished, call.Status);

                _standIn.Play("ring carla.diaz");
                StandIn.PumpUntil(() => incoming != null);
                Assert.Equal("carla.diaz", incoming.User.Handle);
                Assert.Equal(SkypeCallType.IncomingP2P, incoming.Call.Type);
                // Ends the incoming call so it is not left open for the next test.
                incoming.Call.HangUp();
            }
        }

        [Fact]
        public void SendsAndReceivesChatMessages()
        {
            using (SkypeManager skype = new SkypeManager())
            {
                SkypeChatMessage received = null;
                string bodies = "";
                bool changed = false;
                skype.IncomingChatMessage += (sender, e) => { received = e.Message; bodies += received.Body + ";"; };

                SkypeChatMessage sent = skype.SendChatMessage("anna.berg", "see you");
                sent.ChatMessageStatusChanged += (sender, e) => changed = true;
                // The message id from SendChatMessage ties the played SENT status to this message.
                _standIn.Play("chat " + sent.MessageId + " SENT");
                StandIn.PumpUntil(() => changed);
                Assert.Equal(SkypeChatMessageStatus.Sent, sent.Status);

                // Two messages that come together are handed on one after the other.
                _standIn.Play("say anna.berg first", false);
                _standIn.Play("say ben.okafor hello there");
                // The handler appends each body and a semicolon, so this exact string proves both
                // messages arrived once each, in order.
                StandIn.PumpUntil(() => bodies == "first;hello there;");
                // received holds the last message, so this is the second sender's display name
                // rather than its handle.
                Assert.Equal("Ben", received.FromDisplayName);
                // The window is measured against UtcNow, so the timestamp must be in UTC and no
                // more than a minute old.
                Assert.InRange((DateTime)received.Timestamp, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
                // A received message is marked seen: the wait looks for the SET CHATMESSAGE ...
                // SEEN command for the last message's id.
                _standIn.WaitFor(": SET CHATMESSAGE " + received.MessageId + " SEEN$");
            }
        }

        [Fact]
        public void RaisesTheClientsEvents()
        {
            using (SkypeManager skype = new SkypeManager())
            {
                CurrentUserStatusChangedEventArgs status = null;
                ConnectionStatusChangedEventArgs connection = null;
                SkypeErrorMessageEventArgs error = null;
                skype.CurrentUserStatusChanged += (sender, e) => status = e;
                skype.ConnectionStatusChanged += (sender, e) => connection = e;
                skype.ErrorMessage += (sender, e) => error = e;

                _standIn.Play("me AWAY");
                StandIn.PumpUntil(() => status != null);
                Assert.Equal(SkypeOnlineStatus.Away, status.State);
                _standIn.Play("conn PAUSING");
                StandIn.PumpUntil(() => connection != null);
                Assert.Equal(SkypeServiceConnectionState.Pausing, connection.State);
                _standIn.Play("error 9");
                StandIn.PumpUntil(() => error != null);
                // Error code 9 is looked up to its text, the same mapping RuleTests checks for
                // "ERROR 9".
                Assert.Equal("Unknown user", error.Message.ParsedError);
                // Both lines put the client's status and connection back for the tests that
                // follow.
                _standIn.Play("me ONLINE");
                _standIn.Play("conn ONLINE");
            }
        }

        [Fact]
        public void CallWindowCallsTheSelectedContact()
        {
            CallSampleJS.Form1 form = new CallSampleJS.Form1();
            try
            {
                form.Show();
                ListBox contacts = Find<ListBox>(form);
                // By the time Show returns, the form's list box already holds the contact handles.
                Assert.Equal(new[] { "anna.berg", "ben.okafor", "carla.diaz" }, contacts.Items.Cast<string>());
                // Index 2 selects the third contact; the click must send a CALL command naming
                // that handle.
                contacts.SelectedIndex = 2;
                Find<Button>(form).PerformClick();
                _standIn.WaitFor(@": CALL carla\.diaz$");
            }
            finally
            {
                ((SkypeManager)typeof(CallSampleJS.Form1).GetField("_skype", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).Dispose();
                // The form is disposed only after its private _skype manager, which the line above
                // reaches by reflection.
                form.Dispose();
            }
        }

        [Fact]
        public void ChatWindowSendsTheBoxsTextToTheSelectedContact()
        {
            ChatSampleJS.Form1 form = new ChatSampleJS.Form1();
            try
            {
                form.Show();
                Assert.Equal(new[] { "anna.berg", "ben.okafor", "carla.diaz" }, Find<ComboBox>(form).Items.Cast<string>());
                // A two-line text: the first line goes out in the MESSAGE command, and the second
                // appears as the next line WaitFor returns, seen[1].
                Find<TextBox>(form).Text = "first line\nsecond line";
                Find<Button>(form).PerformClick();
                string[] seen = _standIn.WaitFor(": MESSAGE anna.berg first line$");
                Assert.Equal("second line", seen[1]);
            }
            finally
            {
                // ChatSampleJS makes _skype reachable from the tests, so no reflection is needed,
                // unlike the call window.
                form._skype.Dispose();
                form.Dispose();
            }
        }

        [Fact]
        public void ConsoleServerPrintsMessagesAndEndsOnClose()
        {
            _standIn.Forget();
            // A null argument starts the server with no port, unlike the no-client test, so it
            // connects to the running client.
            Process server = StandIn.Mono("ZaldeNo.Skype.ConsoleServerSampleJS.exe", null);
            try
            {
                Assert.Equal("Starting server...", server.StandardOutput.ReadLine());
                // The PROTOCOL 3 line from a numbered sender marks the server's handshake reaching
                // the client.
                _standIn.WaitFor("^-> \\d+: PROTOCOL 3$");
                // The server subscribes once SkypeManager's constructor has returned, just after
                // the handshake; a message handled before then is not its to print.
                Thread.Sleep(1000);
                _standIn.Play("say anna.berg good morning");
                // The async read with a 15-second bound keeps a silent server from hanging the
                // test. The server prints each message as handle, colon, body.
                Task<string> line = server.StandardOutput.ReadLineAsync();
                Assert.True(line.Wait(15000));
                Assert.Equal("anna.berg: good morning", line.Result);
                // A "close" message makes the server end on its own, which is then checked through
                // exit code 0.
                _standIn.Play("say anna.berg close");
                Assert.True(server.WaitForExit(15000));
                Assert.Equal(0, server.ExitCode);
            }
            finally
            {
                // Kills the process only if it is still running after a failed step, so no server
                // outlives the test.
                if (!server.HasExited)
                {
                    server.Kill();
                }
            }
        }

        /// <summary>
        /// Depth-first search of the control tree that returns the first control of type T, or null
        /// if there is none. Callers use the result directly, so a missing control surfaces as a
        /// NullReferenceException.
        /// </summary>
        private static T Find<T>(Control parent) where T : Control
        {
            foreach (Control control in parent.Controls)
            {
                // The child itself is tried first; if it is not a T, the search goes into that
                // child's own controls before moving on to its siblings.
                T found = control as T ?? Find<T>(control);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
