// Stand-in for PIIStorage (publisher's personal-data upload component): keeps the fields it is given and records each Send in Sent; nothing leaves the machine.
using System.Collections.Generic;
using UnityEngine;

public class PIIStorage : MonoBehaviour
{
    public class Record
    {
        public string playerId;
        public string facebookEmail;
        public string firstName;
        public string lastName;
        public string productVersion;
    }

    private static readonly List<Record> s_sent = new List<Record>();

    public static IList<Record> Sent { get { return s_sent.AsReadOnly(); } }

    private Record m_record = new Record();

    public void setPlayerId(string playerId) { m_record.playerId = playerId; }
    public void setFacebookEmail(string email) { m_record.facebookEmail = email; }
    public void setFirstName(string firstName) { m_record.firstName = firstName; }
    public void setLastName(string lastName) { m_record.lastName = lastName; }
    public void setProductVersion(string productVersion) { m_record.productVersion = productVersion; }

    public void Send()
    {
        s_sent.Add(m_record);
        m_record = new Record
        {
            playerId = m_record.playerId,
            facebookEmail = m_record.facebookEmail,
            firstName = m_record.firstName,
            lastName = m_record.lastName,
            productVersion = m_record.productVersion
        };
    }
}
