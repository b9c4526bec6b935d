// Stand-in for the Plugin.NFC package (not served): the phone's NFC reader and one tag. The tag holds
// one record whose text is STANDIN_NFC; it is presented when listening or publishing starts. With
// STANDIN_NFC unset no tag is there. Writing the tag sets STANDIN_NFC to the written text, and
// clearing it unsets STANDIN_NFC.
using System;
using System.Linq;
using System.Text;

namespace Plugin.NFC
{
    /// <summary>
    /// The environment variable is the state all calls share: each start reads it into a fresh
    /// TagInfo with one Mime record, then StartListening passes that tag to OnMessageReceived and
    /// StartPublishing passes it with its clearMessage flag to OnTagDiscovered, while
    /// PublishMessage and ClearMessage write the variable back before raising OnMessagePublished.
    /// </summary>
    public static class CrossNFC
    {
        public static bool IsSupported => true;
        public static NFCImplementation Current { get; } = new NFCImplementation();
    }

    public class NFCImplementation
    {
        private const string Variable = "STANDIN_NFC";

        /// <summary>
        /// Fixed to true in this stub, unlike Plugin.NFC, where these depend on the device's NFC
        /// hardware and settings.
        /// </summary>
        public bool IsAvailable => true;
        public bool IsEnabled => true;
        public bool IsWritingTagSupported => true;

        public event Action<ITagInfo> OnMessageReceived;
        public event Action<ITagInfo> OnMessagePublished;
        public event Action<ITagInfo, bool> OnTagDiscovered;

        /// <summary>The tag in front of the reader, or null.</summary>
        private static TagInfo PresentedTag()
        {
            var text = Environment.GetEnvironmentVariable(Variable);
            Console.WriteLine("[device] NFC: " + (string.IsNullOrEmpty(text) ? "no tag" : "tag with \"" + text + "\""));
            return string.IsNullOrEmpty(text) ? null : new TagInfo
            {
                Records = new[] { new NFCNdefRecord { TypeFormat = NFCNdefTypeFormat.Mime, Payload = NFCUtils.EncodeToByteArray(text) } },
            };
        }

        public void StartListening()
        {
            var tag = PresentedTag();
            if (tag != null)
                OnMessageReceived?.Invoke(tag);
        }

        public void StopListening() => Console.WriteLine("[device] NFC: stop listening");

        public void StartPublishing(bool clearMessage = false)
        {
            var tag = PresentedTag();
            if (tag != null)
                OnTagDiscovered?.Invoke(tag, clearMessage);
        }

        public void StopPublishing() => Console.WriteLine("[device] NFC: stop publishing");

        public void PublishMessage(ITagInfo tagInfo)
        {
            var text = tagInfo.Records?.FirstOrDefault()?.Message;
            Console.WriteLine("[device] NFC: write \"" + text + "\"");
            Environment.SetEnvironmentVariable(Variable, text);
            OnMessagePublished?.Invoke(tagInfo);
        }

        public void ClearMessage(ITagInfo tagInfo)
        {
            Console.WriteLine("[device] NFC: clear the tag");
            tagInfo.Records = new NFCNdefRecord[0];
            Environment.SetEnvironmentVariable(Variable, null);
            OnMessagePublished?.Invoke(tagInfo);
        }
    }

    public interface ITagInfo
    {
        byte[] Identifier { get; }
        bool IsSupported { get; }
        bool IsEmpty { get; }
        NFCNdefRecord[] Records { get; set; }
    }

    internal class TagInfo : ITagInfo
    {
        /// <summary>The serial number of the one stand-in tag.</summary>
        public byte[] Identifier { get; } = { 0x04, 0x00, 0x00, 0x00, 0x00, 0x00, 0x01 };
        public bool IsSupported => true;
        public bool IsEmpty => Records == null || Records.Length == 0;
        public NFCNdefRecord[] Records { get; set; }
    }

    public enum NFCNdefTypeFormat { WellKnown, Uri, Mime }

    public class NFCNdefRecord
    {
        public NFCNdefTypeFormat TypeFormat { get; set; }
        public string MimeType { get; set; }
        public byte[] Payload { get; set; }
        /// <summary>The payload as text.</summary>
        public string Message => Payload == null ? null : Encoding.UTF8.GetString(Payload);
    }

    public static class NFCUtils
    {
        public static string ByteArrayToHexString(byte[] bytes, string separator = null) =>
            bytes == null ? string.Empty : string.Join(separator ?? string.Empty, bytes.Select(b => b.ToString("X2")));

        public static byte[] EncodeToByteArray(string text) => Encoding.UTF8.GetBytes(text);
    }
}
