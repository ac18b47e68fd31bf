using System;

namespace MivaTec
{
	/// <summary>
	/// A notification of the user (UserControl.GetUserNotifications). Type is one of
	/// AppParams.NotificationType; ContentId and EventId tell the place or event it is about.
	/// </summary>
	public class Notif
	{
		public int Id { get; set; }
		public string Type { get; set; }
		public string Message { get; set; }
		public int? ContentId { get; set; }
		public int? EventId { get; set; }
		public DateTime CreationDate { get; set; }
	}
}
