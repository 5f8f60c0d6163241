// Stand-in for Prime31's Etcetera plug-in for iOS: its EtceteraBinding class, and its namespaces
// Etcetera and Etcetera.Extensions, which several app files import without using anything from
// them. There is no Facebook, Twitter or mail service here, so none is available and no composer
// opens; the mail drafts and photo-album saves asked for are kept for reading.
using System.Collections.Generic;

public static class EtceteraBinding
{
	/// <summary>
	/// One showMailComposerWithAttachment call.
	/// </summary>
	public class MailDraft
	{
		public string	AttachmentPath;
		public string	MimeType;
		public string	AttachmentName;
		public string	To;
		public string	Subject;
		public string	Body;
		public bool		IsHtml;
	}

	public static readonly List<MailDraft>	Mails				= new List<MailDraft>();
	public static readonly List<string>		SavedToPhotoAlbum	= new List<string>();

	public static bool isFacebookAvailable()
	{
		return false;
	}

	public static bool isTwitterAvailable()
	{
		return false;
	}

	public static bool isEmailAvailable()
	{
		return false;
	}

	/// <summary>
	/// False: no composer was shown.
	/// </summary>
	public static bool showFacebookComposer(string message, string imagePath)
	{
		return false;
	}

	/// <summary>
	/// False: no composer was shown.
	/// </summary>
	public static bool showTweetComposer(string message, string imagePath)
	{
		return false;
	}

	/// <summary>
	/// There is no app bundle with localized strings here, so the default is the answer.
	/// </summary>
	public static string getLocalizedString(string key, string defaultValue)
	{
		return defaultValue;
	}

	public static void showMailComposerWithAttachment(string filePathToAttachment, string attachmentMimeType, string attachmentFilename, string toAddress, string subject, string body, bool isHTML)
	{
		Mails.Add(new MailDraft { AttachmentPath = filePathToAttachment, MimeType = attachmentMimeType, AttachmentName = attachmentFilename, To = toAddress, Subject = subject, Body = body, IsHtml = isHTML });
	}

	public static void saveImageToPhotoAlbum(string filePath)
	{
		SavedToPhotoAlbum.Add(filePath);
	}
}

namespace Etcetera
{
	// Nothing of this namespace is used; this type is here only so `using Etcetera;` resolves.
	internal static class NamespaceMarker
	{
	}
}

namespace Etcetera.Extensions
{
	// Nothing of this namespace is used; this type is here only so `using Etcetera.Extensions;` resolves.
	internal static class NamespaceMarker
	{
	}
}
