/*
 * Carries one message box request from a caller to the mediator: texts, button mode flags, a
 * result callback and result notifications.
 */
using System.Collections.Generic;
using alsanex.ralleria.view.components;

namespace alsanex.ralleria.model.param
{
	public class MessageBoxParams
	{
		public string Header {get;set;}
		public string Body {get;set;}
        public uint Mode { get; set; }
        public bool ResizeByTextSize { get; set; }
        public bool IsWelcome { get; set; }
        public string ID { get; set; }

        public MessageBoxBehavior.OnMessageBoxResultType Callback;
        /// <summary>
        /// Keyed by button flag values such as BUTTONS_OK, not by result codes.
        /// </summary>
        public Dictionary<uint, string> ButtonLabels;
        public Dictionary<uint, NotificationParams> ResultNotification;


        public MessageBoxParams()
       {

        }
	}
}
