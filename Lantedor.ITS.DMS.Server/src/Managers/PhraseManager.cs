namespace Lantedor.ITS.DMS.Server.Managers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Concurrency;
    using System.Text.RegularExpressions;
    using global::Common.Logging;
    using DMSComms;
    using DMSComms.MULTI;
    using DmsPhase = Common.Dms.Phrase;
    using DbPhrase = Persistence.Models.DmsPhrase;
    using Contracts;
    using Common.Communication;
    using Persistence.Contracts;

    /// <summary>
    /// Checks if a given multi message has any matching blacklisted phrases in it.
    /// All Black list filtering logic is done in here.
    /// </summary>
    public sealed class PhraseManager : IPhraseManager, IDisposable
    {
        #region private properties

        private static readonly ILog m_logger = LogManager.GetLogger(typeof(PhraseManager));

        /// <summary>
        /// Key = The DMS phrase guid | Uniquely identifies the phrase 
        /// Tuple 1 = Dms Phrase | And the Raw Phrase from the Db to allow Db modification 
        /// (This is done to avoid rounds trips to/from the Db to modify the same DMS phrase in the dictionary)
        /// </summary>
        private Dictionary<Guid, Tuple<DmsPhase, DbPhrase>> FullDictionary { get; set; }

        /// <summary>
        /// Key = The DMS phrase guid | Uniquely identifies the phrase 
        /// Value = Dms Phrase 
        /// </summary>
        private Dictionary<Guid, DmsPhase> WhiteList { get; set; }

        /// <summary>
        /// Key = The DMS phrase guid | Uniquely identifies the phrase 
        /// Value = Dms Phrase whose regex is checked against the messages
        /// </summary>
        private Dictionary<Guid, DmsPhase> BlackList { get; set; }

        /// <summary>
        /// Tell us if we have synced the phrases with the DB and we are ready to accept requests,
        /// we do not always fetch from the db because blacklist process could be quite a very 
        /// frequent operation. 
        /// Only when the PhraseManager has sync'ed with the db initially, 
        /// or when we request an update will it request the phrases.
        /// </summary>
        private bool IsSyncedWithDb { get; set; }

        #endregion

        #region private Fields

        private readonly IDbManager m_dbManager;

        private readonly IScheduler m_scheduler;

        /// <summary>
        /// Local Copies to use when changing the original one.
        /// </summary>

        private readonly Dictionary<Guid, Tuple<DmsPhase, DbPhrase>> m_fullDictionary = new Dictionary<Guid, Tuple<DmsPhase, DbPhrase>>();

        private readonly Dictionary<Guid, DmsPhase> m_whiteList = new Dictionary<Guid, DmsPhase>();

        private readonly Dictionary<Guid, DmsPhase> m_blackList = new Dictionary<Guid, DmsPhase>();

        /// <summary>
        /// The event to be fired when the phrases are edited.
        /// </summary>
        private event EventHandler<EventArgs.ModifyPhraseDictionaryEventArgs> ModifyDictionaryEvent;

        /// <summary>
        /// Lock object for the phrase dictionary
        /// </summary>
        private readonly byte[] m_lock = new byte[0];

        #endregion

        #region constructor

        public PhraseManager(IDbManager dbManager)
        {
            // Fails fast at construction so a missing database manager surfaces here rather than
            // on the first sync or edit.
            m_dbManager = dbManager ?? throw new ArgumentNullException("dbManager");

            // A single event loop thread runs the database sync loop, so a retry sleep blocks only
            // this scheduler and not the callers of the public methods.
            m_scheduler = new EventLoopScheduler();

            // Wraps the scheduler so an exception thrown inside a scheduled action is logged and
            // swallowed; returning true marks it handled. The async sync loop catches its own
            // exceptions, as they would bypass this wrapper.
            m_scheduler = m_scheduler.Catch<Exception>(e =>
            {
                m_logger.Error("Exception caught in PhraseManagers' scheduler.", e);
                return true;
            });

            // The only subscriber. UpdatePhrases relies on it setting ModifyComplete; after
            // Dispose removes it, InvokeEvent always returns false.
            ModifyDictionaryEvent += ModifyPhraseDictionary;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Query for Phrases
        /// </summary>
        /// <param name="dataType">Which type of Data are we looking for, Black Lis White List or all.</param>
        /// <returns></returns>
        public IEnumerable<DmsPhase> GetPhrases(DmsPhraseType dataType)
        {
            // Each case copies the values into a new list while the lock is held, so callers can
            // enumerate the result while later edits replace the dictionaries. If called before
            // the first sync completes, the properties are still null and this throws.
            lock (m_lock)
            {
                switch (dataType)
                {
                    //Full
                    case DmsPhraseType.ALL:
                        return FullDictionary.Values.Select(x => x.Item1).ToList();
                    //Black List
                    case DmsPhraseType.BLACK_LIST:
                        return BlackList.Values.ToList();
                    //White List
                    case DmsPhraseType.WHITE_LIST:
                        return WhiteList.Values.ToList();
                    default:
                        throw new ArgumentOutOfRangeException("dataType");
                }
            }
        }

        /// <summary>
        /// Edit a current phrase, and or add a new one | Events are used to ensure the full dictionary IS UPDATED 
        /// and if the ordering of the different operations IS SENT 
        /// </summary>
        /// <param name="reqData">What type of phrase is this blocking Black List or White List.</param>
        public bool UpdatePhrases(UpdateDmsPhrasesRequestData reqData)
        {
            // True means the edit handler ran and succeeded. A handler that caught a failure sets
            // Status to EndedFail, and this returns false.
            var result = false;
            lock (m_lock)
            {
                var args = new EventArgs.ModifyPhraseDictionaryEventArgs(reqData)
                {
                    ModifyAction = EventArgs.ModifyAction.Update
                };

                // The handler runs synchronously on this thread and inside the lock, so the
                // working dictionaries and the database calls are serialized with CheckBlackList
                // and GetPhrases.
                result = InvokeEvent(args);
            }
            return result;
        }

        /// <summary>
        /// Process a Raw Phrase from the Db
        /// </summary>
        /// <param name="phrase"></param>
        private void ProcessPhrase(Persistence.Models.DmsPhrase phrase)
        {
            //Translate into Phrase
            //ignore case
            var phr = GetPhrase(phrase);
            // Keeps the database row next to the compiled phrase so later edits and deletes can
            // pass the same row back to the database manager without reloading it.
            var item = new Tuple<DmsPhase, Persistence.Models.DmsPhrase>(phr, phrase);

            // Add throws on a duplicate guid, so two database rows with the same PhraseGuid abort
            // the whole load inside the scheduler.
            m_fullDictionary.Add(phr.Guid, item);

            // Every phrase goes into exactly one of the two lists and always into the full
            // dictionary; the edit and delete paths assume this split.
            if (phrase.IsBlackList)
                m_blackList.Add(phr.Guid, phr);
            else
                m_whiteList.Add(phr.Guid, phr);

        }

        /// <summary>
        /// Set all the dictionaries and also set that Pm has synced with Db
        /// </summary>
        public void InitiaizedFromDb()
        {
            m_logger.Info("Initializing phrases from database.");

            // Work is queued and this method returns at once; callers cannot tell when the sync
            // has finished.
            m_scheduler.Schedule(async () =>
            {
                try
                {
                    // Reset first so that calling this again forces a fresh reload instead of skipping
                    // the loop.
                    IsSyncedWithDb = false;
                    /// If its not synced with the Db it must keep trying to fetch from the Db.
                    /// We wont proceed in that state and we will continue to be blocked on this task.
                    while (!IsSyncedWithDb)
                    {
                        //fetch the Db for new values.
                        var results = m_dbManager.GetDmsPhrases();

                        // A null result means the fetch failed, so the loop retries. An empty result
                        // is a valid load and leaves all lists empty.
                        if (results != null)
                        {
                            //lest prevent the strange possibility that the dictionary could be accessed while 
                            //they are being modified for whatever reason.
                            lock (m_lock)
                            {
                                //clear the dictionaries...
                                m_fullDictionary.Clear();
                                // Clearing happens inside the lock, so a concurrent edit never sees partly
                                // emptied working dictionaries. Readers only see the published copies, which
                                // are untouched until SetAllDictionaries runs.
                                m_whiteList.Clear();
                                m_blackList.Clear();

                                foreach (var phrase in results)
                                {
                                    ProcessPhrase(phrase);
                                }

                                //Set the local dictionaries
                                SetAllDictionaries();
                            }

                            //Signal that we have synchronized our phrases to the Db and Ready to accept requests.
                            IsSyncedWithDb = true;
                        }
                        else
                        {
                            // Retries without limit every two seconds until the database answers.
                            m_logger.Warn("Could not get Phrases from the Db. Will try again in 2 seconds.");
                            // Sleeping through the scheduler waits without holding the lock.
                            await m_scheduler.Sleep(TimeSpan.FromSeconds(2));
                        }
                    }
                }
                catch (Exception e)
                {
                    m_logger.Error("Exception caught while initializing phrases from database.", e);
                }
            });
        }


        /// <summary>
        /// Check the Black List for a given multimessage and see if any of the phrases get matched.
        /// </summary>
        /// <param name="currMessage">Message in multi to check</param>
        /// <returns>True= atleast one phrase was matched , False= No phrase was matched</returns>
        public bool CheckBlackList(DMSMessage currMessage)
        {
            var result = false;
            lock (m_lock)
            {
                // Uses the published copy, which is swapped out rather than changed in place, so
                // the scan sees one consistent blacklist.
                result = BlackList != null && CheckBlackList(currMessage, BlackList);
            }
            return result;
        }

        /// <summary>
        /// Unsubscribe from event for a final cleanup.
        /// </summary>
        public void Dispose()
        {
            // Once detached, later updates do nothing and UpdatePhrases returns false.
            ModifyDictionaryEvent -= ModifyPhraseDictionary;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Checks if any of the phrases in the list has a match that affects the currMessage multi
        /// </summary>
        /// <param name="currMessage">Currnet Multi  to compare against</param>
        /// <param name="list">List of Blacklisted phrases.</param>
        /// <returns></returns>
        private static bool CheckBlackList(DMSMessage currMessage, Dictionary<Guid, DmsPhase> list)
        {
            foreach (var keyValuePair in list)
            {
                // The message is converted to plain text again for every phrase. Any match ends
                // the scan, so the result does not depend on dictionary order. An empty blacklist
                // returns false.
                if (keyValuePair.Value.Expression.IsMatch(MultiUtils.MultiToPlainText(currMessage.Multi)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Patterns are compiled case-insensitive, so "ABC" also matches "abc". An invalid pattern
        /// throws ArgumentException here, during a load or an update.
        /// </summary>
        private static DmsPhase GetPhrase(Persistence.Models.DmsPhrase phrase)
        {
            return new DmsPhase
            {
                Expression =
                    new Regex(phrase.PhraseRegex,
                              RegexOptions.IgnoreCase),
                Guid = phrase.PhraseGuid
            };
        }

        /// <summary>
        /// Invoke the event for modifing white or black list dictionaries, this method
        /// along with the event will allow for the full dictionary to be modified
        /// correctly in correlation with the other two. The because the event is attached
        /// after the initialization from the DB and its invoked through this method its 
        /// easy to add new functionality in the future.
        /// </summary>
        /// <param name="evtArgs">The parameter necessary to invoke the event handler.</param>
        private bool InvokeEvent(EventArgs.ModifyPhraseDictionaryEventArgs evtArgs)
        {
            var handler = ModifyDictionaryEvent;
            // Copying the delegate first keeps the null check and the call on the same subscriber
            // list.
            handler?.Invoke(this, evtArgs);

            // ModifyComplete is false only when no handler ran.
            if (evtArgs.ModifyComplete)
            {
                m_logger.Debug("Event completed the modification....");
                var ret = evtArgs.Status == EventArgs.Status.EndedSuccess;
                m_logger.Info(string.Format("Event ended in a Success: {0} && {1}", ret, evtArgs.Status));
                return ret;
            }

            return false;
        }

        /// <summary>
        /// Method will be the primary method to be used when updating/deleting phrases this method when invoked
        /// will ensure all the dictionaries are updated properly without any issues when updating one another. If
        /// this method is not called then there is the potential that the three dictionaries may fall out of sync.
        /// </summary>
        /// <param name="sender">The object that sent the methods.</param>
        /// <param name="evtArgs">The necessary parameter required to modify the dictionary.</param>
        private void ModifyPhraseDictionary(object sender, EventArgs.ModifyPhraseDictionaryEventArgs evtArgs)
        {
            evtArgs.Status = EventArgs.Status.InProgress;
            try
            {
                if (evtArgs.Type == DmsPhraseType.ALL)
                {
                    m_logger.Error("Modify the Full Phrase Dictionary should not happen.");
                }
                else
                {
                   // Type Full was rejected above, so only the blacklist or whitelist working
                   // dictionary can be chosen here.
                   var dictionary = evtArgs.Type == DmsPhraseType.BLACK_LIST ? m_blackList : m_whiteList;
                    ModifyDictionaries(evtArgs, dictionary);
                }

                evtArgs.Status = EventArgs.Status.EndedSuccess;
            }
            catch (Exception ex)
            {
                m_logger.Error("Could not modify Phrase Dictionary.", ex);
                evtArgs.Status = EventArgs.Status.EndedFail;
            }

            // Set on both success and failure, and this is what InvokeEvent checks.
            evtArgs.ModifyComplete = true;
        }

        /// <summary>
        /// Modify the dictionaries, when its a white or a blacklisted phrase modification.
        /// For both the full dictionary must be updated, White list or Black List.
        /// Another consideration is when deleting a phrase the three dictionaries (WL/BL/Full)
        /// must stay insync if they are not DMS QUERIES WILL BE AFFECTED.
        /// </summary>
        /// <param name="evtArgs"></param>
        /// <param name="dictionary"></param>
        private void ModifyDictionaries(EventArgs.ModifyPhraseDictionaryEventArgs evtArgs, IDictionary<Guid, DmsPhase> dictionary)
        {
            // Updates run before deletes, so a guid found in both lists is first saved and then
            // removed. SetAllDictionaries runs only if neither step throws; after an exception,
            // the changes already made stay in the working dictionaries without being published.
            UpdatePhraseDictionary(evtArgs.Phrases, dictionary, evtArgs.Type);
            DeleteFromPhraseDictionary(evtArgs.DeletePhrases, dictionary);
            SetAllDictionaries();
        }

        /// <summary>
        /// Deletes phrases from the dictionary.
        /// </summary>
        /// <param name="phrases">Phrases to be deleted</param>
        /// <param name="dictionary">Which dictionary to delete it from.</param>
        private void DeleteFromPhraseDictionary(IEnumerable<DmsPhase> phrases, IDictionary<Guid, DmsPhase> dictionary)
        {
            foreach (var phrase in phrases)
            {
                m_logger.Debug(string.Format("Trying to delete: {0} / {1}", phrase.Expression, phrase.Guid));
                Tuple<DmsPhase, DbPhrase> foundPhrase;
                // Lookups go through the full dictionary regardless of which list was chosen. A
                // guid that belongs to the other list is still deleted from the database and from
                // the full dictionary, and stays in its own list.
                if (!m_fullDictionary.TryGetValue(phrase.Guid, out foundPhrase))
                {
                    m_logger.Warn(string.Format("Could not find entry in full dictionary for {0}.", phrase.Guid));
                    continue;
                }
                // Memory is changed only after the database confirms the delete, so a failed
                // delete leaves the phrase active.
                if (m_dbManager.DeleteDmsPhrase(foundPhrase.Item2))
                {
                    RemovePhrase(phrase.Guid, dictionary);
                }
            }
        }

        /// <summary>
        /// Removes a phrase from the full dictionary and the guid defined dictionary (WL/BL). 
        /// </summary>
        /// <param name="guid">The guid to search for in the dictionaries.</param>
        /// <param name="dictionary"></param>
        private void RemovePhrase(Guid guid, IDictionary<Guid, DmsPhase> dictionary)
        {
            m_fullDictionary.Remove(guid);
            dictionary.Remove(guid);
        }

        /// <summary>
        /// Updates Phrases from the defined dictionary and updates the Db serverside.
        /// </summary>
        /// <param name="phrases">Collection of Phrases to be updated or inserted to the Db.</param>
        /// <param name="dictionary"> </param>
        /// <param name="type">if we are updateing the whitelist or updating the blacklist</param>
        private void UpdatePhraseDictionary(IEnumerable<DmsPhase> phrases, IDictionary<Guid, DmsPhase> dictionary, DmsPhraseType type)
        {
            foreach (var phrase in phrases)
            {
                // An empty guid marks a new phrase; AddPhrase gives it a fresh guid before it is
                // stored.
                if (phrase.Guid == Guid.Empty)
                {
                    //Insert it
                    AddPhrase(phrase, dictionary, type);
                    continue;
                }

                Tuple<DmsPhase, DbPhrase> foundPhrase;
                if (!m_fullDictionary.TryGetValue(phrase.Guid, out foundPhrase))
                {
                    m_logger.Warn(string.Format("Could not find entry in full dictionary for {0}: {1}.", phrase.Guid, phrase.DisplayName));
                    continue;
                }

                var dbPhr = foundPhrase.Item2;
                // Only the regex text is saved. The row keeps its original blacklist flag even
                // when the request type says otherwise.
                dbPhr.PhraseRegex = phrase.Expression.ToString();
                //Modify it
                if (m_dbManager.UpdateDmsPhrase(dbPhr))
                {
                    // The entry is rebuilt from the database row, so the new regex is recompiled
                    // with the same case-insensitive option as at load.
                    UpdatePhrase(dbPhr, dictionary);
                }
            }
        }

        /// <summary>
        /// UpdatePhrase in the defined dictionary.
        /// </summary>
        /// <param name="phrase">Phrase to update</param>
        /// <param name="dictionary">Specified dictionary to remove from and add to.</param>
        private void UpdatePhrase(DbPhrase phrase, IDictionary<Guid, DmsPhase> dictionary)
        {
            RemovePhrase(phrase.PhraseGuid, dictionary);
            // Removal comes first because Add throws on an existing key.
            AddPhrase(phrase, dictionary);
        }

        /// <summary>
        /// Adds a new phrase as specified by the defined dictionary.
        /// </summary>
        /// <param name="phrase">The phrase we will be adding</param>
        /// <param name="dictionary">The dictionary in which we will add the phrase.</param>
        /// <param name="type">The type of dictionary we are dealing with.</param>
        private void AddPhrase(DmsPhase phrase, IDictionary<Guid, DmsPhase> dictionary, DmsPhraseType type)
        {
            var dmsPhrase = GetDmsPhrase(phrase, type);
            // The guid is written back onto the caller's phrase object, so the requester can see
            // the new id.
            phrase.Guid = dmsPhrase.PhraseGuid;
            // The database insert happens before the dictionaries change; if it throws, nothing is
            // added to memory.
            var id = m_dbManager.AddDmsPhrase(dmsPhrase);

            dmsPhrase.Id = id;

            AddPhraseToDictionary(dmsPhrase, phrase, dictionary);
        }

        /// <summary>
        /// Adds a guid that already exists to the dictionary.
        /// </summary>
        /// <param name="dmsPhrase">The DB structure with the guid identifier.</param>
        /// <param name="dictionary">The specific dictionary we want to add it to.</param>
        /// <remarks>We should not be using this unless  all phrases already exist, which is done at 
        /// <see cref="InitiaizedFromDb"/> </remarks>
        private void AddPhrase(DbPhrase dmsPhrase, IDictionary<Guid, DmsPhase> dictionary)
        {
            var phrase = GetPhrase(dmsPhrase);
            AddPhraseToDictionary(dmsPhrase, phrase, dictionary);
        }

        /// <summary>
        /// Adds Phrase to Specified dictionary and the main dictionary.
        /// </summary>
        /// <param name="dmsPhrase">The check for the full dictionary, that contains the raw
        /// db phrase.</param>
        /// <param name="phrase">The translated Phrase for the use of the blacklist checker</param>
        /// <param name="dictionary">The specific dictionary to add the item to.</param>
        private void AddPhraseToDictionary(DbPhrase dmsPhrase, DmsPhase phrase, IDictionary<Guid, DmsPhase> dictionary)
        {
            // Add throws if the guid is already present, so callers must remove it first or use a
            // new guid.
            m_fullDictionary.Add(phrase.Guid, new Tuple<DmsPhase, Persistence.Models.DmsPhrase>(phrase, dmsPhrase));
            dictionary.Add(phrase.Guid, phrase);
        }

        /// <summary>
        /// Get a raw Phrase from the Dto to be serialized into the Db.
        /// </summary>
        /// <param name="phrase">The phrase to serializ</param>
        /// <param name="type">The type of phrase we are serializing.</param>
        /// <returns></returns>
        private Persistence.Models.DmsPhrase GetDmsPhrase(DmsPhase phrase, DmsPhraseType type)
        {
            // An empty guid is replaced with a new one; an existing guid is kept.
            phrase.Guid = phrase.Guid == Guid.Empty ? Guid.NewGuid() : phrase.Guid;
            return new Persistence.Models.DmsPhrase
            {
                IsBlackList = type == DmsPhraseType.BLACK_LIST,
                PhraseGuid = phrase.Guid,
                PhraseRegex = phrase.Expression.ToString()
            };
        }

        /// <summary>
        /// Set all the dictionaries,
        /// as the pm spawns multiple threads we need to make sure that its accessed properly
        /// and as little as possible (its mostly all readonly operations) so always make sure it
        /// remains as the non-blocking aspect of the Dms Server.
        /// </summary>
        private void SetAllDictionaries()
        {
            // Builds new dictionaries instead of changing the published ones, so lists already
            // handed out and scans in progress are not affected by edits.
            FullDictionary = new Dictionary<Guid, Tuple<DmsPhase, DbPhrase>>(m_fullDictionary);
            WhiteList = new Dictionary<Guid, DmsPhase>(m_whiteList);
            BlackList = new Dictionary<Guid, DmsPhase>(m_blackList);
        }

        #endregion
    }
}
