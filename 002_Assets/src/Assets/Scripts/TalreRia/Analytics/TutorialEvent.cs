/*
 * Immutable record of one tutorial step: which tutorial, the step's name and state, its order, and
 * whether it completes the tutorial. AnalyticsTracker maps these onto a CustomEvent's category,
 * value, subcategory and value_int.
 */
namespace TalreRia.Analytics
{
	public class TutorialEvent
	{
		private readonly string _tutorial;
		private readonly string _name;
		private readonly bool _completed;
		private readonly string _state;
		private readonly int _order;

		public TutorialEvent(string tutorial, string name, bool completed, string state, int order)
		{
			_tutorial = tutorial;
			_name = name;
			_completed = completed;
			_state = state;
			_order = order;
		}

		public string Tutorial
		{
			get { return _tutorial; }
		}

		public string Name
		{
			get { return _name; }
		}

		public bool Completed
		{
			get { return _completed; }
		}

		public string State
		{
			get { return _state; }
		}

		public int Order
		{
			get { return _order; }
		}
	}
}
