/*
 * Checks how message keys are built from producer and message names and split back, and how
 * parameter filters decide whether a message passes.
 */
using org.symefen.lumos.Kernel.Messaging;
using org.symefen.lumos.Kernel.Messaging.Message;
using Xunit;

namespace Lumos.Tests.SharedLibrary
{
    public class MessagingTests
    {
        [Fact]
        public void MessageKeyJoinsProducerAndMessageAndSplitsBack()
        {
            var msg = new GenericStringMessage("KernelLogManager", "OnNotificationEvent", "ActualMessage", "hello");
            // The arguments are message then producer, and the key matches the one built from the
            // message object.
            string key = AbstractMessage.CreateMessageKey("OnNotificationEvent", "KernelLogManager");
            Assert.Equal(key, AbstractMessage.CreateMessageKey(msg));
            // Swapping the arguments gives another key, so their order matters.
            Assert.NotEqual(key, AbstractMessage.CreateMessageKey("KernelLogManager", "OnNotificationEvent"));
            // The parts come back producer first, and a string that is not a key gives null.
            Assert.Equal(new[] { "KernelLogManager", "OnNotificationEvent" }, AbstractMessage.GetPartsFromKey(key));
            Assert.Null(AbstractMessage.GetPartsFromKey("no key"));
        }

        [Fact]
        public void FiltersPassMessagesByParameter()
        {
            var a = new GenericStringMessage("P", "M", "graph-1", "x");
            var b = new GenericStringMessage("P", "M", "graph-22", "x");
            var c = new GenericStringMessage("P", "M", "other", "x");

            // graph-22 fails although it starts with graph-1, so the list is matched against the
            // whole value.
            var list = new MessageFilter(GenericStringMessage.PARA_STRING_ID, EFilterOption.OR_LIST_MATCH, "graph-1", "other");
            Assert.True(list.CanPass(a));
            Assert.False(list.CanPass(b));

            var regex = new MessageFilter(GenericStringMessage.PARA_STRING_ID, EFilterOption.REGEX, "^graph-\\d\\d$");
            // graph-1 has only one digit, so the two-digit pattern rejects it.
            Assert.False(regex.CanPass(a));
            Assert.True(regex.CanPass(b));
            // With no pattern given, the regex filter lets c through.
            Assert.True(new MessageFilter(GenericStringMessage.PARA_STRING_ID, EFilterOption.REGEX).CanPass(c));

            // The | operator combines two filters, and a message passes if either one passes it.
            var either = new MessageFilter(GenericStringMessage.PARA_STRING_ID, EFilterOption.OR_LIST_MATCH, "graph-1") | regex;
            Assert.True(either.CanPass(a));
            Assert.True(either.CanPass(b));
            Assert.False(either.CanPass(c));
        }
    }
}
