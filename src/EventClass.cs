/*
 * Keeps a table from event names to combined handler delegates. RegisterEvent adds a handler to a
 * name's chain and UnregisterEvent removes it. Event calls every handler still chained under the
 * event's EventName.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using CaveIn;


namespace CaveIn
{
    public class EventClass
    {

        /// <summary>
        /// An entry can hold null once its last handler is removed, because the key itself is never
        /// deleted.
        /// </summary>
        private Dictionary<String, Delegate> eventTable = new Dictionary<String, Delegate>();

        public void RegisterEvent(String eventName, EventHandler handler)
        {
            if (!eventTable.ContainsKey(eventName))
            {
                // A null seed lets Delegate.Combine return the handler alone for a name's first
                // registration.
                eventTable.Add(eventName, null);
            }

            eventTable[eventName] = Delegate.Combine(eventTable[eventName], handler);
        }

        public void UnregisterEvent(String eventName, EventHandler handler)
        {
            // The name must already be registered, since reading an absent key through the indexer
            // throws.
            eventTable[eventName] = Delegate.Remove(eventTable[eventName], handler);
        }


        public void Event(Event e)
        {
            if (eventTable.ContainsKey(e.EventName))
            {
                EventHandler eventObj = (EventHandler)eventTable[e.EventName];
               
                // Needed because unregistering every handler leaves a null entry under the name.
                if(eventObj != null)
                    eventObj(e); 
            }
        }

    }
}
