using EMMA.ConversationScreen;

namespace EMMA.IntroScreen
{
	/// <summary>
	/// The intro offers no choice: this footer holds none and shows nothing.
	/// </summary>
	class FakeFooter : IChoiceManager
	{
		public bool HasChoices { get { return false; } }

		public void Open()
		{
		}

		public void EmptyAndClose()
		{
		}

		public void AddChoices(string[] choices)
		{
		}
	}
}
