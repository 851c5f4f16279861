/*
 * Turns deserialized chat-service JSON (the dictionaries, lists, strings and longs that MiniJSON
 * produces) into plain objects for the chat layer. ChannelHistory walks a history array and builds
 * a ChatMsg for each entry that has a chatType inside its message and a timetoken. ChannelStatus
 * and FriendStatus read presence responses into an okay flag, member or channel lists, and numeric
 * ids. Messages arrive either as URL-escaped JSON text or as already-parsed dictionaries, and both
 * routes end in the same ChatMsg field extraction. ChatMsg also supplies display helpers and an
 * ordering under which newer messages compare lower.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

namespace TalreRia
{
    public class ChannelHistory
    {
        public List<ChatMsg> chatList;

        /// <summary>
        /// Each array element must be a Dictionary&lt;string, object&gt;, or the cast throws.
        /// Entries lacking message, chatType or timetoken are skipped without logging. A message
        /// that fails to decode or has another type logs an error and returns, so chatList keeps
        /// only the messages added before it.
        /// </summary>
        public ChannelHistory(List<object> historyJsonArray)
        {
            chatList = new List<ChatMsg>();

            for(int ii = 0; ii < historyJsonArray.Count; ii++)
            {
                Dictionary<string, object> chatEntry = (Dictionary<string, object>)historyJsonArray[ii];
                object outputVal;

                if(chatEntry.TryGetValue("message", out outputVal))
                {
                    // Messages may arrive as escaped JSON strings
                    IDictionary<string, object> messageDict;
                    if(outputVal is string)
                    {
                        string messageString = (string)outputVal;
                        string unescapedString = WWW.UnEscapeURL(messageString);
                        // The text is URL-decoded and then parsed; only a JSON object is accepted,
                        // because an array or scalar result becomes null through the as-cast.
                        messageDict = Json.Deserialize(unescapedString) as Dictionary<string, object>;
                
                        if(null == messageDict)
                        {
                            Debug.LogError("ChannelHistory: ERROR deserializing json");
                            return;
                        }
                    }
                    // or as raw Dictionary<string, object>
                    else if(outputVal is IDictionary<string, object>)
                    {
                        messageDict = (IDictionary<string, object>)outputVal;
                    }
                    else
                    {
                        Debug.LogError("ChannelHistory: ERROR unexpected value type");
                        return;
                    }

                    // chatType is only tested for presence here; ChatMsg reads its value later.
                    if(messageDict.TryGetValue("chatType", out outputVal))
                    {
                        if(chatEntry.TryGetValue("timetoken", out outputVal))
                        {
                            // The cast needs a boxed long, which is how MiniJSON returns integers;
                            // the timetoken becomes the message's timeReceived.
                            long timetoken = (long)outputVal;   // pubnub timetoken

                            chatList.Add(new ChatMsg(timetoken, messageDict));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Summarizes a presence response into a status flag, each member uuid with its state, the
    /// occupancy count, and ids parsed from the uuids.
    /// </summary>
    public class ChannelStatus
    {
        public bool okay;
        public Dictionary<string, string> uuidDict;
        public long occupancy;
        public List<long> dbids;

        public ChannelStatus(Dictionary<string, object> presenceJson)
        {
            okay = false;
            object outputVal;
            if(presenceJson.TryGetValue("status", out outputVal))
            {
                // A missing status key or any value other than 200 leaves okay false.
                if(200 == (long)outputVal)
                {
                    okay = true;
                }
            }

            uuidDict = new Dictionary<string, string>();
            dbids = new List<long>();
            if(presenceJson.TryGetValue("uuids", out outputVal))
            {
                // Each uuids element must be an object; elements without a uuid key are skipped
                // entirely.
                List<object> uuids = (List<object>)outputVal;

                for(int ii = 0; ii < uuids.Count; ii++)
                {
                    object uuidObj = uuids[ii];
                    Dictionary<string, object> uuidDictionary = (Dictionary<string, object>)uuidObj;
                    if(uuidDictionary.TryGetValue("uuid", out outputVal))
                    {
                        string uuid = (string)outputVal;

                        // add state information, if present
                        if(uuidDictionary.TryGetValue("state", out outputVal))
                        {
                            // Dictionary.Add throws ArgumentException if the same uuid appears
                            // twice, and state must be a string for the cast to succeed.
                            uuidDict.Add(uuid, (string)outputVal);
                        }
                        else
                        {
                            uuidDict.Add(uuid, string.Empty);
                        }

                        
                        // Zero is ExtractDBID's failure value, so a uuid without a numeric prefix
                        // still lands in uuidDict but not in dbids.
                        long uuidDbid = ExtractDBID(uuid);
                        if(0 != uuidDbid)
                        {
                            dbids.Add(uuidDbid);
                        }                        
                    }
                }
            }

            if(presenceJson.TryGetValue("occupancy", out outputVal))
            {
                occupancy = (long)outputVal;
            }
            else
            {
                // A missing occupancy key counts as 0 rather than being derived from the uuid
                // list.
                occupancy = 0;
            }
        }

        /// <summary>
        /// Parses the text before the first dot as a 64-bit integer: "1234.web" and "1234" both
        /// give 1234. "abc.1" or an empty uuid logs a FormatException and gives 0, and a prefix
        /// beyond long range logs an OverflowException and gives 0.
        /// </summary>
        public long ExtractDBID(string uuid)
        {
            string[] splitString = uuid.Split(new char[] {'.'});

            long retVal = 0;
            try
            {
                retVal = Convert.ToInt64(splitString[0]);
            }
            catch (FormatException e)
            {
                Debug.LogError (e.Message);
            }
            catch (OverflowException e)
            {
                Debug.LogError (e.Message);
            }
            return retVal;
        }
    }

    /// <summary>
    /// Reads a presence response listing channels: okay follows the same status-200 rule as
    /// ChannelStatus, and channelList receives payload.channels in order.
    /// </summary>
    public class FriendStatus
    {
        public bool okay;
        public List<string> channelList;

        public FriendStatus(Dictionary<string, object> presenceJson)
        {
            okay = false;
            object outputVal;
            if(presenceJson.TryGetValue("status", out outputVal))
            {
                if(200 == (long)outputVal)
                {
                    okay = true;
                }
            }

            // deserialize channels from here
            channelList = new List<string>();
            if(presenceJson.TryGetValue("payload", out outputVal))
            {
                // payload must be an object and channels an array of strings, or the casts throw;
                // a missing key leaves channelList empty.
                Dictionary<string, object> payloadDict = (Dictionary<string, object>)outputVal;
                if(payloadDict.TryGetValue("channels", out outputVal))
                {
                    List<object> channelJsonArray = (List<object>)outputVal;

                    for(int ii = 0; ii < channelJsonArray.Count; ii++)
                    {
                        channelList.Add((string)channelJsonArray[ii]);
                    }
                }
            }
        }
    }

    public class ChatMsg
    {
        public long destinationDbid;
        public long sourceDbid;
        public string sourceName;
        public long severity;
        public string chatType;
        public string message;
        public string[] messageParams;
        public long timeSent;
        public long timeReceived;

        /// <summary>
        /// If decoding does not yield an object, the error is logged and the constructor returns
        /// with every field at its default, including timeReceived: zero for the longs, null for
        /// the strings and messageParams.
        /// </summary>
        public ChatMsg(long timeReceived, string pubnubJson)
        {
            string unescapedMessageJson = WWW.UnEscapeURL(pubnubJson);
            Dictionary<string, object> chatJsonDict = Json.Deserialize(unescapedMessageJson) as Dictionary<string, object>;

            if(null == chatJsonDict)
            {
                Debug.LogError("ChatMsg: ERROR deserializing json");
                return;
            }

            InitContents(timeReceived, chatJsonDict);
        }

        public ChatMsg(long timeReceived, IDictionary<string, object> dict)
        {
            InitContents(timeReceived, dict);
        }

        /// <summary>
        /// Missing numeric keys default to 0 and missing text keys to empty. Numbers must be boxed
        /// longs and text must be strings, or the casts throw InvalidCastException.
        /// </summary>
        private void InitContents(long timeReceived, IDictionary<string, object> dict)
        {
            this.timeReceived = timeReceived;
            
            object outputVal;
            if(dict.TryGetValue("destinationDbid", out outputVal))
            {
                destinationDbid = (long)outputVal;
            }
            else
            {
                destinationDbid = 0;
            }

            if(dict.TryGetValue("sourceDbid", out outputVal))
            {
                sourceDbid = (long)outputVal;
            }
            else
            {
                sourceDbid = 0;
            }

            if(dict.TryGetValue("sourceName", out outputVal))
            {
                sourceName = (string)outputVal;
            }
            else
            {
                sourceName = string.Empty;
            }

            if(dict.TryGetValue("severity", out outputVal))
            {
                severity = (long)outputVal;
            }
            else
            {
                severity = 0;
            }

            if(dict.TryGetValue("chatType", out outputVal))
            {
                chatType = (string)outputVal;
            }
            else
            {
                chatType = string.Empty;
            }

            if(dict.TryGetValue("message", out outputVal))
            {
                message = (string)outputVal;
            }
            else
            {
                message = string.Empty;
            }

            if(dict.TryGetValue("messageParams", out outputVal))
            {
                List<object> messageParamsArray = (List<object>)outputVal;
                List<string> retKeyArray = new List<string>();

                for(int ii = 0; ii < messageParamsArray.Count; ii++)
                {
                    // Each parameter is stored through ToString, so a number 5 becomes "5".
                    retKeyArray.Add(messageParamsArray[ii].ToString());
                }
                messageParams = retKeyArray.ToArray();
            }
            else
            {
                // A null messageParams marks the key as absent; DisplayName checks for it.
                messageParams = null;
            }

            if(dict.TryGetValue("timeSent", out outputVal))
            {
                timeSent = (long)outputVal;
            }
            else
            {
                timeSent = 0;
            }
        }

        public string TimeReceivedStr()
        {
            // timeReceived is used as a tick count; the new DateTime has unspecified kind, which
            // ToLocalTime treats as UTC before shifting to the local zone.
            return (new DateTime(timeReceived)).ToLocalTime().ToShortTimeString();
        }

        /// <summary>
        /// Uses display_name from the first parameter when that parameter parses as a JSON object
        /// holding it, so {"display_name":"Guest"} yields "Guest". Otherwise it falls back to
        /// sourceName, which may be empty.
        /// </summary>
        public string DisplayName()
        {
            if(null != messageParams && messageParams.Length > 0)
            {
                IDictionary<string, object> messageParamsDict = Json.Deserialize(messageParams[0]) as IDictionary<string, object>;
                
                object outputVal;
                if(null != messageParamsDict && messageParamsDict.TryGetValue("display_name", out outputVal))
                {
                    return (string)outputVal;
                }
            }
            return sourceName;
        }

        /// <summary>
        /// Compares only timeSent, so equal times return false; a missing timeSent counts as 0 and
        /// is older than any positive time.
        /// </summary>
        public bool Older(ChatMsg otherMsg)
        {
            if(timeSent < otherMsg.timeSent)
            {
                return true;
            }
            return false;
        }

        /*
         return 0 if equal
         return 1 if older
         return -1 if newer
        */
        public int CompareTo(ChatMsg otherMsg)
        {
            // split seconds can have order of events incorrect so we want to display the most recent above all
            //      even if that means we go out of order by a split second
            if(timeSent < otherMsg.timeSent)
            {
                // Older sorts after newer: for timeSent 100 against 200 this returns 1, so an
                // ascending sort places the 200 message first.
                return 1;
            }

            if(timeSent > otherMsg.timeSent)
            {
                return -1;
            }

            // equal times will now pull ordered by sender
            if(sourceDbid == otherMsg.sourceDbid)
            {
                // equal sourceDbid will be sorted by messages
                if(message == otherMsg.message)
                {
                    // if messages are equal, then we come down to chat types
                    if(chatType == otherMsg.chatType)
                    {
                        // Only messages that match on time, sender, text and chatType compare
                        // equal.
                        return 0;
                    }
                    // chatType and message ties use string.CompareTo, which is culture-sensitive.
                    return chatType.CompareTo(otherMsg.chatType);
                }

                return message.CompareTo(otherMsg.message);
            }
            
            // Different senders at the same instant order by ascending sourceDbid, so 7 comes
            // before 12.
            return sourceDbid.CompareTo(otherMsg.sourceDbid);
        }
    }

    /// <summary>
    /// Pairs a channel name with its chatType and a presence flag that the constructor sets to
    /// false.
    /// </summary>
    public class ChatChannel
    {
        public string channel;
        public string chatType;
        public bool presence;

        public ChatChannel(string channel, string chatType, bool _presence)
        {
            this.channel = channel;
            this.chatType = chatType;
            this.presence = false;
        }
    }
}
