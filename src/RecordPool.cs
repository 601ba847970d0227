/*
 * Collects data points per channel. RegisterChannel binds a record type, keyed on event id, data
 * type and data argument, to a channel id and gives that channel an empty list. SetData appends
 * incoming nodes to the list of the channel their record type is bound to, and GetPointList hands
 * that list out. A channel must be registered before SetData can store anything for it, and Clear
 * drops both the bindings and the points.
 */
using System;
using System.Collections.Generic;
using Calleno.OpenCNC;


namespace Calleno.MMICommon
{
    class RecordPool
    {
        // For access record id
        private Dictionary<EventTriggerStruct.RecordType, UInt32> m_ChannelIdMap = new Dictionary<EventTriggerStruct.RecordType, UInt32>();

        // For access point data
        private Dictionary<UInt32, List<EventTriggerStruct.DataNode>> m_NodeListMap = new Dictionary<UInt32, List<EventTriggerStruct.DataNode>>();

        public void Clear()
        {
            this.m_ChannelIdMap.Clear();
            this.m_NodeListMap.Clear();
        }
        
        /// <summary>
        /// Registering a record type that is already bound changes nothing and keeps its points. If
        /// the channel id is bound to another record type, that binding is removed and the
        /// channel's list is replaced with an empty one.
        /// </summary>
        public void RegisterChannel(UInt32 nChannelID, UInt16 nEventID, UInt16 nEventArg, UInt32 nDataType, UInt16 nDataArg)
        {
            // Record ID is unique, if id exist, do nothing
            EventTriggerStruct.RecordType tRecordType;

            tRecordType = default(EventTriggerStruct.RecordType);
            tRecordType.EventID = nEventID;
            tRecordType.DataType = nDataType;
            tRecordType.DataArg = nDataArg;
            if (m_ChannelIdMap.ContainsKey(tRecordType))
            {
                return;
            }
            else
            {
                if (m_ChannelIdMap.ContainsValue(nChannelID))
                {
                    // Breaks right after Remove, because changing the dictionary while enumerating
                    // its Keys would make the next iteration throw.
                    foreach (EventTriggerStruct.RecordType tType in m_ChannelIdMap.Keys)
                    {
                        if (m_ChannelIdMap[tType] == nChannelID)
                        {
                            m_ChannelIdMap.Remove(tType);
                            break;
                        }
                    }
                }
                // Register RecordType
                m_ChannelIdMap.Add(tRecordType, nChannelID);

                // Register Data Buffer
                List<EventTriggerStruct.DataNode> tDataNodeList = new List<EventTriggerStruct.DataNode>();
                m_NodeListMap[nChannelID] = tDataNodeList;
            }
        }

        /// <summary>
        /// Stops at the first record whose type has no channel. Records before it stay added; it
        /// and every record after it are dropped. For example, types A, B, A with only A registered
        /// adds just the first A.
        /// </summary>
        public void SetData(List<EventTriggerStruct.DataRecord> tRecordList)
        {
            for (int i = 0; i < tRecordList.Count; i++)
            {
                // Channel must be registered in advance
                if (m_ChannelIdMap.ContainsKey(tRecordList[i].tType) == false)
                {
                    return;
                }
                UInt32 nChannelId = m_ChannelIdMap[tRecordList[i].tType];
                if (m_NodeListMap.ContainsKey(nChannelId) == false)
                {
                    return;
                }
                m_NodeListMap[nChannelId].Add(tRecordList[i].tNode);
            }
        }

        /// <summary>
        /// Returns the stored list itself, so later SetData calls show up in it. An unknown id gets
        /// a new empty list that is not stored.
        /// </summary>
        public List<EventTriggerStruct.DataNode> GetPointList(UInt32 nChannelId)
        {
            if (m_NodeListMap.ContainsKey(nChannelId) == false)
            {
                return new List<EventTriggerStruct.DataNode>();
            }
            return m_NodeListMap[nChannelId];
        }
    }
}
