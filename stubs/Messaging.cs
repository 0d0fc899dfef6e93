// Stand-in for System.Messaging (MSMQ), a Windows service that can't be had here. Each queue path is
// a folder under one root directory (PGBL_QUEUE_ROOT, or pgbl-queues under the temp folder), and each
// Send writes the message body to the next numbered file, so messages read back in the order sent.
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters;

namespace System.Messaging
{
    public interface IMessageFormatter
    {
    }

    public class BinaryMessageFormatter : IMessageFormatter
    {
        public BinaryMessageFormatter(FormatterAssemblyStyle topObjectFormat, FormatterTypeStyle typeFormat)
        {
        }
    }

    public class Message
    {
        public Stream BodyStream { get; set; }
    }

    public class MessageQueue
    {
        private readonly string strFolder;

        public MessageQueue(string path)
        {
            string strRoot = Environment.GetEnvironmentVariable("PGBL_QUEUE_ROOT") ?? Path.Combine(Path.GetTempPath(), "pgbl-queues");
            // One folder a queue: characters that can't stand in a folder name become '_'.
            string strName = new string(path.Select(c => char.IsLetterOrDigit(c) || c == '.' || c == '-' ? c : '_').ToArray());
            strFolder = Path.Combine(strRoot, strName);
        }

        public IMessageFormatter Formatter { get; set; }

        public void Send(Message message)
        {
            Directory.CreateDirectory(strFolder);
            int iLast = Directory.GetFiles(strFolder, "*.msg")
                .Select(f => int.TryParse(Path.GetFileNameWithoutExtension(f), out int n) ? n : 0)
                .DefaultIfEmpty(0).Max();
            using (FileStream fs = new FileStream(Path.Combine(strFolder, (iLast + 1).ToString("D6") + ".msg"), FileMode.CreateNew))
            {
                message.BodyStream.Position = 0;
                message.BodyStream.CopyTo(fs);
            }
        }
    }
}
