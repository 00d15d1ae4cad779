/*
 * Holds the exception-management mode, On by default, and an untyped publisher list that
 * Publishers exposes live for direct changes.
 */
using System.Collections;


namespace JalvoNix
{
	public class ExceptionManagementSettings
	{
		ExceptionManagementMode mode = ExceptionManagementMode.On;
		ArrayList publishers = new ArrayList();
		
		public ExceptionManagementMode Mode { get { return mode; } set { mode = value; } }
		public ArrayList Publishers { get { return publishers; } }
		
		public void AddPublisher(PublisherSettings publisher)
		{
			publishers.Add(publisher);
		}
	}
}
