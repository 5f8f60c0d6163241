using PureMVC.Interfaces;

namespace alsanex.ralleria.model.param
{
	/// <summary>
	/// Notification parameters
	/// </summary>
	public class NotificationParams
	{
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aName">Name</param>
        /// <param name="aBody">Body</param>
        public NotificationParams(string aName, object aBody)
        {
            // Holds a notification to send later, such as when a ghost effect reaches its target.
            Name = aName;
            Body = aBody;
        }

        /// <summary>
        /// Name of notification
        /// </summary>
		public string Name { get; set; }

        /// <summary>
        /// Body of notification
        /// </summary>
        public object Body { get; set; }
	}
}
