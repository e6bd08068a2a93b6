/*
 * Event objects carry only a name; EventYesNo adds the yes/no answer that YesNoMenu reports
 * through the game data.
 */
namespace CaveIn
{
    public class Event
    {
        private string m_strEventName;

        public Event(string strEventName)
        {
            m_strEventName = strEventName;
        }

        public string EventName
        {
            get { return m_strEventName; }
        }
    }

    public class EventYesNo : Event
    {
        public bool m_bYesNo;

        public EventYesNo(string name, bool bYesNo) : base(name)
        {
            m_bYesNo = bYesNo;
        }
    }
}
