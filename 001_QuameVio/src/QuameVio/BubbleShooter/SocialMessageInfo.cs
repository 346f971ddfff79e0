/*
 * Holds one social message: the constructor sets the user id, message id, text and type, and the
 * properties only read them back.
 */
namespace QuameVio.BubbleShooter
{
    public class SocialMessageInfo
    {
        private MessageType m_messageType;
        public MessageType MessageType
        {
            get
            {
                return m_messageType;
            }
        }

        /// <summary>
        /// The constructor replaces these empty-string initializers with whatever it is passed,
        /// null included.
        /// </summary>
        private string m_userID = string.Empty;
        public string UserID
        {
            get
            {
                return m_userID;
            }
        }

        private string m_messageId = string.Empty;
        public string MessageId
        {
            get
            {
                return m_messageId;
            }
        }

        private string m_message = string.Empty;
        public string Message
        {
            get
            {
                return m_message;
            }
        }

        public SocialMessageInfo(string userId, string messageId, string message, MessageType messageType)
        {
            m_userID = userId;
            m_messageId = messageId;
            m_messageType = messageType;
            m_message = message;
        }

        public override string ToString()
        {
            // Puts all four values on one line for logs.
            return string.Format("[SocialMessageInfo: UserID={0}, MessageId={1}, MessageType={2}, Message={3}]", UserID, MessageId, MessageType.ToString(), Message);
        }
    }
}
