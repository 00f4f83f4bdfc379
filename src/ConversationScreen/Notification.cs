/*
 * Value type pairing a content string with a time held as a long.
 */
namespace EMMA.ConversationScreen {
    struct Notification {
        public long Time;
        public string Content;
    }
}
