/*
 * Keeps the plugin's fonts in FontDictionary, where each guid pairs a parsed Font with its
 * database row, and writes changes to the database through IDbManager. Dictionary access happens
 * under m_lock, while database calls run after the lock is released. InitializeFromDb refills the
 * whole dictionary on the scheduler's thread and then sets IsSyncedWithDb. The default font is the
 * entry whose row has IsDefault set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using Common.Logging;
using DMSComms;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.ITS.DMS.Persistence.Contracts;
using Lantedor.ITS.DMS.Persistence.Models;
using Lantedor.ITS.DMS.Server.Contracts;

namespace Lantedor.ITS.DMS.Server.Managers
{
    /// <summary>
    /// The plug-in's fonts, kept in the database as XML and in memory by guid; one of them may be
    /// the default font.
    /// </summary>
    public class FontManager : IFontManager
    {
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(FontManager));
        private readonly IDbManager m_dbManager;
        private readonly IScheduler m_scheduler;
        private readonly object m_lock = new object();

        public FontManager(IDbManager dbManager)
        {
            m_dbManager = dbManager ?? throw new ArgumentNullException(nameof(dbManager));
            // A single EventLoopScheduler thread runs the loading loop. The Catch wrapper logs any
            // exception thrown there and reports it as handled.
            m_scheduler = new EventLoopScheduler().Catch<Exception>(e =>
            {
                m_logger.Error("Exception caught in FontManager's scheduler.", e);
                return true;
            });
        }

        /// <summary>
        /// Item1 is the parsed font and Item2 is the database row, which carries its Id and the
        /// IsDefault flag. The methods in this class lock m_lock around every access.
        /// </summary>
        public Dictionary<Guid, Tuple<Font, DmsFont>> FontDictionary { get; } = new Dictionary<Guid, Tuple<Font, DmsFont>>();

        public bool IsSyncedWithDb { get; set; }

        public void AddFont(Guid guid, Font font)
        {
            if (font == null)
            {
                throw new ArgumentNullException(nameof(font));
            }

            // The row is inserted first and its returned Id is kept, so the cached row can later
            // be updated rather than inserted again. An existing entry for the same guid is
            // replaced in memory.
            var dbFont = new DmsFont { DmsFontGuid = guid, DmsFontXml = font.GetXmlString() };
            dbFont.Id = m_dbManager.AddDmsFont(dbFont);
            lock (m_lock)
            {
                FontDictionary[guid] = Tuple.Create(font, dbFont);
            }
        }

        /// <summary>
        /// Null when no font is the default.
        /// </summary>
        public Font DefaultFont()
        {
            lock (m_lock)
            {
                return FontDictionary.Values.FirstOrDefault(f => f.Item2.IsDefault)?.Item1;
            }
        }

        public Guid DefaultFontGuid()
        {
            lock (m_lock)
            {
                // With no default font, FirstOrDefault yields a default KeyValuePair, so the
                // result is Guid.Empty.
                return FontDictionary.FirstOrDefault(f => f.Value.Item2.IsDefault).Key;
            }
        }

        public void SetDefaultFont(Font font, Guid fontGuid)
        {
            List<DmsFont> changed;
            lock (m_lock)
            {
                // A guid that is not yet known is cached with a fresh row, which the loop below
                // inserts as long as that row's Id is not positive.
                if (!FontDictionary.ContainsKey(fontGuid))
                {
                    FontDictionary[fontGuid] = Tuple.Create(font, new DmsFont { DmsFontGuid = fontGuid, DmsFontXml = font.GetXmlString() });
                }

                // Only rows whose flag must change are picked. For example, with A as the default
                // and B chosen, A (true, should be false) and B (false, should be true) are
                // changed, and a third font C is left alone.
                changed = FontDictionary.Where(f => f.Value.Item2.IsDefault != (f.Key == fontGuid)).Select(f => f.Value.Item2).ToList();
                changed.ForEach(f => f.IsDefault = f.DmsFontGuid == fontGuid);
            }

            // These database writes happen outside the lock. Saved rows are updated, and unsaved
            // rows are inserted and take their new Id.
            foreach (var dbFont in changed)
            {
                if (dbFont.Id > 0)
                {
                    m_dbManager.UpdateDmsFont(dbFont);
                }
                else
                {
                    dbFont.Id = m_dbManager.AddDmsFont(dbFont);
                }
            }
        }

        public void DeleteAllEntries()
        {
            lock (m_lock)
            {
                // Only the in-memory copy is cleared; the database rows remain and return on the
                // next InitializeFromDb.
                FontDictionary.Clear();
            }
        }

        /// <summary>
        /// Null for an unknown guid.
        /// </summary>
        public Font GetFont(Guid guid)
        {
            lock (m_lock)
            {
                return FontDictionary.TryGetValue(guid, out var entry) ? entry.Item1 : null;
            }
        }

        /// <summary>
        /// Fonts that signs use cannot be deleted.
        /// </summary>
        public Dictionary<Guid, FontInfo> GetFontInfoDictionary(HashSet<Guid> usedFontGuids)
        {
            lock (m_lock)
            {
                // Returns a copy taken under the lock. When usedFontGuids is null, every font is
                // reported as Saved.
                return FontDictionary.ToDictionary(f => f.Key, f => new FontInfo
                {
                    Guid = f.Key,
                    Name = f.Value.Item1.Info.FontName,
                    Status = usedFontGuids != null && usedFontGuids.Contains(f.Key) ? InfoStatus.NoDelete : InfoStatus.Saved
                });
            }
        }

        public IEnumerable<Font> GetFontList()
        {
            lock (m_lock)
            {
                return FontDictionary.Values.Select(f => f.Item1).ToList();
            }
        }

        /// <summary>
        /// Loads the fonts on a background thread, trying again every two seconds until the
        /// database answers; IsSyncedWithDb then turns true.
        /// </summary>
        public void InitializeFromDb()
        {
            m_logger.Info("Initializing fonts from database.");
            m_scheduler.Schedule(async () =>
            {
                // Reset first so that callers see the fonts as unsynced while a reload runs.
                IsSyncedWithDb = false;
                while (!IsSyncedWithDb)
                {
                    var dbFonts = m_dbManager.GetDmsFonts();
                    // A null result is taken to mean the database is not answering yet, so the
                    // scheduler sleeps two seconds and the loop tries again.
                    if (dbFonts == null)
                    {
                        m_logger.Warn("Could not get the fonts from the database. Will try again in 2 seconds.");
                        await m_scheduler.Sleep(TimeSpan.FromSeconds(2));
                        continue;
                    }

                    lock (m_lock)
                    {
                        // The dictionary is cleared and refilled under one lock, so readers see
                        // either the old set or the whole new one. Rows that are gone from the
                        // database disappear from memory.
                        FontDictionary.Clear();
                        foreach (var dbFont in dbFonts)
                        {
                            FontDictionary[dbFont.DmsFontGuid] = Tuple.Create(Font.ReadFromString(dbFont.DmsFontXml), dbFont);
                        }
                    }

                    IsSyncedWithDb = true;
                }
            });
        }

        public void RemoveFont(Guid guid)
        {
            Tuple<Font, DmsFont> entry;
            lock (m_lock)
            {
                // An unknown guid does nothing. A known guid is removed from memory first, and its
                // row is deleted after the lock is released.
                if (!FontDictionary.TryGetValue(guid, out entry))
                {
                    return;
                }

                FontDictionary.Remove(guid);
            }

            m_dbManager.DeleteDmsFont(entry.Item2);
        }
    }
}
