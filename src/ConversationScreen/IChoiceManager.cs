/*
 * Contracts for a selectable choice, which has an index and a bounding rectangle, and for a
 * manager that adds, opens and empties choices.
 */
using Microsoft.Xna.Framework;

namespace EMMA.ConversationScreen {
    interface Choice {
        int GetIndex();
        Rectangle GetBounds();
    }

    interface IChoiceManager {
        bool HasChoices { get; }
        void Open();
        void EmptyAndClose();
        void AddChoices(string[] choices);
    }
}
