/*
 * Checks the library's parsing and mapping rules. SkypeApiMessage sorts a raw text line into a
 * message type and pulls out the id, handle, value and result count. SkypeError maps an error kind
 * and code to its text. The converters on SkypeManager and SkypeChatMessage turn status words into
 * enum members, with fallbacks. ReplyRuleTests joins the shared client collection to check how
 * SendMessageToSkypeAndWait ends a wait and how words from the client map on live objects.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

namespace ZaldeNo.Skype.Tests
{
    /// <summary>
    /// The rules the jobs rest on: how the client's texts are read and mapped.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// The type depends on both the command and the property. FAILUREREASON on a chat or call
        /// is an error. BUDDYSTATUS 1 means removal, 3 means addition and 2 maps to nothing. The
        /// command word is case-sensitive, as the lowercase "users" line shows.
        /// </summary>
        [Theory]
        [InlineData("CHATMESSAGE 5 STATUS SENT", SkypeApiMessageType.ChatMessageStatusChanged)]
        [InlineData("CHATMESSAGE 5 FAILUREREASON 1", SkypeApiMessageType.ErrorMessage)]
        [InlineData("CHATMESSAGE 5 BODY hi", SkypeApiMessageType.Unknown)]
        [InlineData("USERSTATUS AWAY", SkypeApiMessageType.CurrentUserStatusChanged)]
        [InlineData("USER anna ONLINESTATUS AWAY", SkypeApiMessageType.ContactStatusChanged)]
        [InlineData("USER anna BUDDYSTATUS 1", SkypeApiMessageType.ContactRemoved)]
        [InlineData("USER anna BUDDYSTATUS 3", SkypeApiMessageType.ContactAdded)]
        [InlineData("USER anna BUDDYSTATUS 2", SkypeApiMessageType.Unknown)]
        [InlineData("CONNSTATUS ONLINE", SkypeApiMessageType.CurrentUserConnectionStatusChanged)]
        [InlineData("CALL 7 STATUS RINGING", SkypeApiMessageType.CallStatusChanged)]
        [InlineData("CALL 7 FAILUREREASON 3", SkypeApiMessageType.ErrorMessage)]
        [InlineData("ERROR 9", SkypeApiMessageType.ErrorMessage)]
        [InlineData("USERS", SkypeApiMessageType.SearchResults)]
        [InlineData("USERS anna, ben", SkypeApiMessageType.SearchResults)]
        [InlineData("users anna", SkypeApiMessageType.Unknown)]
        [InlineData("PROTOCOL 3", SkypeApiMessageType.Unknown)]
        public void EachCommandGivesItsMessageType(string text, SkypeApiMessageType type)
        {
            Assert.Equal(type, new SkypeApiMessage(text).Type);
        }

        [Fact]
        public void MessagesCarryTheirCountsIdsAndValues()
        {
            // The count is the number of comma-separated names after USERS: two here, and zero
            // when nothing follows.
            Assert.Equal(2, new SkypeApiMessage("USERS anna, ben").SearchResultsLength);
            Assert.Equal(0, new SkypeApiMessage("USERS").SearchResultsLength);
            SkypeApiMessage body = new SkypeApiMessage("CHATMESSAGE 12 BODY hi there");
            // The number after CHATMESSAGE becomes ID, and everything after the property name,
            // spaces included, becomes Value.
            Assert.Equal(12, body.ID);
            Assert.Equal("hi there", body.Value);
            Assert.Equal("anna", new SkypeApiMessage("USER anna ONLINESTATUS AWAY").UserHandle);
        }

        [Fact]
        public void MalformedMessagesFailToParse()
        {
            // Each malformed shape fails differently. A chat line with no property gives
            // SkypeApiMessageException. A non-numeric call id lets FormatException through. A user
            // line missing its value indexes past the end of its parts.
            Assert.Throws<SkypeApiMessageException>(() => new SkypeApiMessage("CHATMESSAGE 5"));
            Assert.Throws<FormatException>(() => new SkypeApiMessage("CALL x STATUS RINGING"));
            Assert.Throws<IndexOutOfRangeException>(() => new SkypeApiMessage("USER anna ONLINESTATUS"));
        }

        /// <summary>
        /// Listed ERROR codes give fixed text, and "ERROR 555 Busy now" keeps only "Busy". An
        /// unlisted call code gives a generated "Unknown call error" text, and a line that is no
        /// error gives null.
        /// </summary>
        [Theory]
        [InlineData("ERROR 9", "Unknown user")]
        [InlineData("ERROR 555 Busy now", "Busy")]
        [InlineData("CALL 14 FAILUREREASON 11", "CALL: Current user not authorized by recipient.")]
        [InlineData("CALL 14 FAILUREREASON 99", "Unknown call error 99.")]
        [InlineData("CHATMESSAGE 5 FAILUREREASON 4", "CHAT: IM blocked by recipient")]
        [InlineData("PROTOCOL 3", null)]
        public void ErrorsAreLookedUpByKindAndCode(string raw, string parsed)
        {
            Assert.Equal(parsed, new SkypeError(raw).ParsedError);
        }

        /// <summary>
        /// All four are refused: ERROR with no code, "ERROR 555" with nothing after it (even though
        /// "ERROR 9" is accepted), a FAILUREREASON with no code, and a STATUS line.
        /// </summary>
        [Theory]
        [InlineData("ERROR")]
        [InlineData("ERROR 555")]
        [InlineData("CALL 14 FAILUREREASON")]
        [InlineData("CHATMESSAGE 5 STATUS")]
        public void MalformedErrorsAreRefused(string raw)
        {
            Assert.Throws<SkypeErrorMessageException>(() => new SkypeError(raw));
        }

        [Fact]
        public void ConvertersMapWordsAndFallBack()
        {
            // The converters accept numeric codes as well as words ("3" is Online) and ignore
            // case. Null or an unknown word falls back to Undefined or Unknown rather than
            // throwing. POSTED maps to Said.
            Assert.Equal(SkypeOnlineStatus.Online, SkypeManager.ConvertStringToSkypeOnlineStatus("3"));
            Assert.Equal(SkypeOnlineStatus.DND, SkypeManager.ConvertStringToSkypeOnlineStatus("dnd"));
            Assert.Equal(SkypeOnlineStatus.Undefined, SkypeManager.ConvertStringToSkypeOnlineStatus(null));
            Assert.Equal(SkypeServiceConnectionState.Online, SkypeManager.ConvertStringToSkypeServiceConnectionState("ONLINE"));
            Assert.Equal(SkypeServiceConnectionState.Undefined, SkypeManager.ConvertStringToSkypeServiceConnectionState("SOMEWHERE"));
            Assert.Equal(SkypeApiConnectionState.Undefined, SkypeManager.ConvertStringToSkypeApiConnectionState(null));
            Assert.Equal(SkypeChatMessageType.SawMembers, SkypeChatMessage.StringToSkypeChatMessageType("sawmembers"));
            Assert.Equal(SkypeChatMessageType.Said, SkypeChatMessage.StringToSkypeChatMessageType("POSTED"));
            Assert.Equal(SkypeChatMessageLeaveReason.DeclineAdd, SkypeChatMessage.StringToSkypeChatMessageLeaveReason("DECLINE_ADD"));
            Assert.Equal(SkypeChatMessageLeaveReason.Unknown, SkypeChatMessage.StringToSkypeChatMessageLeaveReason(""));
            Assert.Equal(SkypeChatMessageStatus.Read, SkypeChatMessage.StringToSkypeChatMessageStatus("read"));
            Assert.Equal(SkypeChatMessageStatus.Unknown, SkypeChatMessage.StringToSkypeChatMessageStatus("LOST"));
        }
    }

    /// <summary>
    /// The rules that need the client: how replies end a wait, and the words the objects map.
    /// </summary>
    [Collection("client")]
    public class ReplyRuleTests
    {
        /// <summary>
        /// Comes from the same collection fixture as JobTests, so these tests never run alongside
        /// those.
        /// </summary>
        private readonly StandIn _standIn;

        public ReplyRuleTests(StandIn standIn)
        {
            _standIn = standIn;
        }

        [Fact]
        public void RepliesGiveTheValueOrEndTheWaitInAnError()
        {
            using (SkypeManager skype = new SkypeManager())
            using (SkypeWindow window = new SkypeWindow())
            {
                // A separately connected window gives direct access to SendMessageToSkypeAndWait
                // next to the manager.
                window.Connect();
                SkypeCall call = skype.Call("anna.berg");
                Assert.Equal("+46 70 555 0103", call.PstnNumber);
                // A property the client answers with an error throws SkypeApiMessageException when
                // read. A refused command, such as calling an unknown handle, throws
                // SkypeErrorMessageException.
                Assert.Throws<SkypeApiMessageException>(() => call.Subject);
                Assert.Throws<SkypeErrorMessageException>(() => skype.Call("nobody"));
                string failure = string.Format("GET CALL {0} FAILUREREASON", call.CallId);
                // The FAILUREREASON reply ends the wait as an error even though it never matches
                // the expected pattern.
                Assert.Throws<SkypeErrorMessageException>(() => window.SendMessageToSkypeAndWait(failure, new Regex("^NOTHING"), 1));
                // A notification that comes before the reply is handed on and the wait goes on.
                _standIn.Play("conn ONLINE", false);
                // Only the value after the property name is returned.
                Assert.Equal("1.4.0.84", window.SendMessageToSkypeAndWait("GET SKYPEVERSION", new Regex("^SKYPEVERSION"), 1));
                // Hangs up so the call does not stay open for later tests.
                call.HangUp();
            }
        }

        [Fact]
        public void StatusWordsMapToTheirMembers()
        {
            using (SkypeManager skype = new SkypeManager())
            {
                SkypeUser ben = skype.Contacts[1];
                int changes = 0;
                ben.ContactStatusChanged += (sender, e) => changes++;
                Assert.Equal(SkypeBuddyStatus.OnBuddyList, ben.UserBuddyStatus);
                Assert.Equal(SkypeBlockedStatus.NotBlocked, ben.IsBlocked);
                // The contact starts out Away, as the client reports it.
                Assert.Equal(SkypeOnlineStatus.Away, ben.UserOnlineStatus);
                _standIn.Play("user ben.okafor BUSY");
                StandIn.PumpUntil(() => changes == 1);
                // BUSY is not a mapped word, so the status becomes Unknown instead of keeping
                // Away; the next line restores Away.
                Assert.Equal(SkypeOnlineStatus.Unknown, ben.UserOnlineStatus);
                _standIn.Play("user ben.okafor AWAY");
                StandIn.PumpUntil(() => changes == 2);

                SkypeCall call = skype.Call("ben.okafor");
                call.CallStatusChanged += (sender, e) => changes++;
                // Hold's reply is the third change on the shared counter. A local hold and
                // REMOTEHOLD both map to OnHold, and TRANSFERRED has no member, so it maps to
                // Undefined.
                call.Hold();
                StandIn.PumpUntil(() => changes == 3);
                Assert.Equal(SkypeCallStatus.OnHold, call.Status);
                _standIn.Play("call " + call.CallId + " REMOTEHOLD");
                StandIn.PumpUntil(() => changes == 4);
                Assert.Equal(SkypeCallStatus.OnHold, call.Status);
                _standIn.Play("call " + call.CallId + " TRANSFERRED");
                StandIn.PumpUntil(() => changes == 5);
                Assert.Equal(SkypeCallStatus.Undefined, call.Status);
                // The call's type stays OutgoingP2P through all these status changes.
                Assert.Equal(SkypeCallType.OutgoingP2P, call.Type);
            }
        }
    }
}
