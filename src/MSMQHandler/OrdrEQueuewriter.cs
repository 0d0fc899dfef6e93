using System.IO;
using System.Messaging;
using System.Runtime.Serialization.Formatters;

namespace MSMQHandler
{
    public enum MessageFormat
    {
        Binary
    }

    /// <summary>
    /// Writes binary messages to one message queue.
    /// </summary>
    public class OrdrEQueuewriter
    {
        private readonly MessageQueue objQueue;

        public OrdrEQueuewriter(string strQueuePath) : this(strQueuePath, MessageFormat.Binary, 0)
        {
        }

        /// <summary>
        /// Every caller passes 0 as the last value; it is not used here.
        /// </summary>
        public OrdrEQueuewriter(string strQueuePath, MessageFormat enumFormat, int iOption)
        {
            objQueue = new MessageQueue(strQueuePath);
            objQueue.Formatter = new BinaryMessageFormatter(FormatterAssemblyStyle.Simple, FormatterTypeStyle.TypesWhenNeeded);
        }

        public void WriteMessage(byte[] arrData)
        {
            Message objMessage = new Message();
            objMessage.BodyStream = new MemoryStream(arrData);
            objQueue.Send(objMessage);
        }
    }
}
