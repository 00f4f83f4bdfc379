/*
 * Contract for adding messages by id and content with an optional timestamp, and for clearing
 * them.
 */
using System;

namespace EMMA.ConversationScreen {
    interface IMessageManager {
        bool IsFullScrolled { get; }
        /// <summary>
        /// When callers omit them, y defaults to 0 and animate to true.
        /// </summary>
        Message Add(int id, string content, DateTime? datetime, int y = 0, bool animate = true);
        void Clean();
    }
}
