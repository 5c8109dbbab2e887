/*
 * Contract for writing a log message.
 */
namespace ElneTo
{

	public interface ILog
	{
		void Write(string message);
	}
}
