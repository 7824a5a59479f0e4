/*
 * Keeps shared library messages keyed by message Id, each wrapped in a SharedMsgInfo whose Status
 * records the pending change. New messages are ToAdd, edited ones ToUpdate and removed ones
 * ToDelete. Entries are never taken out of the dictionary here. The Library property hides deleted
 * entries by building a fresh Library from the rest.
 */
using System;
using System.Collections.Generic;

namespace Lantedor.ITS.DMS.Common.Dms
{
    public class SharedLibraryMsgs
    {
        /// <summary>
        /// Built anew on every read, with messages in the dictionary's enumeration order. Adding to
        /// or removing from the returned Library does not touch the dictionary.
        /// </summary>
        public Library Library
        {
            get
            {
                Library lib = new Library();
                foreach (var msgInfo in SharedLibraryDictionary)
                {
                    if (msgInfo.Value.Status != InfoStatus.ToDelete)
                        lib.AddMessage(msgInfo.Value.Msg);
                }
                return lib;
            }
        }

        public Dictionary<Guid, SharedMsgInfo> SharedLibraryDictionary { get; set; } = new Dictionary<Guid, SharedMsgInfo>();

        /// <summary>
        /// An Id not in the dictionary is ignored; a known one is only marked ToDelete.
        /// </summary>
        public void RemoveMsg(DMSLibraryMsg msg)
        {
            if (msg == null) throw new ArgumentNullException(nameof(msg));
            SharedMsgInfo msgInfo;
            if (SharedLibraryDictionary.TryGetValue(msg.Id, out msgInfo))
                msgInfo.Status = InfoStatus.ToDelete;
        }

        /// <summary>
        /// A known Id has its message replaced and is marked ToUpdate, even if it was still ToAdd
        /// or ToDelete. An unknown Id gets a new entry with Id -1 and status ToAdd.
        /// </summary>
        public void AddOrUpdateMsg(DMSLibraryMsg msg)
        {
            if (msg == null) throw new ArgumentNullException(nameof(msg));
            SharedMsgInfo msgInfo;
            if (SharedLibraryDictionary.TryGetValue(msg.Id, out msgInfo))
            {
                msgInfo.Status = InfoStatus.ToUpdate;
                msgInfo.Msg = msg;
            }
            else
            {
                SharedLibraryDictionary.Add(msg.Id, new SharedMsgInfo(-1) { Guid = msg.Id, Status = InfoStatus.ToAdd, Msg = msg });
            }
        }

        /// <summary>
        /// Unknown Ids are ignored. For a known Id the stored message takes over msg's tag list
        /// itself, not a copy of it.
        /// </summary>
        public void EditTags(DMSLibraryMsg msg)
        {
            if (msg == null) throw new ArgumentNullException(nameof(msg));
            SharedMsgInfo msgInfo;
            if (SharedLibraryDictionary.TryGetValue(msg.Id, out msgInfo))
            {
                msgInfo.Status = InfoStatus.ToUpdate;
                msgInfo.Msg.Tags = msg.Tags;
            }
        }
    }
}
