/*
 * Declares a parameterless, void-returning delegate type for data-free events.
 */
namespace AMAnalytics
{
	public delegate void EmptyEventHandler();
}
